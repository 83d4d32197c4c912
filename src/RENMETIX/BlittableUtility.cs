using System;

namespace RENMETIX
{
    /// <summary>
    /// Provides utility functions for dealing with blittable (C#-pinned) structs.
    /// </summary>
    public static class BlittableUtility
    {
        /// <summary>
        /// A struct can only be safely cast to its equivalent C++ data type if all of its members are also blittable.
        /// blittable doesn't apply to member functions, only to member variables.
        /// </summary>
        public static bool IsBlittable(Type type, out string errorMessage)
        {
            // A C# bool has no fixed native size, so it is rejected; Bool1 stands in at one byte.
            if (type == typeof(bool))
            {
                errorMessage = type.Name + " is not blittable. Try using a 'Bool1' instead of a bool.";
                return false;
            }

            if (type.IsClass)
            {
                errorMessage = type.Name + " is not blittable. Try using a struct instead of a class.";
                return false;
            }

            // Primitives and enums are blittable as they are; other structs are checked field by
            // field, recursively.
            if (type.IsValueType && !type.IsEnum && !type.IsPrimitive)
            {
                System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                foreach (var fieldInfo in fields)
                {
                    if (!IsBlittable(fieldInfo.FieldType, out string fieldErrorMessage))
                    {
                        // Prefixes the struct name, so a nested failure reads like
                        // "Outer.Inner.bool is not blittable...".
                        errorMessage = type.Name + "." + fieldErrorMessage;
                        return false;
                    }
                }
            }
            errorMessage = "";

            return true;
        }


    }
}
