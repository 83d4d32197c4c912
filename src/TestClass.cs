/*
 * Supplies a sample object for serialization tests. CreateTestObject gives each field a value,
 * leaves two class fields null, and sets four fields marked [Save], which the save-data test
 * copies alone.
 */
using RENMETIX;

/// <summary>
/// A dummy class used to test serialization and deserialization
/// </summary>
internal class TestClass : ISerializable
{
    public long longVar;
    public int intVar;
    public short shortVar;
    public string stringVar;
    public bool trueBoolVar;
    public bool falseBoolVar;
    public ChildClass nullChildClass;
    public ChildClass childClass;
    public ChildStruct childStruct;
    /// <summary>
    /// The four [Save] fields repeat the unmarked kinds (an int, a struct, a null class and a set
    /// class), so save-data filtering meets each kind.
    /// </summary>
    [Save]
    public int savedInt;
    [Save]
    public ChildStruct savedStruct;
    [Save]
    public ChildClass savedNullClass;
    [Save]
    public ChildClass savedChildClass;

    /// <summary>
    /// The numeric values are distinct (1 to 9, skipping 4), so each number in REFERENCE_YAML
    /// points to exactly one field. Changing any value here breaks the text serialization test
    /// unless the reference text changes too.
    /// </summary>
    public static TestClass CreateTestObject()
    {
        TestClass testClassObj = new TestClass();
        testClassObj.longVar = 1;
        testClassObj.intVar = 2;
        testClassObj.shortVar = 3;
        testClassObj.stringVar = "myString";
        testClassObj.trueBoolVar = true;
        testClassObj.falseBoolVar = false;
        testClassObj.nullChildClass = null;
        testClassObj.childClass = new ChildClass();
        testClassObj.childClass.childClassInt = 5;
        testClassObj.childStruct = new ChildStruct();
        testClassObj.childStruct.childStructInt = 6;
        testClassObj.savedInt = 7;
        testClassObj.savedStruct = new ChildStruct();
        testClassObj.savedStruct.childStructInt = 8;
        testClassObj.savedNullClass = null;
        testClassObj.savedChildClass = new ChildClass();
        testClassObj.savedChildClass.childClassInt = 9;

        return testClassObj;
    }

    /// <summary>
    /// The nested class and struct give the serializer a reference child and a value child. In the
    /// reference text each is written as its type name, with its field indented two spaces further.
    /// </summary>
    public class ChildClass
    {
        public int childClassInt;
    }
    public struct ChildStruct
    {
        public ulong childStructInt;
    }

#pragma warning disable 1591
    /// <summary>
    /// Must match the text serializer's output line for line, with two-space indentation per
    /// nesting level; if a field or its value changes, this text must change as well.
    /// </summary>
    public static string REFERENCE_YAML = @"TestClass:" + "\r\n  longVar: 1\r\n  intVar: 2\r\n  shortVar: 3\r\n  stringVar: myString\r\n  trueBoolVar: True\r\n  falseBoolVar: False\r\n  nullChildClass: null\r\n  childClass: ChildClass\r\n    childClassInt: 5\r\n  childStruct: ChildStruct\r\n    childStructInt: 6\r\n  savedInt: 7\r\n  savedStruct: ChildStruct\r\n    childStructInt: 8\r\n  savedNullClass: null\r\n  savedChildClass: ChildClass\r\n    childClassInt: 9";
#pragma warning restore 1591
}
