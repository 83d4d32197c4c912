using System.IO;
using System.Text;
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

    static object[] Read(Stream stream) => new TextDeserializer().Deserialize(new YamlReader(stream, "test"));

    static object[] Read(string text) => Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    [Fact]
    public void ArraysReadBackWithTheirElements()
    {
        var stream = new MemoryStream();
        var writer = new YamlWriter(stream);
        new TextSerializer().Serialize(new ArrayHolder { filled = new[] { 1, 2, 3 }, empty = new int[0] }, writer);
        writer.Flush();
        stream.Position = 0;

        var read = (ArrayHolder)Read(stream)[0];
        Assert.Equal(new[] { 1, 2, 3 }, read.filled);
        Assert.Empty(read.empty);
        Assert.Null(read.missing);
    }

    [Fact]
    public void BadTextIsReportedWithItsLineAndColumn()
    {
        var e = Assert.Throws<YamlParsingException>(() => Read("ArrayHolder:\n   filled: [1]\n"));
        Assert.Equal((2, 4), (e.lineNumber, e.linePosition));
        Assert.Contains("Whitespace must be a multiple of two.", e.Message);

        e = Assert.Throws<YamlParsingException>(() => Read("ArrayHolder:\n  filled\n"));
        Assert.Equal((2, 9), (e.lineNumber, e.linePosition));
    }

    [Fact]
    public void ARootIdOfNoSerializableTypeReadsNoObject()
    {
        Assert.Empty(Read("NoSuchType:\n  filled: [1]\n"));
    }
}
