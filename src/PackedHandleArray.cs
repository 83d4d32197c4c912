/*
 * Keeps items densely packed at the front of an array while handing out stable integer handles.
 * Two index maps stay inverse permutations of each other: handleToItemIdx gives a handle's slot
 * and itemIdxToHandle gives a slot's handle. Allocate takes the handle parked at slot Count, so
 * freed handles are reused. Free moves the last live item into the freed slot and swaps the two
 * handles' mappings, so live items always fill slots 0 to Count-1.
 */
using System;

public sealed class PackedHandleArray<T> 
{
    private T[] items;
    private int[] handleToItemIdx;
    private int[] itemIdxToHandle;
    public int Count { get; private set; }

    public PackedHandleArray(int initialCapacity = 4) 
    {
        this.items = new T[initialCapacity];
        this.handleToItemIdx = new int[initialCapacity];
        this.itemIdxToHandle = new int[initialCapacity];
        for (int i = 0; i < initialCapacity; i++) 
        {
            this.handleToItemIdx[i] = i;
            this.itemIdxToHandle[i] = i;
        }
    }

    public int Allocate(T item)
    {
        // Capacity doubles when full, and new slots map to equal handles, which keeps both maps
        // permutations.
        if (Count == items.Length)
        {
            int oldCapacity = items.Length;
            int newCapacity = items.Length * 2;
            items = ReallocateAndCloneArray(items, newCapacity);
            handleToItemIdx = ReallocateAndCloneArray(handleToItemIdx, newCapacity);
            itemIdxToHandle = ReallocateAndCloneArray(itemIdxToHandle, newCapacity);
            for (int i = oldCapacity; i < newCapacity; i++)
            {
                handleToItemIdx[i] = i;
                itemIdxToHandle[i] = i;
            }
        }

        // Slots from Count onward hold the free handles, so this picks the most recently freed
        // handle or one never used.
        int handle = this.itemIdxToHandle[this.Count];
        int itemIdx = this.handleToItemIdx[handle];
        this.items[itemIdx] = item;
        this.Count++;
        return handle;
    }

    private static DataType[] ReallocateAndCloneArray<DataType>(DataType[] oldArray, int newCapacity)
    {
        var newArray = new DataType[newCapacity];
        Array.Copy(oldArray, newArray, oldArray.Length);
        return newArray;
    }

    /// <summary>
    /// The ref points into the current array; after a growth it still refers to the old copy, and
    /// after a Free it may refer to a moved item.
    /// </summary>
    public ref T GetDataRef(int handle)
    {
        var itemIdx = this.handleToItemIdx[handle];
        return ref this.items[itemIdx];
    }

    public void Free(int handle)
    {
        // Count drops first so it becomes the last live slot's index. Freeing handle h at slot 1
        // with Count 4: Count becomes 3, the item in slot 3 moves to slot 1, its handle now maps
        // to 1, and h maps to slot 3, where the next Allocate finds it.
        this.Count--;
        var itemIdx = this.handleToItemIdx[handle];
        // When the freed item already sits in the last slot, no mapping needs to change.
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
    /// Span order is slot order, which each Free changes.
    /// </summary>
    public Span<T> Items => new Span<T>(items, 0, Count);

}
