/*
 * Unit test that allocates 1024 ints from a capacity-4 array, forcing eight doublings up to 1024,
 * checks that each handle reads back its value, then frees all of them, for ten rounds so that
 * later rounds reuse freed handles.
 */
using RENMETIX;

public static class PackedHandleArrayTests
{
    [UnitTest]
    static void TestPackedHandleArray() {
        PackedHandleArray<int> packedHandleArray = new PackedHandleArray<int>(4);
        for(int it = 0; it < 10; it++)
        {
            int[] handles = new int[1024];
            for (int i = 0; i < 1024; i++)
            {
                handles[i] = packedHandleArray.Allocate(i);
            }

            for (int i = 0; i < 1024; i++)
            {
                int handle = handles[i];
                Dbg.ReleaseAssert(packedHandleArray.GetDataRef(handle) == i);
            }

            for (int i = 0; i < 1024; i++)
            {
                packedHandleArray.Free(handles[i]);
            }
        }

    }
}
