/*
 * Round-trips ISerializable objects to text through TextSerializer and YamlWriter, then back
 * through TextDeserializer and YamlReader. It also checks how bad or unusual text is reported or
 * read. Write flushes the writer before taking the stream's bytes, so all output is in the
 * returned string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RENMETIX;
using Xunit;

public class TextSerializationTests
{
    class ArrayHolder : ISerializable
    {
        public int[] filled;
        public int[] empty;
        /// <summary>
        /// Left null on purpose: it must stay null after the round trip, while the zero-length
        /// array comes back empty.
        /// </summary>
        public int[] missing;
    }

    [Flags]
    enum Access
    {
        Read = 1,
        Write = 2
    }

    class Entry : ISerializable
    {
        public string label;
        public Access access;
        public Entry next;
    }

    static YamlReader Reader(string text) => new YamlReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), "test");

    static object[] Read(string text) => new TextDeserializer().Deserialize(Reader(text));

    static string Write(object obj)
    {
        var stream = new MemoryStream();
        var writer = new YamlWriter(stream);
        new TextSerializer().Serialize(obj, writer);
        writer.Flush();
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    [Fact]
    public void ArraysReadBackWithTheirElements()
    {
        var read = (ArrayHolder)Read(Write(new ArrayHolder { filled = new[] { 1, 2, 3 }, empty = new int[0] }))[0];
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
        // The line "  filled" is eight characters long, so column 9 is just past the key, which
        // has no value.
        Assert.Equal((2, 9), (e.lineNumber, e.linePosition));
    }

    [Fact]
    public void ARootIdOfNoSerializableTypeReadsNoObject()
    {
        Assert.Empty(Read("NoSuchType:\n  filled: [1]\n"));
    }

    [Fact]
    public void ANullStringAndCombinedFlagsReadBack()
    {
        var read = (Entry)Read(Write(new Entry { label = null, access = Access.Read | Access.Write }))[0];
        Assert.Null(read.label);
        Assert.Equal(Access.Read | Access.Write, read.access);
    }

    [Fact]
    public void AReferenceBackToAnObjectBeingWrittenIsReported()
    {
        var entry = new Entry();
        entry.next = new Entry { next = entry };
        // entry.next.next points back to entry, so writing recurses into an object that is still
        // being written. The message names the field that closed the loop.
        var e = Assert.Throws<Exception>(() => Write(entry));
        Assert.Contains("next", e.Message);
    }

    [Fact]
    public void ABlankLineClosesTheOpenObjects()
    {
        // The blank line ends the first Entry, so the second unindented Entry starts a new root
        // object.
        var read = Read("Entry:\n  label: first\n\nEntry:\n  label: second\n");
        Assert.Equal(new[] { "first", "second" }, read.Cast<Entry>().Select(entry => entry.label));
    }

    [Fact]
    public void ADeserializerReadsAgainAfterAFailedRead()
    {
        var deserializer = new TextDeserializer();
        // Access defines no None member, so this read throws; the next read on the same
        // deserializer must still succeed.
        Assert.Throws<Exception>(() => deserializer.Deserialize(Reader("Entry:\n  access: None\n")));
        var read = deserializer.Deserialize(Reader("Entry:\n  label: again\n"));
        Assert.Equal("again", ((Entry)Assert.Single(read)).label);
    }
}
