/*
 * Unit tests for text serialization. The first is a plain round trip through the validator. The
 * second is a save-data round trip checked against an object holding only the [Save] fields. The
 * third compares serialized YAML line by line with TestClass's reference text, and when a line
 * differs or one side ends early it rewinds both readers and prints both texts in full.
 */
using System;
using System.IO;
using System.Text;
using RENMETIX;

/// <summary>
/// Tests the serialization and deserialization of a variety of C# classes.
/// </summary>
public class SerializationUnitTests
{
    [UnitTest]
    private static void TextSerializeDeserialize()
    {
        SerializationValidator validator = new SerializationValidator();
        TestClass testClass = TestClass.CreateTestObject();
        validator.ValidateTextSerialization(testClass);
    }

    [UnitTest]
    private static void TextSaveDataSerializeDeserialize()
    {
        TestClass originalObj = TestClass.CreateTestObject();
        // Starts from default values and copies only the four [Save] fields; the child class is
        // shared by reference, not duplicated.
        TestClass testClass = new TestClass();
        testClass.savedInt = originalObj.savedInt;
        testClass.savedChildClass = originalObj.savedChildClass;
        testClass.savedStruct = originalObj.savedStruct;
        testClass.savedNullClass = originalObj.savedNullClass;

        SerializationValidator validator = new SerializationValidator();
        validator.ValidateTextSaveDataSerialization(originalObj, testClass);
    }

    [UnitTest]
    private static void TextSerialize()
    {
        TestClass testClass = TestClass.CreateTestObject();
        MemoryStream stream = new MemoryStream();
        YamlWriter yamlWriter = new YamlWriter(stream);
        TextSerializer serializer = new TextSerializer(includePrivateFields:false);
        serializer.Serialize(testClass, yamlWriter);
        yamlWriter.Flush();

        // Rewinds the memory stream the serializer wrote to, so the reader starts at the first
        // line.
        stream.Position = 0;
        StreamReader streamReader = new StreamReader(stream);
        StreamReader streamReader2 = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(TestClass.REFERENCE_YAML)));

        int lineNumber = 0;
        string serializedLine, referenceLine;
        do
        {
            lineNumber++;
            // ReadLine strips \r\n, \n or \r endings, so the comparison does not depend on
            // line-ending style; it returns null past the end.
            serializedLine = streamReader.ReadLine();
            referenceLine = streamReader2.ReadLine();

            if (serializedLine == null && referenceLine != null)
            {
                streamReader.BaseStream.Position = 0;
                streamReader2.BaseStream.Position = 0;
                streamReader.DiscardBufferedData();
                streamReader2.DiscardBufferedData();
                throw new Exception("Number of lines do not match: \n\nSerialized text:\n" + streamReader.ReadToEnd() + "\n\nReference Text:\n" + streamReader2.ReadToEnd());
            }

            // This also catches the reference ending before the serialized text, since a null line
            // and a non-null line differ.
            if (serializedLine != referenceLine)
            {
                // StreamReader reads ahead into a buffer, so the base stream is rewound and the
                // buffer discarded before ReadToEnd; this returns the whole text, not just the
                // unread rest.
                streamReader.BaseStream.Position = 0;
                streamReader2.BaseStream.Position = 0;
                streamReader.DiscardBufferedData();
                streamReader2.DiscardBufferedData();
                throw new Exception($"Line number {lineNumber} does not match: \n\nSerialized text:\n{streamReader.ReadToEnd()}\n\nReference Text:\n{streamReader2.ReadToEnd()}");
            }
        }
        while (serializedLine != null || referenceLine != null);
    }
}
