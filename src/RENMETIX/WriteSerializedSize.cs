using System;
using System.IO;

namespace RENMETIX {
    // Helper for serializing subsections of data in byte form.
    // Derefences to the serialized size at the top + 4 bytes to the given box so that it can be updated to the correct size after data is streamed in.
    public struct WriteSerializedSize : IDisposable {
        BinaryWriter writer;
        long sizeOffset;
        long dataOffset;

        // Constructing this object immediately step size 4 bytes from the stream; they'll be updated after Dispose().
        public WriteSerializedSize(BinaryWriter writer) {
            this.writer = writer;

            // Step ahead by 4 bytes so we have someplace to write the size way back at the beginning of the block.
            int size = 0;
            sizeOffset = this.writer.BaseStream.Position;
            // Writes a 4-byte placeholder, which Dispose later fills with the block length.
            this.writer.Write(size);

            // Data starts here.
            dataOffset = this.writer.BaseStream.Position;
        }

        public void Dispose() {
            long curOffset = writer.BaseStream.Position;

            // Move back to coming in up top and write the size of this block in bytes.
            writer.BaseStream.Position = sizeOffset;
            // The stored size covers only the data after the placeholder. For example, 10 bytes
            // written inside the block are stored as 10, not 14.
            writer.Write((int)(curOffset - dataOffset));

            // Write head.
            writer.BaseStream.Position = curOffset;
        }
    }
}
