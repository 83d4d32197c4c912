/*
 * Checks that constructing a World hands a PrototypeManager to the CreatePrototypes method of
 * RecordingPrototypeCreator.
 */
using System;
using RENMETIX;
using Xunit;

[NoStrip]
public class RecordingPrototypeCreator : PrototypeCreator
{
    /// <summary>
    /// Per thread, so a World built on another thread cannot set this thread's value.
    /// </summary>
    [ThreadStatic]
    public static PrototypeManager handed;

    public override void CreatePrototypes(PrototypeManager prototypeManager) => handed = prototypeManager;
}

public class TypeDiscoveryTests
{
    [Fact]
    public void ANewWorldRunsTheCreatorsOfLoadedAssemblies()
    {
        RecordingPrototypeCreator.handed = null;
        new World();
        Assert.NotNull(RecordingPrototypeCreator.handed);
    }
}
