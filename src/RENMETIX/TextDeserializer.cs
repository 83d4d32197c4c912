/*
 * Rebuilds objects from a flat token list. An IReader fills the list, then Deserialize walks it
 * with a stack of open objects. A Field token at depth zero asks the root factory for a new
 * object, and a Field token inside an object is parsed into the matching field of that object.
 * PushObject and PopObject move into and out of the object that the preceding Field token created.
 * Scalar fields go through IFieldDeserializer instances looked up by exact field type, while enum,
 * array, class and struct fields are handled inline, and struct values are copied into their
 * owners only after every token is read. Field maps are cached per type and the working lists are
 * instance fields, so calls on one instance must not overlap.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace RENMETIX
{
    public sealed class TextDeserializer
    {
        /// <summary>
        /// Implementations append the tokens for the whole input to the given list in document
        /// order. Each PushObject needs a matching PopObject, because Deserialize pops its stack on
        /// PopObject and Stack.Pop throws when the stack is empty.
        /// </summary>
        public interface IReader
        {
            void ParseTokens(List<Token> tokens);
        }

        /// <summary>
        /// Returning false for an unknown id leaves objectToPush null in Deserialize, so the
        /// indented block under that line is read against an empty field map and dropped.
        /// </summary>
        public interface IObjectFactory
        {
            bool TryCreateObject(string id, string value, out object obj);
        }

        /// <summary>
        /// Parses the token's value text and stores the result into field on obj; the
        /// implementations here throw on text that does not parse rather than leave the field
        /// unchanged.
        /// </summary>
        public interface IFieldDeserializer
        {
            void Deserialize(object obj, FieldInfo field, string value);
        }

        /// <summary>
        /// Default root factory: maps the id of a depth-zero line to a Type and creates an instance
        /// with its parameterless constructor, ignoring the value text.
        /// </summary>
        public class SerializableObjectFactory : IObjectFactory
        {
            /// <summary>
            /// Keyed by the id that Deserialize reads from a depth-zero Field token.
            /// </summary>
            Dictionary<string, Type> serializableCache = new Dictionary<string, Type>();

            public SerializableObjectFactory()
            {
                serializableCache = AssemblyProcessorManager.GetProcessor<SerializableTypeCache>().GetSerializableTypes();
            }

            public bool TryCreateObject(string id, string value, out object obj)
            {
                Type objType;
                if(serializableCache.TryGetValue(id, out objType))
                {
                    // For a class, Activator.CreateInstance(Type) needs a public parameterless
                    // constructor and throws MissingMethodException otherwise; that exception
                    // propagates out of Deserialize.
                    obj = Activator.CreateInstance(objType);
                    return true;
                }
                else
                {
                    obj = null;
                    return false;
                }
            }
        }

        public sealed class CharDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                char parsedValue;
                // char.TryParse accepts exactly one character, so an empty value, or one of two or
                // more characters, throws here.
                if(!char.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse char from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class SByteDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                sbyte parsedValue;
                if (!sbyte.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse sbyte from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class ByteDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                byte parsedValue;
                if (!byte.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse byte from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class UIntPtrDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                ulong parsedValue;
                if (!ulong.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse UIntPtr from " + value + ".");
                }
                // On a 32-bit process the UIntPtr constructor throws OverflowException for values
                // above uint.MaxValue, even after ulong parsing has succeeded.
                field.SetValue(obj, new UIntPtr(parsedValue));
            }
        }

        public sealed class IntPtrDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                long parsedValue;
                if (!long.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse IntPtr from " + value + ".");
                }
                // On a 32-bit process the IntPtr constructor throws OverflowException for values
                // outside the int range, even after long parsing has succeeded.
                field.SetValue(obj, new IntPtr(parsedValue));
            }
        }

        public sealed class DoubleDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                double parsedValue;
                // double.TryParse without a culture argument follows the current culture's number
                // format, as does the culture-dependent ToString that writes the value.
                if (!double.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse double from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class FloatDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                float parsedValue;
                // Same culture rule as double: the expected decimal separator comes from the
                // current culture.
                if (!float.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse float from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class ShortDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                short parsedValue;
                if(!short.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse short from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class UShortDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                ushort parsedValue;
                if(!ushort.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse ushort from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class LongDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                long parsedValue;
                if (!long.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse long from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class ULongDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                ulong parsedValue;
                if (!ulong.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse ulong from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class IntDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                int parsedValue;
                if(!int.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse int from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class UIntDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                uint parsedValue;
                if (!uint.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse uint from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        public sealed class BoolDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                bool parsedValue;
                // bool.TryParse ignores case and surrounding whitespace, so the "True" and "False"
                // that bool.ToString produces read back, as do "true" and "false".
                if(!bool.TryParse(value, out parsedValue))
                {
                    throw new Exception("Failed to parse bool from " + value + ".");
                }
                field.SetValue(obj, parsedValue);
            }
        }

        /// <summary>
        /// Takes the value text verbatim. With tokens from YamlReader, a value not starting with
        /// '[' ends at its first space, so such a string holds no spaces.
        /// </summary>
        public sealed class StringDeserializer : IFieldDeserializer
        {
            public void Deserialize(object obj, FieldInfo field, string value)
            {
                // NULL_TOKEN reads back as null, as the serializer writes a null string that way.
                field.SetValue(obj, value == TextSerializer.NULL_TOKEN ? null : value);
            }
        }

        /// <summary>
        /// A token copies no text: id and value are offset and length ranges into the shared text
        /// string, and PushObject and PopObject tokens carry zero lengths.
        /// </summary>
        public struct Token
        {
            public enum Type
            {
                PushObject,
                PopObject,
                Field
            }
            public Type type;
            public int idStartPos;
            public int idLength;
            public int valueStartPos;
            public int valueLength;
            public string text;
            public override string ToString()
            {
                return string.Format("{0}: id={1}, value={2}", type, GetId(), GetValue());
            }

            public string GetId()
            {
                return text.Substring(idStartPos, idLength);
            }

            public string GetValue()
            {
                return text.Substring(valueStartPos, valueLength);
            }

            /// <summary>
            /// Compares the value range in place, avoiding the substring that GetValue would
            /// allocate; a length mismatch returns false before any character is read.
            /// </summary>
            public bool IsValueEqualTo(string str)
            {
                if(str.Length != valueLength)
                {
                    return false;
                }
                for(int i = 0; i < valueLength; ++i)
                {
                    if(text[valueStartPos+i] != str[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }
 
        /// <summary>
        /// Saves the enclosing object and its field map when PushObject descends, so the matching
        /// PopObject can restore both.
        /// </summary>
        struct StackEntry
        {
            public object obj;
            public Dictionary<string, FieldInfo> fields;
        }

        /// <summary>
        /// A boxed struct created for a field, together with the field and the owner it must be
        /// copied into once its own fields have been filled.
        /// </summary>
        struct ValueTypeAssignment
        {
            public object valueType;
            public FieldInfo field;
            public object owner;
        }

        /// <summary>
        /// Filled in token order, so an outer struct is listed before any struct nested inside it;
        /// the reverse loop at the end of Deserialize relies on that order.
        /// </summary>
        List<ValueTypeAssignment> valueTypeAssignments = new List<ValueTypeAssignment>();

        List<Token> tokens = new List<Token>();
        /// <summary>
        /// Root objects in the order their depth-zero lines appear; this list becomes the returned
        /// array.
        /// </summary>
        List<object> objectList = new List<object>();
        /// <summary>
        /// Count is the nesting depth: 0 on a root line, 1 inside a root object, and more inside
        /// that object's class and struct fields.
        /// </summary>
        Stack<StackEntry> objectStack = new Stack<StackEntry>();
        
        /// <summary>
        /// Per-type name-to-field maps: this one holds every field the binding flags return and is
        /// used below the root or when no attributes are set. The next one holds only
        /// attribute-selected fields and is used for roots. They are separate because one type can
        /// appear in both roles.
        /// </summary>
        Dictionary<Type, Dictionary<string, FieldInfo>> allFieldsPerType = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        Dictionary<Type, Dictionary<string, FieldInfo>> serializableFieldsPerType = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        /// <summary>
        /// Shared map for a null current object, so lookups under an unknown root or a null object
        /// find nothing; it must stay empty.
        /// </summary>
        Dictionary<string, FieldInfo> emptyFieldDict = new Dictionary<string, FieldInfo>();
        /// <summary>
        /// Keyed by exact field type, so a nullable type or a subclass does not match an entry
        /// registered for the underlying or base type.
        /// </summary>
        Dictionary<Type, IFieldDeserializer> deserializers = new Dictionary<Type, IFieldDeserializer>();

        /// <summary>
        /// Only root objects are filtered: Deserialize asks for all fields once the stack is deeper
        /// than one.
        /// </summary>
        Type[] targetAttributes; // If null, everything is deserialized.
        IObjectFactory rootObjectFactory;

        /// <summary>
        /// The field maps are built with the binding flags this selects, so a field the text names
        /// but these flags omit is skipped without error.
        /// </summary>
        bool includePrivateFields;

        /// <summary>
        /// Registers a parser for each built-in scalar type. Later RegisterTypeDeserializer calls
        /// replace these entries by key. A null factory falls back to SerializableObjectFactory,
        /// which builds its type map here at construction.
        /// </summary>
        public TextDeserializer(bool includePrivateFields = false, Type[] targetAttributes = null, IObjectFactory rootObjectFactory = null)
        {
            this.targetAttributes = targetAttributes;
            this.includePrivateFields = includePrivateFields;
            RegisterTypeDeserializer(typeof(IntPtr), new IntPtrDeserializer());
            RegisterTypeDeserializer(typeof(UIntPtr), new UIntPtrDeserializer());
            RegisterTypeDeserializer(typeof(long), new LongDeserializer());
            RegisterTypeDeserializer(typeof(ulong), new ULongDeserializer());
            RegisterTypeDeserializer(typeof(uint), new UIntDeserializer());
            RegisterTypeDeserializer(typeof(int), new IntDeserializer());
            RegisterTypeDeserializer(typeof(short), new ShortDeserializer());
            RegisterTypeDeserializer(typeof(ushort), new UShortDeserializer());
            RegisterTypeDeserializer(typeof(byte), new ByteDeserializer());
            RegisterTypeDeserializer(typeof(sbyte), new SByteDeserializer());
            RegisterTypeDeserializer(typeof(char), new CharDeserializer());
            RegisterTypeDeserializer(typeof(float), new FloatDeserializer());
            RegisterTypeDeserializer(typeof(double), new DoubleDeserializer());
            RegisterTypeDeserializer(typeof(bool), new BoolDeserializer());
            RegisterTypeDeserializer(typeof(string), new StringDeserializer());
            if(rootObjectFactory == null)
            {
                this.rootObjectFactory = new SerializableObjectFactory();
            }
            else
            {
                this.rootObjectFactory = rootObjectFactory;
            }
        }

        /// <summary>
        /// Overwrites any earlier entry for the type. Registered types are checked before the enum,
        /// array and object branches, so registering a class type here stops it from being read as
        /// a nested object.
        /// </summary>
        public void RegisterTypeDeserializer(Type type, IFieldDeserializer deserializer)
        {
            deserializers[type] = deserializer;
        }
        
        /// <summary>
        /// Token meaning depends on order: a Field token may create an object in objectToPush, and
        /// only the PushObject directly after it makes that object the target for the indented
        /// lines below.
        /// </summary>
        public object[] Deserialize(IReader reader)
        {
            // Cleared at the start too, as a call that threw leaves them filled.
            valueTypeAssignments.Clear();
            objectList.Clear();
            objectStack.Clear();
            // currObject and currFields are the object being filled and its field map;
            // objectToPush holds an object just created by a Field token until the PushObject that
            // follows it.
            object currObject = null;
            Dictionary<string, FieldInfo> currFields = null;
            object objectToPush = null;
            tokens.Clear();
            reader.ParseTokens(tokens);
            foreach (var t in tokens)
            {
                switch (t.type)
                {
                    case Token.Type.PushObject:
                        // The current object is saved even when it is null, as it is for the first
                        // PushObject, so the matching PopObject returns to the same level.
                        objectStack.Push(new StackEntry { obj = currObject, fields = currFields });
                        // With no prepared object (an unknown root id, a null class field, or a
                        // scalar field followed by an indented block), currObject becomes null and
                        // every field in this block is skipped.
                        currObject = objectToPush;
                        objectToPush = null;
                        // Depth 1 means a root object, which attributes filter when
                        // targetAttributes is set. Deeper objects get all fields, matching the
                        // serializer, which writes every field of a nested object.
                        currFields = getObjectfields(currObject, objectStack.Count > 1 || targetAttributes == null);
                        break;
                    case Token.Type.PopObject:
                        {
                            var s = objectStack.Pop();
                            currObject = s.obj;
                            currFields = s.fields;
                            // Clearing objectToPush stops an object created by the last field of
                            // the closed block from being pushed by a later PushObject.
                            objectToPush = null;
                            break;
                        }
                    case Token.Type.Field:
                        // Reset first, so only a Field token that creates an object leaves one
                        // pending; a scalar line cancels any earlier pending object.
                        objectToPush = null;
                        if (objectStack.Count == 0)
                        {
                            // An empty value becomes "" without calling GetValue; the default
                            // factory ignores the value either way.
                            string rootValue = "";
                            if (t.valueLength != 0)
                            {
                                rootValue = t.GetValue();
                            }
                            object newObj;
                            // The id is the root's type id; a failed lookup adds nothing to the
                            // result, and the block under it is skipped.
                            if(rootObjectFactory.TryCreateObject(t.GetId(), rootValue, out newObj))
                            {
                                objectToPush = newObj;
                                objectList.Add(objectToPush);
                            }
                            else
                            {
                                objectToPush = null;
                            }

                        }
                        else
                        {
                            // A field id the current object does not have, or any field under a
                            // null object, is skipped without error.
                            FieldInfo fieldInfo;
                            // We can try deserialize.
                            if (currObject != null && currFields.TryGetValue(t.GetId(), out fieldInfo))
                            {
                                IFieldDeserializer fieldDeserializer;
                                // Exact-type match comes first, so string and the built-in scalars
                                // are handled here before the later IEnumerable branch, which
                                // string would otherwise match.
                                if (deserializers.TryGetValue(fieldInfo.FieldType, out fieldDeserializer))
                                {
                                    fieldDeserializer.Deserialize(currObject, fieldInfo, t.GetValue());
                                }
                                else if(fieldInfo.FieldType.IsEnum)
                                {
                                    string valueStr = t.GetValue();
                                    // Example: for an enum with A = 1 and B = 2, the value "B"
                                    // matches index 1 and stores 2, while the value "3" matches no
                                    // name and is stored as the number 3 through Enum.ToObject.
                                    string[] names = fieldInfo.FieldType.GetEnumNames();
                                    var values = fieldInfo.FieldType.GetEnumValues();
                                    bool found = false;
                                    // Names and values come back in the same order, so index i
                                    // pairs a name with its value. Matching is case-sensitive; a
                                    // value with no name is written as its number, read below.
                                    for(int i = 0; i < values.Length; ++i)
                                    {
                                        if(names[i] == valueStr)
                                        {
                                            found = true;
                                            fieldInfo.SetValue(currObject, values.GetValue(i));
                                            break;
                                        }
                                    }
                                    if(!found && long.TryParse(valueStr, out long number))
                                    {
                                        found = true;
                                        fieldInfo.SetValue(currObject, Enum.ToObject(fieldInfo.FieldType, number));
                                    }
                                    if(!found)
                                    {
                                        throw new Exception("Error deserializing field " + fieldInfo.Name + ". Parsed value '" + valueStr + "' is not a valid enum value for enum " + fieldInfo.FieldType.Name + ".");
                                    }
                                }
                                else if(fieldInfo.FieldType.IsArray && t.IsValueEqualTo(TextSerializer.NULL_TOKEN))
                                {
                                    // Checked before the array parse below, whose bracket
                                    // stripping assumes the value starts with '[' and ends with
                                    // ']'.
                                    fieldInfo.SetValue(currObject, null);
                                }
                                else if(fieldInfo.FieldType.IsArray)
                                {
                                    // Example: for an int[] field, "[1, 2, 3]" gives the inner
                                    // text "1, 2, 3", which is split on ", " into three strings
                                    // and converted into a new int[3].
                                    string arrayInnerStr = t.GetValue();
                                    // Remove [ ] characters.
                                    arrayInnerStr = arrayInnerStr.Substring(1, arrayInnerStr.Length-2);
                                    // "[]" is an empty array, not one empty element.
                                    string [] elementStrings = arrayInnerStr.Length == 0 ? new string[0] : arrayInnerStr.Split(", ");
                                    Type elementType = fieldInfo.FieldType.GetElementType();
                                    Array arr = Array.CreateInstance(elementType, elementStrings.Length);
                                    for(int i = 0; i < elementStrings.Length; ++i)
                                    {
                                        // Convert.ChangeType converts each element string to the
                                        // element type; it throws InvalidCastException for an
                                        // element type it cannot convert a string into.
                                        arr.SetValue(Convert.ChangeType(elementStrings[i], elementType), i);
                                    }
                                    // The new array replaces the field's value, and its length is
                                    // the element count.
                                    fieldInfo.SetValue(currObject, arr);
                                }
                                else if (typeof(System.Collections.IEnumerable).IsAssignableFrom(fieldInfo.FieldType))
                                {
                                    // Arrays are caught by the branches above, so this throw is
                                    // reached by List<T> and other non-array collections.
                                    throw new Exception("Error deserializing field " + fieldInfo.Name + ". Deserializer does not yet handle deserialization of enumerables/collections.");
                                }
                                else if (fieldInfo.FieldType.IsClass)
                                {
                                    // NOTE: Checking for the token "null" is not as robust as it could be. (Eg. what if someone puts "null" in quotes?)
                                    if(t.IsValueEqualTo(TextSerializer.NULL_TOKEN))
                                    {
                                        // A null class field leaves objectToPush null, so an
                                        // indented block under this line would be skipped.
                                        fieldInfo.SetValue(currObject, null);
                                        objectToPush = null;
                                    }
                                    else
                                    {
                                        // Any other value, including an empty one, creates the
                                        // object and assigns it at once. The following PushObject
                                        // then fills this same instance through the reference.
                                        objectToPush = Activator.CreateInstance(fieldInfo.FieldType);
                                        fieldInfo.SetValue(currObject, objectToPush);
                                    }
                                }
                                else if (fieldInfo.FieldType.IsValueType)
                                {
                                    // The struct is created boxed, and the fields below write into
                                    // that box. Assigning it now would copy an empty struct, so
                                    // the copy into the owner waits for the loop after all tokens.
                                    objectToPush = Activator.CreateInstance(fieldInfo.FieldType);
                                    valueTypeAssignments.Add(new ValueTypeAssignment { valueType = objectToPush, field = fieldInfo, owner = currObject });
                                }
                                else
                                {
                                    // Reached by field types that are neither classes nor value
                                    // types, such as a non-collection interface type.
                                    throw new Exception("Error deserializing field " + fieldInfo.Name + ". Deserializer does not yet handle deserialization type " + fieldInfo.FieldType.Name + ".");
                                }
                            }
                        }
                        break;
                    default:
                        // Reached only by a Token.Type value outside the three declared names,
                        // such as one produced by a cast.
                        throw new Exception(string.Format("Unhandled token type: {0}", t.type));
                }
            }
            // Applied in reverse. With struct A holding struct B, B is listed second, so it is
            // copied into A's box first; then A's box, now holding B, is copied into its owner.
            // Forward order would copy A before B was set in it, losing B's values.
            for(int i = valueTypeAssignments.Count-1; i >= 0; --i)
            {
                var a = valueTypeAssignments[i];
                a.field.SetValue(a.owner, a.valueType);
            }
            // objectList and objectStack are emptied before returning; the token and
            // struct-assignment lists are cleared at the start of the next call.
            var objs = objectList.ToArray();
            objectList.Clear();
            objectStack.Clear();
            return objs;
        }

        /// <summary>
        /// Returns a name-to-field map for obj's type, built once per type and mode. When
        /// allFieldsShouldBeDeserialized is false, targetAttributes must be non-null; Deserialize
        /// passes false only in that case.
        /// </summary>
        public Dictionary<string, FieldInfo> getObjectfields(object obj, bool allFieldsShouldBeDeserialized)
        {
            if (obj == null)
            {
                return emptyFieldDict;
            }
            if (allFieldsShouldBeDeserialized)
            {
                Dictionary<string, FieldInfo> fieldDictionary;
                if (!allFieldsPerType.TryGetValue(obj.GetType(), out fieldDictionary))
                {
                    fieldDictionary = new Dictionary<string, FieldInfo>();
                    var fieldInfos = obj.GetType().GetFields(SerializationHelpers.getBindingFlags(includePrivateFields));
                    foreach (var fieldInfo in fieldInfos)
                    {
                        // Assigned through the indexer, so if the flags return two fields with one
                        // name, the later one wins instead of throwing.
                        fieldDictionary[fieldInfo.Name] = fieldInfo;
                    }
                    allFieldsPerType[obj.GetType()] = fieldDictionary;
                }
                return fieldDictionary;
            }
            else
            {
                Dictionary<string, FieldInfo> fieldDictionary;
                if (!serializableFieldsPerType.TryGetValue(obj.GetType(), out fieldDictionary))
                {
                    fieldDictionary = new Dictionary<string, FieldInfo>();
                    bool hasTargetAttribute = false;
                    // A type carrying any target attribute, directly or inherited, takes all its
                    // fields, as in the serializer; otherwise only fields carrying one are kept.
                    // Example: with targetAttributes {X}, a class marked X maps every field, while
                    // an unmarked class maps only its fields marked X.
                    foreach (var attribute in targetAttributes)
                    {
                        if (obj.GetType().IsDefined(attribute, true))
                        {
                            hasTargetAttribute = true;
                        }
                    }
                    var fieldInfos = obj.GetType().GetFields(SerializationHelpers.getBindingFlags(includePrivateFields));
                    foreach (var fieldInfo in fieldInfos)
                    {
                        if (hasTargetAttribute)
                        {
                            fieldDictionary[fieldInfo.Name] = fieldInfo;
                        }
                        else
                        {
                            foreach (var attribute in targetAttributes)
                            {
                                if (fieldInfo.IsDefined(attribute, true))
                                {
                                    fieldDictionary[fieldInfo.Name] = fieldInfo;
                                    break;
                                }
                            }
                        }
                    }
                    // Cached even when empty, so a type with no selected fields is not scanned
                    // again.
                    serializableFieldsPerType[obj.GetType()] = fieldDictionary;
                }
                return fieldDictionary;
            }
        }
    }
}
