/*
 * Drives the main-menu start component through enable, one frame and disable. It checks that a
 * system marked AddSystemToMainMenu is added to the component's world, receives the frame's delta
 * time through OnUpdate, and is removed when the component is disabled.
 */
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

/// <summary>
/// Runs in the static-state collection because it sets Time.deltaTime and the static added field.
/// </summary>
[Collection("Static state")]
public class StartTests
{
    [Fact]
    public void EnableBuildsTheWorldAFrameReachesItsSystemsDisableRemovesThem()
    {
        var start = new MainMenuSystemManagerBehaviour();
        Program.Call(start, "OnEnable");
        var system = MainMenuTestSystem.added;
        Assert.Same(system, system.World.Systems.Get<MainMenuTestSystem>());

        Time.deltaTime = 0.25f;
        Program.Call(start, "Update");
        Assert.Equal(0.25f, system.updateDt);

        Program.Call(start, "OnDisable");
        Assert.True(system.removed);
    }
}
