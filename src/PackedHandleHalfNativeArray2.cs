/*
 * Uses the packed handle scheme with two parallel columns: the first lives in an unmanaged Unity
 * NativeArray and the second in a managed array that can hold any type. GetNativeArray0 hands out
 * the native column directly. Because NativeArray indexing yields copies, the first column is read
 * with GetData0Copy and written with SetData0 rather than through a ref. Growth builds a new
 * native array with the stored allocator, copies the old contents and disposes the old one.
 */
using System;
using Unity.Collections;

public sealed class PackedHandleHalfNativeArray2<ItemType0, ItemType1> : IDisposable
where ItemType0 : struct
{
    private NativeArray<ItemType0> items0;
    private ItemType1[] items1;
    private int[] handleToItemIdx;
    private int[] itemIdxToHandle;
    public int Count { get; private set; }
    private Allocator allocator;

    public PackedHandleHalfNativeArray2(Allocator allocator, int initialCapacity = 4)
    {
        this.allocator = allocator;
        // UninitializedMemory skips zeroing; slots past Count hold arbitrary bytes until Allocate
        // writes them.
        this.items0 = new NativeArray<ItemType0>(initialCapacity, allocator, NativeArrayOptions.UninitializedMemory);
        this.items1 = new ItemType1[initialCapacity];
        this.handleToItemIdx = new int[initialCapacity];
        this.itemIdxToHandle = new int[initialCapacity];
        for (int i = 0; i < initialCapacity; i++)
        {
            this.handleToItemIdx[i] = i;
            this.itemIdxToHandle[i] = i;
        }
    }

    /// <summary>
    /// Only items0 holds native memory, so it is the only array disposed.
    /// </summary>
    public void Dispose()
    {
        this.items0.Dispose();
    }

    public int Allocate(ItemType0 item0, ItemType1 item1)
    {
        // Growth happens only when every slot is full, so the copy in the native helper moves all
        // old entries.
        if (Count == items0.Length)
        {
            int oldCapacity = items0.Length;
            int newCapacity = items0.Length * 2;
            items0 = ReallocateAndCloneNativeArray<ItemType0>(items0, newCapacity);
            items1 = ReallocateAndCloneArray(items1, newCapacity);
            handleToItemIdx = ReallocateAndCloneArray(handleToItemIdx, newCapacity);
            itemIdxToHandle = ReallocateAndCloneArray(itemIdxToHandle, newCapacity);
            for (int i = oldCapacity; i < newCapacity; i++)
            {
                handleToItemIdx[i] = i;
                itemIdxToHandle[i] = i;
            }
        }

        int handle = this.itemIdxToHandle[this.Count];
        int itemIdx = this.handleToItemIdx[handle];
        this.items0[itemIdx] = item0;
        this.items1[itemIdx] = item1;
        this.Count++;
        return handle;
    }

    /// <summary>
    /// Disposes the old buffer, so any NativeArray taken earlier from GetNativeArray0 no longer
    /// refers to valid memory after a growth.
    /// </summary>
    private NativeArray<ItemType0> ReallocateAndCloneNativeArray<DataType>(NativeArray<ItemType0> oldArray, int newCapacity)
    {
        var newArray = new NativeArray<ItemType0>(newCapacity, allocator, NativeArrayOptions.UninitializedMemory);
        var oldSlice = new NativeSlice<ItemType0>(oldArray, 0, oldArray.Length);
        // CopyFrom needs two slices of equal length, so the new side is cut to the old length.
        var newSlice = new NativeSlice<ItemType0>(newArray, 0, oldArray.Length);
        newSlice.CopyFrom(oldSlice);
        oldArray.Dispose();
        return newArray;
    }

    private static DataType[] ReallocateAndCloneArray<DataType>(DataType[] oldArray, int newCapacity)
    {
        var newArray = new DataType[newCapacity];
        Array.Copy(oldArray, newArray, oldArray.Length);
        return newArray;
    }

    /// <summary>
    /// The NativeArray indexer returns a value, not a ref, so changes to the result need SetData0.
    /// </summary>
    public ItemType0 GetData0Copy(int handle)
    {
        var itemIdx = this.handleToItemIdx[handle];
        return this.items0[itemIdx];
    }

    public void SetData0(int handle, ItemType0 data0)
    {
        var itemIdx = this.handleToItemIdx[handle];
        this.items0[itemIdx] = data0;
    }

    public ref ItemType1 GetData1Ref(int handle)
    {
        var itemIdx = this.handleToItemIdx[handle];
        return ref this.items1[itemIdx];
    }

    public void Free(int handle)
    {
        // Count drops first to index the last live slot; that slot's entries in both columns move
        // into the freed slot.
        this.Count--;
        var itemIdx = this.handleToItemIdx[handle];
        if (itemIdx < this.Count)
        {
            var lastItemIdx = this.Count;
            var lastItemHandle = this.itemIdxToHandle[lastItemIdx];

            this.handleToItemIdx[lastItemHandle] = itemIdx;
            this.handleToItemIdx[handle] = lastItemIdx;
            this.itemIdxToHandle[itemIdx] = lastItemHandle;
            this.itemIdxToHandle[lastItemIdx] = handle;

            this.items0[itemIdx] = this.items0[lastItemIdx];
            this.items1[itemIdx] = this.items1[lastItemIdx];
        }
    }

    public int Capacity => items0.Length;
    /// <summary>
    /// Returns the NativeArray struct, Capacity long, sharing memory with this container until the
    /// next growth disposes it.
    /// </summary>
    public NativeArray<ItemType0> GetNativeArray0()
    {
        return this.items0;
    }

    public int[] ItemIdxToHandle => itemIdxToHandle;

}
