/*
 * Deep-copies an object graph by reflection: clone creates an empty instance of the runtime type
 * and copy fills its fields, copying simple and blittable values directly and calling clone again
 * for class and other struct fields. objectsBeingCopied holds the chain of sources still in
 * progress with their copies, so a cycle resolves to the copy being built. Only the root's fields
 * are filtered by targetAttributes; nested objects copy every field the binding flags expose.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENMETIX {
    public sealed class ObjectCloner {
        /// <summary>
        /// Filtered root field lists, stored only for types that carry a target attribute
        /// themselves; a type whose fields are tagged one by one is filtered again on every call.
        /// </summary>
        private Dictionary<Type, FieldInfo[]> serializableFieldsByType = new Dictionary<Type, FieldInfo[]>();
        private Dictionary<Type, FieldInfo[]> allFieldsByType = new Dictionary<Type, FieldInfo[]>();
        private List<FieldInfo> tempFields = new List<FieldInfo>();
        /// <summary>
        /// Each object still being copied with its copy, so a reference back to one of them, such
        /// as a child's parent, is pointed at that copy instead of being copied again without end.
        /// </summary>
        private List<KeyValuePair<object, object>> objectsBeingCopied = new List<KeyValuePair<object, object>>();
        /// <summary>
        /// Types whose value is assigned as is; blittable structs met while copying are added, so
        /// the set grows over the cloner's life and later fields of that type skip the blittable
        /// check.
        /// </summary>
        private HashSet<Type> directCopyTypes = new HashSet<Type>() { typeof(IntPtr), typeof(UIntPtr), typeof(Int64), typeof(UInt64), typeof(UInt32), typeof(Int32), typeof(Int16), typeof(UInt16), typeof(byte), typeof(SByte), typeof(Char), typeof(Single), typeof(Double), typeof(Boolean), typeof(String) };

        private Type[] targetAttributes;
        private bool includePrivateFields;

        public ObjectCloner(bool includePrivateFields = false, Type[] targetAttributes = null) {
            this.targetAttributes = targetAttributes;
            this.includePrivateFields = includePrivateFields;
        }

        public void copy(object source, object target) {
            // Clearing here also drops entries left behind when an earlier call threw before it
            // could pop them.
            objectsBeingCopied.Clear();
            copy(source, target, true);
        }

        // Treat fields as serializable even if they do not have the Serialize attribute.
        private void copy(object source, object target, bool isRootObject) {
            // Fields come from the source's runtime type and are set on target, so target must be
            // that type or derive from it.
            FieldInfo[] allFields = getFields(source.GetType(), isRootObject);
            // Pushed before the fields are walked and popped at the end, so the list holds only
            // the objects on the current path from the root.
            objectsBeingCopied.Add(new KeyValuePair<object, object>(source, target));

            foreach (var field in allFields) {
                if (directCopyTypes.Contains(field.FieldType)) {
                    field.SetValue(target, field.GetValue(source));
                } else if (field.FieldType.IsArray) {
                    throw new Exception("Error cloning field " + field.Name + ": Object cloner does not yet support arrays.");
                } else {
                    if (field.FieldType.IsClass) {
                        // Each nested class is rebuilt with Activator.CreateInstance, so it needs
                        // a public parameterless constructor. Shared references become separate
                        // copies; a reference back to an object still being copied gets its copy.
                        field.SetValue(target, clone(field.GetValue(source), false));
                    } else if (field.FieldType.IsValueType) {
                        // Blittable value types are fine to serialize.
                        string reason;
                        if (BlittableUtility.IsBlittable(field.FieldType, out reason)) {
                            directCopyTypes.Add(field.FieldType);
                            field.SetValue(target, field.GetValue(source));
                        } else {
                            // A non-blittable struct arrives boxed; clone creates a boxed default
                            // of its type, fills its fields, and SetValue unboxes the result into
                            // target.
                            field.SetValue(target, clone(field.GetValue(source), false));
                        }
                    } else {
                        throw new Exception("Error cloning field " + field.Name + ": Object cloner does not yet support type '" + field.FieldType.Name + "'.");
                    }
                }
            }
            objectsBeingCopied.RemoveAt(objectsBeingCopied.Count - 1);
        }

        public object clone(object obj) {
            objectsBeingCopied.Clear();
            return clone(obj, true);
        }

        private object clone(object obj, bool isRootObject) {
            if (obj == null) {
                return null;
            }
            // Compared by reference against in-progress sources; a match returns the unfinished
            // copy, whose remaining fields are filled when its own copy call resumes.
            foreach (var pair in objectsBeingCopied) {
                if (pair.Key == obj) {
                    return pair.Value;
                }
            }

            // The runtime type, not the declared field type, is created, so a field holding a
            // derived instance gets a copy of the derived type.
            object emptyInstance = Activator.CreateInstance(obj.GetType());
            copy(obj, emptyInstance, isRootObject);

            return emptyInstance;
        }

        private FieldInfo[] getFields(Type type, bool isRootObject) {
            if (isRootObject && this.targetAttributes != null) {
                FieldInfo[] fields;
                if (!serializableFieldsByType.TryGetValue(type, out fields)) {
                    fields = type.GetFields(SerializationHelpers.getBindingFlags(this.includePrivateFields));

                    var typeHasTargetAttribute = false;
                    foreach (var attribute in this.targetAttributes) {
                        if (type.IsDefined(attribute, true)) {
                            typeHasTargetAttribute = true;
                            break;
                        }
                    }

                    if (typeHasTargetAttribute) {
                        serializableFieldsByType[type] = fields;
                        return fields;
                    } else {
                        tempFields.Clear();

                        for (int i = 0; i < fields.Length; ++i) {
                            FieldInfo field = fields[i];

                            var addedField = false;
                            foreach (var attribute in this.targetAttributes) {
                                if (field.IsDefined(attribute, true)) {
                                    addedField = true;
                                    break;
                                }
                            }

                            if (addedField) {
                                tempFields.Add(field);
                            }
                        }

                        // Example: five fields with two tagged gives a new two-element array; if
                        // all five are tagged the original array is returned, since tempFields is
                        // scratch space reused by each call.
                        if (tempFields.Count != fields.Length) {
                            fields = tempFields.ToArray();
                        }

                        return fields;
                    }
                } else {
                    return fields;
                }
            } else {
                FieldInfo[] fields;
                if (!allFieldsByType.TryGetValue(type, out fields)) {
                    fields = type.GetFields(SerializationHelpers.getBindingFlags(this.includePrivateFields));
                    allFieldsByType[type] = fields;
                }

                return fields;
            }

        }
    }
}
