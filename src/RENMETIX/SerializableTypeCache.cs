using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace RENMETIX {
    // Marks a type that the text deserializer may create from its name on a root line.
    public interface ISerializable {
    }

    [NoStrip]
    public class SerializableTypeCache : AssemblyProcessor {

        private Dictionary<string, Type> typeNameToType = new Dictionary<string, Type>();

        // Build a list of types we can serialize from the given assembly.
        public override void ProcessAssembly(Assembly assembly, Type[] types) {
            // We're looking to build a fixed list of types that can be serialized.
            foreach (var type in types) {
                // The interface itself is skipped, so only types that implement it are registered.
                if (typeof(ISerializable).IsAssignableFrom(type)) {
                    if (type == typeof(ISerializable)) continue; 

                    // Register this type.
                    typeNameToType[type.Name] = type;
                }
            }
        }

        public Dictionary<string, Type> GetSerializableTypes() {
            return typeNameToType;
        }
    }
}
