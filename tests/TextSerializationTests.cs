using System.IO;
using RENMETIX;
using Xunit;

public class TextSerializationTests
{
    class ArrayHolder : ISerializable
    {
        public int[] filled;
        public int[] empty;
        public int[] missing;
    }

    [Fact]
    public void ArraysReadBackWithTheirElements()
    {
        var stream = new MemoryStream();
        var writer = new YamlWriter(stream);
        new TextSerializer().Serialize(new ArrayHolder { filled = new[] { 1, 2, 3 }, empty = new int[0] }, writer);
        writer.Flush();
        stream.Position = 0;

        var read = (ArrayHolder)new TextDeserializer().Deserialize(new YamlReader(stream, "test"))[0];
        Assert.Equal(new[] { 1, 2, 3 }, read.filled);
        Assert.Empty(read.empty);
        Assert.Null(read.missing);
    }
}
