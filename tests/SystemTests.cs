using System;
using RENMETIX;
using Xunit;

public class SystemTests
{
    class Other : SystemManager.System
    {
    }

    class After : SystemManager.System
    {
        public override void OnAddedToWorld() => MustUpdateAfter<Other>();
    }

    [Fact]
    public void MustUpdateAfterRefusesASystemAddedBeforeTheOther()
    {
        var e = Assert.Throws<Exception>(() => new World().Systems.Add(new After()));
        Assert.Contains("Could not find system of type: Other", e.Message);

        var systems = new World().Systems;
        systems.Add(new Other());
        var after = systems.Add(new After());
        Assert.Same(after, systems.Get<After>());
    }
}
