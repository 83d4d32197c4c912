/*
 * Writes an object graph as text through an IWriter, walking fields with reflection. The root's
 * short type name opens the output. Each field is then written as a scalar through a registered
 * ITypeSerializer, as an array of such scalars, as an enum name or number, or as a nested child
 * object for class and struct fields, recursing with all fields forced on. Attribute filtering
 * therefore affects only the root's own fields, and field lists and attribute checks are cached
 * per type for the instance's lifetime. A list of the class objects on the current path stops a
 * reference cycle from recursing without end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENMETIX
{
    // A simple and lean serialization library for serializing objects.
    // Outputs a Yaml-ish text format that is easy for humans to read.
    // There is a run-time cost to the implementation (no code generation) but it is very
    // simple and flexible to program.
    public sealed class TextSerializer
    {
        // A generic writer. Abstracts how & what we serialize into.
        // Writers are passed into Serialize.
        public interface IWriter
        {
            void Write(string id, string value);
            void BeginRootObject(string type);
            void EndRootObject();
            /// <summary>
            /// Paired with EndChildObject around the fields of a class or struct field.
            /// </summary>
            void BeginChildObject(string id, string type);
            void EndChildObject();
            /// <summary>
            /// Called only for non-null arrays. WriteArrayValue follows once per element, with
            /// isLastEntry true on the final one, then EndArray; an empty array gets BeginArray and
            /// EndArray with no values between.
            /// </summary>
            void BeginArray(string id);
            void WriteArrayValue(string value, bool isLastEntry);
            void EndArray();
        }

        public interface ITypeSerializer
        {
            string Serialize(object obj);
        }

        public sealed class BasicSerializer : ITypeSerializer
        {
            public string Serialize(object obj)
            {
                // A null string field is written as NULL_TOKEN, as a null object is.
                return obj == null ? NULL_TOKEN : obj.ToString();
            }
        }

        /// <summary>
        /// Shared with TextDeserializer, which maps this exact text back to null for string, array
        /// and class fields.
        /// </summary>
        public const string NULL_TOKEN = "null";

        /// <summary>
        /// Decides filtering only for the root's fields; nested objects are written in full.
        /// </summary>
        Type[] serializedAttributes; // If null, everything gets serialized.
        bool includePrivateFields;

        /// <summary>
        /// Looked up by exact declared type for fields, and by runtime type for array elements.
        /// </summary>
        Dictionary<Type, ITypeSerializer> typeSerializers = new Dictionary<Type, ITypeSerializer>();

        /// <summary>
        /// Separate caches for the filtered and full field lists, because one type can be written
        /// both as a root and as a nested object.
        /// </summary>
        Dictionary<Type, FieldInfo[]> objTypeToSerializableFields = new Dictionary<Type, FieldInfo[]>();
        Dictionary<Type, FieldInfo[]> objTypeToAllFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// Scratch buffer reused while building filtered lists; its contents are copied out before
        /// caching.
        /// </summary>
        List<FieldInfo> tempFields = new List<FieldInfo>();

        /// <summary>
        /// Caches whether a type carries any of serializedAttributes, inherited ones included.
        /// </summary>
        Dictionary<Type, bool> typesWithTargetAttribute = new Dictionary<Type, bool>();

        /// <summary>
        /// The objects being written, root first, so a reference back to one of them, which text
        /// can't hold, is reported instead of being followed without end.
        /// </summary>
        List<object> objectsBeingWritten = new List<object>();

        /// <summary>
        /// One BasicSerializer instance serves all built-in types; later RegisterTypeSerializer
        /// calls replace entries by key.
        /// </summary>
        public TextSerializer(bool includePrivateFields = false, Type[] targetAttributes = null)
        {
            this.includePrivateFields = includePrivateFields;
            BasicSerializer serializer = new BasicSerializer();
            foreach(Type numericType in SerializationHelpers.NUMERIC_TYPES)
            {
                RegisterTypeSerializer(numericType, serializer);
            }
            RegisterTypeSerializer(typeof(bool), serializer);
            RegisterTypeSerializer(typeof(string), serializer);
            this.serializedAttributes = targetAttributes;
        }

        public void RegisterTypeSerializer(Type type, ITypeSerializer serializer)
        {
            typeSerializers[type] = serializer;
        }

        /// <summary>
        /// Resets the cycle list to just the root, so nothing carries over between calls, even
        /// after a call that threw.
        /// </summary>
        public void Serialize(object obj, IWriter writer)
        {
            objectsBeingWritten.Clear();
            objectsBeingWritten.Add(obj);
            // Type.Name is the short name, without namespace.
            writer.BeginRootObject(obj.GetType().Name);
            InternalSerialize(obj, writer, false);
            writer.EndRootObject();
        }

        void InternalSerialize(object obj, IWriter writer, bool forceAllFieldsToBeSerialized)
        {
            // User wants to serialize fields with attributes, but if the class has
            // an attribute we'll serialize all fields.
            if(serializedAttributes != null)
            {
                bool hasTargetAttribute;
                if(!typesWithTargetAttribute.TryGetValue(obj.GetType(), out hasTargetAttribute))
                {
                    foreach(var attribute in serializedAttributes)
                    {
                        if(obj.GetType().IsDefined(attribute, true))
                        {
                            hasTargetAttribute = true;
                            break;
                        }
                    }
                    typesWithTargetAttribute[obj.GetType()] = hasTargetAttribute;
                }
                if(hasTargetAttribute)
                {
                    forceAllFieldsToBeSerialized = true;
                }
            }
            else
            {
                // With no attributes configured, every object is written in full.
                forceAllFieldsToBeSerialized = true;
            }
        
            FieldInfo[] fields = null;
            if(forceAllFieldsToBeSerialized)
            {
                if(!objTypeToAllFields.TryGetValue(obj.GetType(), out fields))
                {
                    fields = obj.GetType().GetFields(SerializationHelpers.getBindingFlags(includePrivateFields));
                    objTypeToAllFields.Add(obj.GetType(), fields);
                }
            }
            else
            {
                if(!objTypeToSerializableFields.TryGetValue(obj.GetType(), out fields))
                {
                    fields = obj.GetType().GetFields(SerializationHelpers.getBindingFlags(includePrivateFields));
                    tempFields.Clear();
                    foreach(var field in fields)
                    {
                        foreach(Type serializedAttribute in serializedAttributes)
                        {
                            if(field.IsDefined(serializedAttribute, true))
                            {
                                tempFields.Add(field);
                                break;
                            }
                        }
                    }
                    // If every field is selected, the full array is cached as is. Otherwise a copy
                    // of the buffer is cached, because tempFields is cleared on the next build.
                    if(tempFields.Count < fields.Length)
                    {
                        fields = tempFields.ToArray();
                    }
                    objTypeToSerializableFields.Add(obj.GetType(), fields);
                }
            }

            foreach(var field in fields)
            {
                ITypeSerializer typeSerializer;
                if(typeSerializers.TryGetValue(field.FieldType, out typeSerializer))
                {
                    // The field name is the id. Example: an int field holding 5 is written as its
                    // name with "5", and a null string field as NULL_TOKEN.
                    writer.Write(field.Name, typeSerializer.Serialize(field.GetValue(obj)));
                    continue;
                }
                if(field.FieldType.IsArray)
                {
                    object fieldObj = field.GetValue(obj);
                    if(fieldObj == null)
                    {
                        writer.Write(field.Name, NULL_TOKEN);
                        continue;
                    }

                    writer.BeginArray(field.Name);

                    Array array = (Array)fieldObj;
                    for(int idx = 0; idx < array.Length; ++idx)
                    {
                        object elem = array.GetValue(idx);
                        ITypeSerializer elemTypeSerializer;
                        // Elements are matched by runtime type, so an object[] holding ints uses
                        // the int serializer; an element of an unregistered type throws.
                        if(typeSerializers.TryGetValue(elem.GetType(), out elemTypeSerializer))
                        {
                            var elemValue = elemTypeSerializer.Serialize(elem);
                            writer.WriteArrayValue(elemValue, idx == array.Length - 1);
                        }
                        else
                        {
                            throw new Exception("Error serializing field " + field.Name + ". Serializer does not yet handle serialization of arrays with element type " + elem.GetType().Name + ".");
                        }
                    }
                    writer.EndArray();
                    continue;
                }
                if(typeof(System.Collections.IEnumerable).IsAssignableFrom(field.FieldType))
                {
                    throw new Exception("Error serializing field " + field.Name + ". Serializer does not yet handle serialization of enumerables/collections.");
                }
                if(field.FieldType.IsClass)
                {
                    var fieldObjValue = field.GetValue(obj);
                    if(fieldObjValue == null)
                    {
                        writer.Write(field.Name, NULL_TOKEN);
                        continue;
                    }
                    // Compared by reference against the chain from the root to the current object.
                    // Example: with A.child = B and B.parent = A, writing B.parent throws. Objects
                    // leave the list when their write ends, so one object reached through two
                    // sibling fields is written twice, as two separate child objects.
                    foreach(var objectBeingWritten in objectsBeingWritten)
                    {
                        if(objectBeingWritten == fieldObjValue)
                        {
                            throw new Exception("Error serializing field " + field.Name + ". Serializer does not handle a reference back to an object it is writing.");
                        }
                    }
                    objectsBeingWritten.Add(fieldObjValue);
                    writer.BeginChildObject(field.Name, field.FieldType.Name);
                    // Nested objects always write every field, whatever attributes they carry.
                    InternalSerialize(fieldObjValue, writer, true);
                    writer.EndChildObject();
                    objectsBeingWritten.RemoveAt(objectsBeingWritten.Count - 1);
                    continue;
                }
                if(field.FieldType.IsEnum)
                {
                    var fieldObjValue = field.GetValue(obj);
                    // A value that matches no declared name, such as a combination of flags, is
                    // written as its number.
                    var valueAsString = field.FieldType.GetEnumName(fieldObjValue) ?? ((Enum)fieldObjValue).ToString("D");
                    writer.Write(field.Name, valueAsString);
                    continue;
                }
                // Struct
                if(field.FieldType.IsValueType)
                {
                    // Structs are not added to the cycle list: each GetValue returns a fresh boxed
                    // copy, and a struct cannot contain itself by value.
                    writer.BeginChildObject(field.Name, field.FieldType.Name);
                    var fieldObjValue = field.GetValue(obj);
                    InternalSerialize(fieldObjValue, writer, true);
                    writer.EndChildObject();
                    continue;
                }

                // Unhandled field type
                throw new Exception("Error serializing field " + field.Name + ". Serializer does not yet handle serialization of type: " + field.FieldType.Name + ".");
            }
        }
    }
}
