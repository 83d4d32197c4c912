/*
 * A Unity component that builds a fresh World when enabled, lets a subclass register systems
 * through SetupSystemManager before PostProcess runs, and shuts the systems down when disabled.
 * Its Unity callbacks become events on the world's event manager, profiled for the three update
 * callbacks but not for quit.
 */
using RENMETIX;
using UnityEngine;

public class SystemManagerBehaviour : MonoBehaviour
{
    protected SystemManager systemManager;

    protected virtual void OnEnable()
    {
        World world = new World();
        systemManager = world.Systems;
        // Setup must finish before PostProcess, so subclasses add their systems in this override
        // rather than after OnEnable.
        SetupSystemManager(systemManager);
        systemManager.PostProcess();
    }

    protected virtual void OnDisable()
    {
        systemManager.Shutdown();
        systemManager = null;
    }

    protected virtual void SetupSystemManager(SystemManager systemManager)
    {

    }

    void FixedUpdate()
    {
        systemManager.World.Events.Trigger<OnFixedUpdate>(new OnFixedUpdate(), true);
    }

    void Update()
    {
       systemManager.World.Events.Trigger<OnUpdate>(new OnUpdate{dt = Time.deltaTime}, true);
    }

    void LateUpdate()
    {
        systemManager.World.Events.Trigger<OnLateUpdate>(new OnLateUpdate{dt = Time.deltaTime}, true);
    }

    void OnApplicationQuit()
    {
        systemManager.World.Events.Trigger<OnApplicationQuit>(new OnApplicationQuit(), false);
    }
}
