/*
 * Unit test for the native array with Allocator.Temp and capacity 4: ten rounds of allocating 1024
 * ints, reading the raw buffer in slot order and freeing every handle, then a final Dispose.
 */
using RENMETIX;
using Unity.Collections;

public static class PackedHandleNativeArrayTests
{
    [UnitTest]
    static void TestPackedHandleArray() {
        PackedHandleNativeArray<int> packedHandleArray = new PackedHandleNativeArray<int>(Allocator.Temp, 4);
        for(int it = 0; it < 10; it++)
        {
            var handles = new int[1024];
            for (int i = 0; i < 1024; i++)
            {
                handles[i] = packedHandleArray.Allocate(i);
            }

            // Allocating from an empty array fills slots in order, so item i sits in slot i.
            for (int i = 0; i < 1024; i++)
            {
                Dbg.ReleaseAssert(packedHandleArray.GetNativeArray()[i] == i);
            }

            // Each Free moves the current last item into the freed slot, so later rounds hand out
            // handles in a shuffled order.
            for (int i = 0; i < 1024; i++)
            {
                packedHandleArray.Free(handles[i]);
            }
        }

        packedHandleArray.Dispose();

    }
}
