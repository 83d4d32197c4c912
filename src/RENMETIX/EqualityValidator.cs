using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace RENMETIX {
    /// <summary>
    /// Walks two objects field by field with reflection and throws on the first difference, naming
    /// the field, or for an array its lengths or elements.
    /// </summary>
    public class EqualityValidator {
        private Dictionary<Type, IValidator> validators = new Dictionary<Type, IValidator>();
        private Type[] targetAttributes;
        private Type[] excludeAttributes;
        private List<FieldInfo> fieldList = new List<FieldInfo>();
        private bool includePrivateFields;
        /// <summary>
        /// Pairs of instances already compared in this call, so a reference back to one of them,
        /// such as a child's parent, is not walked again.
        /// </summary>
        private List<KeyValuePair<object, object>> comparedPairs = new List<KeyValuePair<object, object>>();

        public interface IValidator {
            void Validate(FieldInfo field, object a, object b);
        }

        public EqualityValidator(bool includePrivateFields = false, Type[] targetAttributes = null, Type[] excludeAttributes = null) {
            var simpleValidator = new SimpleTypeValidator();
            foreach (var type in SerializationHelpers.NUMERIC_TYPES) {
                RegisterTypeValidator(type, simpleValidator);
            }
            RegisterTypeValidator(typeof(bool), simpleValidator);
            RegisterTypeValidator(typeof(string), simpleValidator);

            this.targetAttributes = targetAttributes;
            this.excludeAttributes = excludeAttributes;
            this.includePrivateFields = includePrivateFields;
        }

        public void RegisterTypeValidator(Type type, IValidator validator) {
            // A later registration for the same type replaces the earlier one.
            validators[type] = validator;
        }

        public void ValidateEquality(object a, object b) {
            comparedPairs.Clear();
            ValidateEquality(a, b, false);
        }

        // Treat fields as serializable even if they do not have the serializable attribute.
        private void ValidateEquality(object a, object b, bool validateAllFields = false) {
            // Reference equality returns early, which also covers both being null and the same
            // instance.
            if (a == b) {
                return;
            }

            // Unity incorrectly overloads the == operator so that a destroyed object is considered to be null.  Handle it here (but only for classes that might be destroyed).
            if (a != null && typeof(UnityEngine.Object).IsAssignableFrom(a.GetType())) {
                // Casting to UnityEngine.Object makes == use Unity's operator, so a destroyed
                // object on one side counts as null and matches a real null on the other side.
                if (((UnityEngine.Object)a) == null)
                    a = null;
            }
            if (b != null && typeof(UnityEngine.Object).IsAssignableFrom(b.GetType())) {
                if (((UnityEngine.Object)b) == null)
                    b = null;
            }

            if (a == null && b == null) {
                return;
            }

            if (a == null && b != null) {
                throw new Exception("Object a is null and object b is not.");
            }

            if (a != null && b == null) {
                throw new Exception("Object b is null and object a is not.");
            }

            // Types must match exactly; a derived instance against its base type fails here.
            if (a.GetType() != b.GetType()) {
                throw new Exception("Mismatched types: typeA=" + a.GetType().Name + ", typeB=" + b.GetType().Name);
            }

            // A boxed simple value, such as an array element or what an interface field holds, has
            // no public fields to walk, so it is compared whole, as SimpleTypeValidator does.
            if (a.GetType().IsPrimitive || a.GetType().IsEnum || a is string) {
                if (a is float floatA ? !Mathf.Approximately(floatA, (float)b) : !a.Equals(b)) {
                    throw new Exception(string.Format("Values are not equal: valueA={0}, valueB={1}", a, b));
                }
                return;
            }

            if (!a.GetType().IsValueType) {
                foreach (var pair in comparedPairs) {
                    if (pair.Key == a && pair.Value == b) {
                        return;
                    }
                }
                comparedPairs.Add(new KeyValuePair<object, object>(a, b));
            }

            // An array has no instance fields, so its length and each of its elements are compared.
            if (a is Array arrayA) {
                var arrayB = (Array)b;
                if (arrayA.Length != arrayB.Length) {
                    throw new Exception(string.Format("Array lengths are not equal: lengthA={0}, lengthB={1}", arrayA.Length, arrayB.Length));
                }
                for (int i = 0; i < arrayA.Length; ++i) {
                    ValidateEquality(arrayA.GetValue(i), arrayB.GetValue(i), true);
                }
                return;
            }

            var allFields = a.GetType().GetFields(SerializationHelpers.getBindingFlags(this.includePrivateFields));
            fieldList.Clear();

            // Handle any filtering we need to.
            if ((this.targetAttributes == null && this.excludeAttributes == null) | validateAllFields) {
                fieldList.AddRange(allFields);
            } else {
                foreach (var field in allFields) {
                    // We  exclude this field if it has any of the excludeAttributes tags
                    if (this.excludeAttributes != null) {
                        var foundExcludeAttribute = false;
                        foreach (var attribute in this.excludeAttributes) {
                            // An attribute on the declaring type counts the same as an attribute
                            // on the field, so tagging a class excludes or targets all of its
                            // fields.
                            if (field.DeclaringType.IsDefined(attribute, true)) {
                                foundExcludeAttribute = true;
                                break;
                            } else if (field.IsDefined(attribute, true)) {
                                foundExcludeAttribute = true;
                                break;
                            }
                        }

                        // Skip anything that we're excluding
                        if (foundExcludeAttribute) {
                            continue;
                        }
                    }

                    // With only exclude attributes given, every field that is not excluded is
                    // kept.
                    if (this.targetAttributes == null) {
                        // Add fields if there's no attributes
                        fieldList.Add(field);
                    } else {
                        // Go through our field tags and add any fields that match
                        foreach (var attribute in this.targetAttributes) {
                            if (field.DeclaringType.IsDefined(attribute, true)) {
                                fieldList.Add(field);
                                break;
                            } else if (field.IsDefined(attribute, true)) {
                                fieldList.Add(field);
                                break;
                            }
                        }
                    }
                }
            }

            // When no field was filtered out, the original array from GetFields is used.
            if (fieldList.Count != allFields.Length) {
                allFields = fieldList.ToArray();
            }

            foreach (FieldInfo field in allFields) {
                IValidator validator;
                // Registered validators are matched on the exact field type, not on base types.
                if (validators.TryGetValue(field.FieldType, out validator)) {
                    validator.Validate(field, a, b);
                } else if (field.FieldType.IsEnum) {
                    var fieldA = field.GetValue(a);
                    var fieldB = field.GetValue(b);

                    // Boxed enums compare by type and value through Equals.
                    if (!fieldA.Equals(fieldB)) {
                        throw new Exception(string.Format("Values are not equal: field={0}, valueA={1}, valueB={2}", field.Name, fieldA, fieldB));
                    }
                } else if (field.FieldType.IsClass || field.FieldType.IsInterface) {
                    // Recurse into class and interface fields.
                    ValidateEquality(field.GetValue(a), field.GetValue(b), true);
                } else if (field.FieldType.IsValueType) {
                    // Structs can't have recursive structs so this is totally ok to recurse.
                    ValidateEquality(field.GetValue(a), field.GetValue(b), true);
                } else {
                    throw new Exception("Unhandled field: field=" + field.Name + ", fieldType=" + field.FieldType.Name);
                }

            }
        }

        /// <summary>
        /// Compares primitive and string fields, with null checks before the value comparison.
        /// </summary>
        public class SimpleTypeValidator : IValidator {
            public void Validate(FieldInfo field, object a, object b) {
                var fieldA = field.GetValue(a);
                var fieldB = field.GetValue(b);

                if (fieldA == null && fieldB == null) {
                    return;
                }

                if (fieldA == null && fieldB != null) {
                    throw new Exception(string.Format("Field values are not equal: field={0}, valueA=null, valueB={1}", field.Name, fieldB));
                }

                if (fieldA != null && fieldB == null) {
                    throw new Exception(string.Format("Field values are not equal: field={0}, valueA={1}, valueB=null", field.Name, fieldA));
                }

                // Floats use Mathf.Approximately; double and every other type use exact Equals.
                if (field.FieldType == typeof(float)) {
                    if (!Mathf.Approximately((float)fieldA, (float)fieldB)) {
                        throw new Exception(string.Format("Field values are not equal: field={0}, valueA={1}, valueB={2}", field.Name, fieldA, fieldB));
                    }
                } else if (!fieldA.Equals(fieldB)) {
                    throw new Exception(string.Format("Field values are not equal: field={0}, valueA={1}, valueB={2}", field.Name, fieldA, fieldB));
                }
            }
        }
    }
}
