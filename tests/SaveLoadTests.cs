/*
 * Checks that system save data written by one world loads back into another. Saved builds a world
 * holding a LostSystem and an InventorySystem, serializes it and rewinds the stream. Each test
 * then feeds that stream to a world that holds only an InventorySystem.
 */
using System.IO;
using MessagePack;
using RENMETIX;
using Xunit;

public class SaveLoadTests
{
    /// <summary>
    /// The 3 in SystemSaveData is the number the first test expects load to receive as its version.
    /// </summary>
    [MessagePackObject, SystemSaveData(3)]
    public class Inventory
    {
        [Key(0)]
        public HashId item;
        [Key(1)]
        public int count;
    }

    class InventorySystem : SystemManager.System, IHasSystemSaveData<Inventory>
    {
        public Inventory data = new Inventory();
        public int loadedVersion = -1;
        public bool loadCompleted;

        public Inventory save() => data;

        public void load(Inventory saveData, int version)
        {
            data = saveData;
            loadedVersion = version;
        }

        [EventHandler]
        void LoadCompleted(OnSystemManagerLoadComplete evt) => loadCompleted = true;
    }

    /// <summary>
    /// A distinct type with the same save data, so its section in the stream has no matching system
    /// in the loading world and must be passed over.
    /// </summary>
    class LostSystem : InventorySystem
    {
    }

    static MemoryStream Saved()
    {
        var systems = new World().Systems;
        systems.Add(new LostSystem()).data.count = 1;
        systems.Add(new InventorySystem()).data = new Inventory { item = "SaveLoadTests.Ore", count = 7 };
        var stream = new MemoryStream();
        systems.Serialize(stream);
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void DataComesBackPastASectionWithNoSystem()
    {
        var systems = new World().Systems;
        var loaded = systems.Add(new InventorySystem());
        systems.load(Saved(), null);

        Assert.Equal("SaveLoadTests.Ore", loaded.data.item.ToString());
        Assert.Equal(7, loaded.data.count);
        Assert.Equal(3, loaded.loadedVersion);
        Assert.True(loaded.loadCompleted);
    }

    [Fact]
    public void AnotherVersionLoadsNothing()
    {
        var stream = Saved();
        // Overwrites the stream's first four bytes with the Int32 value 1. The test then expects
        // load to reach no system's load method, so loadedVersion stays at -1.
        new BinaryWriter(stream).Write(1);
        stream.Position = 0;
        var systems = new World().Systems;
        var loaded = systems.Add(new InventorySystem());
        systems.load(stream, null);

        Assert.Equal(-1, loaded.loadedVersion);
    }
}
