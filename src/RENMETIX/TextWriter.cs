using System.IO;

namespace RENMETIX
{
    /// <summary>
    /// Writes what YamlReader reads: a root line "Type:", then "id: value" lines two spaces deeper
    /// per level, a child object as "id: Type" with its fields one level below, and an array as
    /// "id: [a, b, c]". Lines end in "\n" alone, as YamlReader keeps a '\r' inside values.
    /// </summary>
    public class YamlWriter : TextSerializer.IWriter
    {
        StreamWriter writer;
        int indentLevel;

        public YamlWriter(Stream stream)
        {
            writer = new StreamWriter(stream);
        }

        public void Flush()
        {
            writer.Flush();
        }

        public void Write(string id, string value)
        {
            WriteLine(id + ": " + value);
        }

        public void BeginRootObject(string type)
        {
            WriteLine(type + ":");
            ++indentLevel;
        }

        public void EndRootObject()
        {
            --indentLevel;
        }

        public void BeginChildObject(string id, string type)
        {
            Write(id, type);
            ++indentLevel;
        }

        public void EndChildObject()
        {
            --indentLevel;
        }

        public void BeginArray(string id)
        {
            writer.Write(new string(' ', indentLevel * 2) + id + ": [");
        }

        public void WriteArrayValue(string value, bool isLastEntry)
        {
            writer.Write(isLastEntry ? value : value + ", ");
        }

        public void EndArray()
        {
            writer.Write("]\n");
        }

        void WriteLine(string line)
        {
            writer.Write(new string(' ', indentLevel * 2) + line + "\n");
        }
    }
}
