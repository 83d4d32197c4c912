/*
 * Untyped base that lets SystemSaveLoadManager hold serializers of every save-data type and call
 * them through one type.
 */
using RENMETIX;
using System.IO;
using Unity.Collections;
using MessagePack;
using MessagePack.Resolvers;

abstract class SystemSerializer
{
    public int saveDataVersion { get; protected set; }
    public string systemTypeName { get; protected set; }

    public abstract void serialize(System.IO.Stream stream, MessagePackSerializerOptions messagePackOptions);
    /// <summary>
    /// Receives the save-data version read from the stream so older data can be read back.
    /// </summary>
    public abstract void deserialize(System.IO.Stream stream, int version, MessagePackSerializerOptions messagePackOptions);
}
