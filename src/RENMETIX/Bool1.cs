namespace RENMETIX
{
    /// <summary>
    /// Many graphics API's require use of blittable data types.
    /// This is a simple struct for representing 1-byte bool that we can cast to.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{byteValue != 0}")]
    public struct Bool1
    {
        public Bool1(bool isSet) 
        {
            // Stored as 0 or 1, so it fits in one byte and matches bool semantics when cast back.
            byteValue = isSet ? (byte)1 : (byte)0;
        }

        private byte byteValue;

        /// <summary>
        /// Casts this to a C# bool 
        /// </summary>
        public static implicit operator bool(Bool1 b)
        {
            // Any nonzero byte reads as true.
            return b.byteValue != 0;
        }
        /// <summary>
        /// Casts bool to Bool1
        /// </summary>
        public static implicit operator Bool1(bool isSet)
        {
            return new Bool1(isSet);
        }

        public override string ToString()
        {
            return (byteValue != 0).ToString();
        }
    }
}
