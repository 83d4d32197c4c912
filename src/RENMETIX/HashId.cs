using System;
using System.Collections.Generic;
using System.Diagnostics;
using MessagePack;

namespace RENMETIX {
    // An ID defined by the hash of a string value.
    [MessagePackObject]
    [DebuggerDisplay("{getDebugStr()}")]
    public struct HashId : IComparable<HashId>, IEquatable<HashId> {
        // A hash defining our string value uniquely.
        [Key(0)]
        public ulong id;

        // Construct with a string hash.
        // Throws if the hash for this string has already been associated with a different string value.
        public HashId(string str) {
            // Lookup and insert share one lock on the static table, so two threads hashing the
            // same string cannot both insert or miss a collision.
            this.id = hash(str);

            // Store the hash.
            lock (hashes) {
                // Debug: Make sure we're not clobbering a key that already exists.
                string existingValue;
                if (hashes.TryGetValue(id, out existingValue)) {
                    if (existingValue != str) {
                        throw new Exception(string.Format("Hash collision detected: id={0}, strA={1}, strB={2}", id, str, existingValue));
                    }
                } else {
                    hashes[id] = str;
                }
            }
        }

        // MessagePack builds a read id through this constructor, as it matches a constructor's
        // parameters to the keys; the string stays in the table that deserializeStrings fills.
        [SerializationConstructor]
        public HashId(ulong id) {
            this.id = id;
        }

        // Debug string for this ID.
        public override string ToString() {
            // An id of 0 is treated as invalid here and by IsValid.
            if (id == 0) return "INVALID_ID (0)";
            lock (hashes) {
                string str = null;
                if (hashes.TryGetValue(id, out str)) {
                    return str ?? "";
                }
                return "UNKNOWN_ID";
            }
        }

        /// <summary>
        /// Only the low 32 bits are kept; equal ids still give equal hash codes, which is all
        /// Dictionary and HashSet need.
        /// </summary>
        public override int GetHashCode() {
            // This trunc loss of data here is intentional.
            return (int)id;
        }

        public int CompareTo(HashId other) {
            return id.CompareTo(other.id);
        }

        // Calculate a hash for a string.
        public static ulong hash(string str) {
            // Changing these seeds will break ALL SAVE DATA.
            ulong a = 2526055270775151ul;
            ulong b = 3653144551261183ul;

            // Letters A to Z are folded to lower case first, so "Foo" and "foo" give the same id;
            // other characters are added unchanged.
            for (int i = 0; i < str.Length; ++i) {
                int c = str[i];

                // Upper case to lower case
                if (c >= 'A' && c <= 'Z') {
                    c += 'a' - 'A';
                }

                a += (ulong)c;
                b += (ulong)c;
                // Each step adds the character and rotates a by 3 bits and b by 7 bits; the two
                // rotations differ so that a and b mix differently before the final xor.
                a = (a << 3) | (a >> (64 - 3));
                b = (b << 7) | (b >> (64 - 7));
            }
            ulong id = a ^ b;

            return id;
        }

        // == operator
        public bool Equals(HashId other) => this.id == other.id;

        // == operator, duplicate versions required.
        public override bool Equals(object other) => other is HashId otherId && this.id == otherId.id;
        public static bool operator ==(HashId a, HashId b) => a.id == b.id;
        public static bool operator !=(HashId a, HashId b) => a.id != b.id;

        // Implicitly convert direct from strings.
        public static implicit operator HashId(string str) {
            return new HashId(str);
        }

        public bool IsValid() {
            return id != 0;
        }

        static Dictionary<ulong, string> hashes = new Dictionary<ulong, string>();

        public static Dictionary<ulong, string> serializeStrings() {
            lock (hashes) {
                return new Dictionary<ulong, string>(hashes);
            }
        }

        /// <summary>
        /// Each string is rehashed rather than trusting the stored key, so a loaded table still
        /// goes through the collision check. The nested lock in the constructor is allowed because
        /// C# locks are re-entrant on the same thread.
        /// </summary>
        public static void deserializeStrings(Dictionary<ulong, string> strs) {
            lock (hashes) {
                // Add everything to our static tables.
                foreach (KeyValuePair<ulong, string> kvp in strs) {
                    new HashId(kvp.Value);
                }
            }
        }
    }
}
