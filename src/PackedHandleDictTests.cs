/*
 * Unit test that adds 1024 int keys mapped to themselves, checking each one after adding and again
 * before removing it, for ten rounds over one dict so slots are reused.
 */
using RENMETIX;
using System.Collections.Generic;

public static class PackedHandleDictTests
{
    [UnitTest]
    static void testPackedHandleDict()
    {
        var packedHandleDict = new PackedHandleDict<int, int>(4);
        for(int it = 0; it < 10; it++)
        {
            for (int i = 0; i < 1024; i++)
            {
                packedHandleDict.Add(i, i);
                Dbg.ReleaseAssert(packedHandleDict[i] == i);
            }

            for (int i = 0; i < 1024; i++)
            {
                Dbg.ReleaseAssert(packedHandleDict[i] == i);
                packedHandleDict.Remove(i);
            }
        }
    }

}
