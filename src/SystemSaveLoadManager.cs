/*
 * Saves and loads the state of every registered system as one binary stream. registerSystem finds
 * each IHasSystemSaveData<> interface a system implements, wraps it in a SystemSerializer for that
 * save-data type, and indexes it by the serializer's systemTypeName. save writes a format version
 * and a count, then for each system its name, its save-data version and its MessagePack body, in
 * registration order. load reads the same layout, hands each body to the serializer with a
 * matching name, and skips bodies that match none.
 */
using RENMETIX;
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using MessagePack;
using MessagePack.Resolvers;

public sealed class SystemSaveLoadManager
{
    /// <summary>
    /// load returns at once, reading nothing further, for a stream with any other value.
    /// </summary>
    private const int VERSION = 2;
    List<SystemSerializer> systemSerializers = new List<SystemSerializer>();
    Dictionary<string, SystemSerializer> saveDataTypeNameToSystemSerializer = new Dictionary<string, SystemSerializer>();
    /// <summary>
    /// This uses the shared resolver whose registration happens in the static constructor, which
    /// the runtime runs before any instance exists.
    /// </summary>
    MessagePackSerializerOptions messagePackOptions = MessagePackSerializerOptions.Standard.WithResolver(StaticCompositeResolver.Instance);

    /// <summary>
    /// StaticCompositeResolver knows no type until resolvers are registered, once, before first use.
    /// </summary>
    static SystemSaveLoadManager()
    {
        StaticCompositeResolver.Instance.Register(StandardResolver.Instance);
    }

    public void registerSystem(SystemManager.System system)
    {
        var ifaceType = typeof(IHasSystemSaveData<>);
        var type = system.GetType();
        var ifaces = type.GetInterfaces();
        foreach (var iface in ifaces)
        {
            // A system implementing the interface for two save-data types gets two serializers.
            if (!iface.IsGenericType) continue;
            if (iface.GetGenericTypeDefinition() != ifaceType) continue;
            var saveDataType = iface.GetGenericArguments()[0];
            var systemSerializer = (SystemSerializer)Activator.CreateInstance(typeof(SystemSerializer<>).MakeGenericType(saveDataType), system);
            systemSerializers.Add(systemSerializer);
            // On a duplicate name the error is logged, the later serializer replaces the earlier
            // one in the lookup, and both stay in the save list.
            if (saveDataTypeNameToSystemSerializer.ContainsKey(systemSerializer.systemTypeName))
            {
                Dbg.LogError("Duplicate systems with type name " + systemSerializer.systemTypeName + " detected!");
            }
            saveDataTypeNameToSystemSerializer[systemSerializer.systemTypeName] = systemSerializer;
        }
    }


    public void save(System.IO.Stream stream)
    {
        // The writer is never disposed, so the caller's stream stays open after saving.
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(VERSION);
        writer.Write(systemSerializers.Count);
        foreach (var ss in systemSerializers)
        {
            writer.Write(ss.systemTypeName);
            writer.Write(ss.saveDataVersion);
            using (new WriteSerializedSize(writer))
            {
                ss.serialize(stream, messagePackOptions);
            }
        }
    }

    public void load(System.IO.Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream);
        var version = reader.ReadInt32();
        if (version != VERSION)
            return;
        var numSystemSerializers = reader.ReadInt32();
        for (int it = 0; it < numSystemSerializers; it++)
        {
            var typeName = reader.ReadString();
            var saveDataVersion = reader.ReadInt32();
            // Read so unknown entries can be skipped; matching entries rely on their serializer
            // consuming exactly its own bytes.
            var sizeInBytes = reader.ReadInt32();

            if (saveDataTypeNameToSystemSerializer.TryGetValue(typeName, out SystemSerializer systemSerializer))
            {
                systemSerializer.deserialize(reader.BaseStream, saveDataVersion, messagePackOptions);
            }
            else
            {
                Dbg.LogWarning("No matching system of type '" + typeName + "'. Save data will be discarded.");
                // Skipping by position requires a seekable stream.
                reader.BaseStream.Position += sizeInBytes;
            }
        }
    }

}
