/*
 * Saves and loads one system's save data of type T with MessagePack. serialize asks the system for
 * a T and writes it; deserialize reads a T and hands it back to the system with a version. Both
 * run inside the system's profile marker.
 */
using System.IO;
using RENMETIX;
using MessagePack;
using System.Reflection;

/// <summary>
/// Serializes and deserializes SaveData associated with ISaveDataSystems
/// </summary>
internal class SystemSerializer<T> : SystemSerializer where T : class
{
    private RENMETIX.SystemManager.System system;
    private IHasSystemSaveData<T> hasSaveData;

    public SystemSerializer(RENMETIX.SystemManager.System system)
    {
        this.system    = system;
        // The cast throws if the system does not implement IHasSystemSaveData<T> for this T.
        hasSaveData    = (IHasSystemSaveData<T>)system; // Should never fail
        systemTypeName = system.GetType().Name;

        // The version is taken from the SystemSaveData attribute on T, with inherited attributes
        // included.
        var attribute = (SystemSaveData[])typeof(T).GetCustomAttributes(typeof(SystemSaveData), inherit:true);
        if(attribute.Length < 1)
        {
            RENMETIX.Dbg.LogError(typeof(T).Name+" must have [SystemSaveData] attribute.");
        }
        SystemSaveData saveData = attribute[0];
        saveDataVersion         = saveData.version;
    }

    public override void serialize(Stream stream, MessagePackSerializerOptions messagePackOptions)
    {
        system.profileMarker.Begin();
        T saveData = hasSaveData.save();
        MessagePackSerializer.Serialize(stream, saveData, messagePackOptions);
        system.profileMarker.End();
    }

    public override void deserialize(Stream stream, int version, MessagePackSerializerOptions messagePackOptions)
    {
        // The marker ends as the method leaves, also when the data can't be read.
        using var _ = system.profileMarker.Auto();
        T saveData = MessagePackSerializer.Deserialize<T>(stream, messagePackOptions);
        // The version passed to load comes from the caller, not from the attribute read in the
        // constructor.
        hasSaveData.load(saveData, version);
    }
}
