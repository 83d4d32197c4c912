using System;
using System.Reflection;
using RENMETIX;
using UnityEngine;
using Xunit;

[AddSystemToMainMenu]
public class MainMenuTestSystem : SystemManager.System
{
    public static MainMenuTestSystem added;
    public float updateDt;
    public bool removed;

    public override void OnAddedToWorld() => added = this;

    public override void OnRemovedFromWorld() => removed = true;

    [EventHandler]
    void Update(OnUpdate evt) => updateDt = evt.dt;
}

[Collection("Static state")]
public class StartTests
{
    /// <summary> Calls a method by name whatever its access, as the Unity player does. </summary>
    static void Call(object component, string methodName)
    {
        for (Type type = component.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (method != null)
            {
                method.Invoke(component, null);
                return;
            }
        }
        throw new MissingMethodException(methodName);
    }

    [Fact]
    public void EnableBuildsTheWorldAFrameReachesItsSystemsDisableRemovesThem()
    {
        var start = new MainMenuSystemManagerBehaviour();
        Call(start, "OnEnable");
        var system = MainMenuTestSystem.added;
        Assert.Same(system, system.World.Systems.Get<MainMenuTestSystem>());

        Time.deltaTime = 0.25f;
        Call(start, "Update");
        Assert.Equal(0.25f, system.updateDt);

        Call(start, "OnDisable");
        Assert.True(system.removed);
    }
}
