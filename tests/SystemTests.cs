/*
 * Checks the system manager's rules for adding, finding, sealing and removing systems, and that
 * MustUpdateAfter requires the other system to be in the world already. The two LoggingSystem
 * subclasses share one list, so the order of events across systems can be asserted.
 */
using System;
using System.Collections.Generic;
using RENMETIX;
using Xunit;

public class SystemTests
{
    abstract class LoggingSystem : SystemManager.System
    {
        public List<string> log;

        public override void OnRemovedFromWorld() => log.Add("removed " + GetName());
    }

    class First : LoggingSystem
    {
        [EventHandler]
        void Added(OnSystemAddedToWorld evt) => log.Add("added " + evt.system.GetName());

        [EventHandler]
        void PostProcessed(OnSystemManagerPostProcess evt) => log.Add("post-processed");
    }

    class Second : LoggingSystem
    {
    }

    class Other : SystemManager.System
    {
    }

    [Fact]
    public void SystemsAreAddedFoundSealedAndRemovedInReverse()
    {
        var log = new List<string>();
        var systems = new World().Systems;
        var first = systems.Add(new First { log = log });
        systems.Add(new Second { log = log });
        Assert.Same(first, systems.Get<First>());

        // The message lists the systems present in the order they were added.
        var e = Assert.Throws<Exception>(() => systems.Get<Other>());
        Assert.Contains("Could not find system of type: Other\n\nAvailable systems:\n + First\n + Second", e.Message);
        // The rejected duplicate is not added, so the final log holds only one added Second.
        e = Assert.Throws<Exception>(() => systems.Add(new Second { log = log }));
        Assert.Contains("Adding duplicate system of type: Second", e.Message);

        systems.PostProcess();
        e = Assert.Throws<Exception>(() => systems.Add(new Other()));
        Assert.Contains("can not be added after", e.Message);

        systems.Shutdown();
        // First logs added for itself as well as for Second, and Shutdown removes systems in the
        // reverse of their adding order.
        Assert.Equal(new[] { "added First", "added Second", "post-processed", "removed Second", "removed First" }, log);
    }

    class After : SystemManager.System
    {
        public override void OnAddedToWorld() => MustUpdateAfter<Other>();
    }

    [Fact]
    public void MustUpdateAfterRefusesASystemAddedBeforeTheOther()
    {
        // Other is absent here, so adding After throws from inside its OnAddedToWorld.
        var e = Assert.Throws<Exception>(() => new World().Systems.Add(new After()));
        Assert.Contains("Could not find system of type: Other", e.Message);

        var systems = new World().Systems;
        systems.Add(new Other());
        var after = systems.Add(new After());
        Assert.Same(after, systems.Get<After>());
    }
}
