/*
 * Unit tests for object cloning and field copying, using the shared test object and a small class
 * with one field marked [Save] and one without.
 */
using RENMETIX;
using System;

/// <summary>
/// Tests various cases of cloning
/// </summary>
public static class SerializationCloneTests
{
    [UnitTest]
    private static void TestObjectCloning()
    {
        SerializationValidator validator = new SerializationValidator();
        TestClass testClass = TestClass.CreateTestObject();
        validator.ValidateCloning(testClass);
    }

    [UnitTest]
    private static void Copying()
    {
        AttributeCloningExample source = new AttributeCloningExample();
        source.unsaved = 1;
        source.saved = 2;

        AttributeCloningExample destination = new AttributeCloningExample();

        SerializationValidator validator = new SerializationValidator();
        // No attribute list is given here, unlike the next test; the source values 1 and 2 differ
        // from the destination's defaults of 0, so both fields start out different.
        ObjectCloner cloner = new ObjectCloner(includePrivateFields:false);
        cloner.copy(source, destination);
        validator.ValidateEquality(source, destination);
    }

    [UnitTest]
    private static void CopyingWithAttributes()
    {
        AttributeCloningExample source = new AttributeCloningExample();
        source.unsaved = 1;
        source.saved = 2;

        AttributeCloningExample destination = new AttributeCloningExample();

        // The same attribute list goes to both the cloner and the equality validator, so the copy
        // and the comparison are configured with one filter.
        Type[] attributes = { typeof(Save) };

        EqualityValidator equalityValidator = new EqualityValidator(false, attributes);
        ObjectCloner cloner = new ObjectCloner(includePrivateFields:false, attributes);
        cloner.copy(source, destination);

        //Only the saved variable should copy over
        equalityValidator.ValidateEquality(source, destination);
    }

    /// <summary>
    /// Both public int fields default to 0 in a new destination object.
    /// </summary>
    private class AttributeCloningExample
    {
        public int unsaved;
        [Save]
        public int saved;
    }
}
