/*
 * Uses the packed handle scheme with a single column stored in a Unity NativeArray, so the packed
 * items can be handed to code that works on native memory. Allocate grows by doubling, moving
 * items to a new native array made with the allocator given at construction. Free keeps the live
 * items packed in slots 0 to Count-1, and Dispose must release the native array when the container
 * is done.
 */
using System;
using Unity.Collections;

public sealed class PackedHandleNativeArray<T> : IDisposable
where T : struct
{
    private NativeArray<T> items;
    private int[] handleToItemIdx;
    private int[] itemIdxToHandle;
    public int Count { get; private set; }
    private Allocator allocator;

    public PackedHandleNativeArray(Allocator allocator, int initialCapacity = 4)
    {
        this.allocator = allocator;
        // Memory starts uninitialized; Allocate writes each slot before Count grows to cover it.
        this.items = new NativeArray<T>(initialCapacity, allocator, NativeArrayOptions.UninitializedMemory);
        this.handleToItemIdx = new int[initialCapacity];
        this.itemIdxToHandle = new int[initialCapacity];
        for (int i = 0; i < initialCapacity; i++)
        {
            this.handleToItemIdx[i] = i;
            this.itemIdxToHandle[i] = i;
        }
    }

    public void Dispose()
    {
        this.items.Dispose();
    }

    public int Allocate(T item)
    {
        if (Count == items.Length)
        {
            int oldCapacity = items.Length;
            int newCapacity = items.Length * 2;
            // Growth happens only when full, so all old items are copied across before the old
            // buffer is disposed.
            items = ReallocateAndCloneNativeArray<T>(items, newCapacity);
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
        this.items[itemIdx] = item;
        this.Count++;
        return handle;
    }

    private NativeArray<T> ReallocateAndCloneNativeArray<DataType>(NativeArray<T> oldArray, int newCapacity)
    {
        var newArray = new NativeArray<T>(newCapacity, allocator, NativeArrayOptions.UninitializedMemory);
        // CopyFrom needs two slices of equal length, so both are cut to the old length.
        var oldSlice = new NativeSlice<T>(oldArray, 0, oldArray.Length);
        var newSlice = new NativeSlice<T>(newArray, 0, oldArray.Length);
        newSlice.CopyFrom(oldSlice);
        // Disposing here invalidates any NativeArray obtained earlier from GetNativeArray.
        oldArray.Dispose();
        return newArray;
    }

    private static DataType[] ReallocateAndCloneArray<DataType>(DataType[] oldArray, int newCapacity)
    {
        var newArray = new DataType[newCapacity];
        Array.Copy(oldArray, newArray, oldArray.Length);
        return newArray;
    }

    public void Free(int handle)
    {
        // Count drops first so it indexes the last live slot, whose item moves into the gap.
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

            this.items[itemIdx] = this.items[lastItemIdx];
        }
    }

    /// <summary>
    /// Returns the whole buffer, Capacity long; only slots below Count are live, and their order
    /// changes with each Free.
    /// </summary>
    public NativeArray<T> GetNativeArray()
    {
        return this.items;
    }

    public int Capacity => items.Length;
}
