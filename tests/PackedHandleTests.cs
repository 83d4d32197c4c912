using System.Linq;
using Unity.Collections;
using Xunit;

public class PackedHandleTests
{
    [Fact]
    public void FreeingFromTheMiddleKeepsEveryOtherHandle()
    {
        var array = new PackedHandleArray2<int, string>(2);
        var handles = Enumerable.Range(0, 5).Select(i => array.Allocate(i, "item" + i)).ToArray();
        // Items are packed to Count, so freeing from the middle moves an item; every surviving
        // handle must still resolve to its own data.
        array.Free(handles[2]);

        Assert.Equal(4, array.Count);
        Assert.Equal(4, array.Items0.Length);
        Assert.Equal(4, array.Items1.Length);
        foreach (int i in new[] { 0, 1, 3, 4 })
        {
            Assert.Equal(i, array.GetData0Ref(handles[i]));
            Assert.Equal("item" + i, array.GetData1Ref(handles[i]));
        }
    }

    [Fact]
    public void FreeingFromTheMiddleKeepsEveryOtherHandleInTheNativeHalf()
    {
        // The native half holds unmanaged memory, so the array is disposed.
        using (var array = new PackedHandleHalfNativeArray2<int, string>(Allocator.Temp, 2))
        {
            var handles = Enumerable.Range(0, 5).Select(i => array.Allocate(i, "item" + i)).ToArray();
            array.Free(handles[2]);

            Assert.Equal(4, array.Count);
            foreach (int i in new[] { 0, 1, 3, 4 })
            {
                // The native half gives its data back as a copy, not a reference.
                Assert.Equal(i, array.GetData0Copy(handles[i]));
                Assert.Equal("item" + i, array.GetData1Ref(handles[i]));
            }
        }
    }
}
