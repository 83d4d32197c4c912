/*
 * Holds reflection helpers used by ObjectCloner and EqualityValidator, and a validator that
 * round-trips objects through text or cloning and then compares the results field by field,
 * throwing on the first difference. Each check runs through a matched set of tools: the plain ones
 * see all public fields, the save-data ones filter root fields by the Save attribute. A check
 * passes by returning; any mismatch or deserialization failure surfaces as an exception.
 */
using System;
using System.Reflection;

namespace RENMETIX {
    public static class SerializationHelpers {

        // Some helper functions to make things a bit simpler when doing reflection via System.Reflection
        public static BindingFlags getBindingFlags(bool includePrivateFields) {
            // Only instance fields are returned, never static ones; NonPublic adds private and
            // protected fields, though reflection does not return private fields declared on base
            // classes.
            var flags = BindingFlags.Public | BindingFlags.Instance;
            return includePrivateFields ? flags | BindingFlags.NonPublic : flags;
        }

        /// <summary>
        /// EqualityValidator registers its simple comparer for each of these; ObjectCloner keeps
        /// the same list plus bool and string in its own set.
        /// </summary>
        public static Type[] NUMERIC_TYPES = new Type[] { typeof(IntPtr), typeof(UIntPtr), typeof(Int64), typeof(UInt64), typeof(UInt32), typeof(Int32), typeof(Int16), typeof(UInt16), typeof(byte), typeof(SByte), typeof(Char), typeof(Single), typeof(Double) };
    }


    // helper to validate serialization.
    // Determines that a serializable object actually serializes back exactly.  This is mostly used for validating serializer unit tests.
    public class SerializationValidator {
        private TextSerializer textSerializer = new TextSerializer(includePrivateFields: false);
        private TextSerializer saveDataTextSerializer = new TextSerializer(includePrivateFields: false, targetAttributes: saveDataAttributes);

        private TextDeserializer textDeserializer = new TextDeserializer(includePrivateFields: false);
        private TextDeserializer saveDataTextDeserializer = new TextDeserializer(includePrivateFields: false, targetAttributes: saveDataAttributes);

        private ObjectCloner cloner = new ObjectCloner(includePrivateFields: false);

        private EqualityValidator equalityValidator = new EqualityValidator(includePrivateFields: false);
        private EqualityValidator saveDataEqualityValidator = new EqualityValidator(includePrivateFields: false, targetAttributes: saveDataAttributes);

        /// <summary>
        /// Static, so it is set before any instance field initializer above reads it.
        /// </summary>
        private static Type[] saveDataAttributes = new Type[] { typeof(Save) };

        public SerializationValidator() {
        }

        // Serialize a value to YAML, then reload it and make sure it's equal.
        public void ValidateTextSerialization(object obj) {
            if (obj == null) {
                throw new Exception("Object is null.");
            }

            // Serialize.
            var stream = new System.IO.MemoryStream();
            var writer = new YamlWriter(stream);
            textSerializer.Serialize(obj, writer);
            writer.Flush();

            // Deserialize data back.
            stream.Position = 0;
            // The stream was rewound just above; without that the reader would start at the end of
            // what was just written.
            var reader = new YamlReader(stream, "Validate: " + obj.GetType().Name);
            object value = textDeserializer.Deserialize(reader)[0];

            // Validate.
            ValidateEquality(obj, value);
        }

        // Treat all fields with (Serializable) attribute as SerializableFields
        public void ValidateTextSaveDataSerialization(object objA, object objB) {
            if (objA == null) {
                throw new Exception("Object is null.");
            }

            // Serialize.
            var stream = new System.IO.MemoryStream();
            var writer = new YamlWriter(stream);
            saveDataTextSerializer.Serialize(objA, writer);
            writer.Flush();

            // Deserialize data back.
            stream.Position = 0;
            var reader = new YamlReader(stream, "Validate: " + objA.GetType().Name);
            // The reloaded value is compared with objB rather than objA, and only under the Save
            // filter, so objB carries the expected result.
            object value = saveDataTextDeserializer.Deserialize(reader)[0];

            // Validate.
            validateSaveDataEquality(value, objB);
        }

        public void ValidateCloning(object obj) {
            object clone = cloner.clone(obj);
            ValidateEquality(obj, clone);
        }

        public void ValidateEquality(object a, object b) {
            equalityValidator.ValidateEquality(a, b);
        }

        public void validateSaveDataEquality(object a, object b) {
            // Only root fields are filtered by Save; fields of nested objects are all compared.
            saveDataEqualityValidator.ValidateEquality(a, b);
        }
    }
}
