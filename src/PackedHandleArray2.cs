/*
 * Uses the same packed handle scheme as PackedHandleArray, but with two parallel arrays sharing
 * one pair of index maps, so both values of a handle always sit at the same slot. Allocate writes
 * both values, Free moves both from the last slot, and growth doubles all four arrays together.
 * Unlike the single version it exposes its raw buffers, so a caller walking Items0 or Items1 can
 * recover each slot's handle through ItemIdxToHandle.
 */
using System;

public sealed class PackedHandleArray2<ItemType0, ItemType1>
{
    private ItemType0[] items0;
    private ItemType1[] items1;
    private int[] handleToItemIdx;
    private int[] itemIdxToHandle;
    public int Count { get; private set; }

    public PackedHandleArray2(int initialCapacity = 4)
    {
        this.items0 = new ItemType0[initialCapacity];
        this.items1 = new ItemType1[initialCapacity];
        this.handleToItemIdx = new int[initialCapacity];
        this.itemIdxToHandle = new int[initialCapacity];
        for (int i = 0; i < initialCapacity; i++)
        {
            this.handleToItemIdx[i] = i;
            this.itemIdxToHandle[i] = i;
        }
    }

    public int Allocate(ItemType0 item0, ItemType1 item1)
    {
        // Only items0's length is checked, which holds because all four arrays always share one
        // length.
        if (Count == items0.Length)
        {
            int oldCapacity = items0.Length;
            int newCapacity = items0.Length * 2;
            items0 = ReallocateAndCloneArray(items0, newCapacity);
            items1 = ReallocateAndCloneArray(items1, newCapacity);
            handleToItemIdx = ReallocateAndCloneArray(handleToItemIdx, newCapacity);
            itemIdxToHandle = ReallocateAndCloneArray(itemIdxToHandle, newCapacity);
            for (int i = oldCapacity; i < newCapacity; i++)
            {
                handleToItemIdx[i] = i;
                itemIdxToHandle[i] = i;
            }
        }

        // Slot Count holds the next free handle; that handle maps back to slot Count, so the new
        // pair lands right after the live items.
        int handle = this.itemIdxToHandle[this.Count];
        int itemIdx = this.handleToItemIdx[handle];
        this.items0[itemIdx] = item0;
        this.items1[itemIdx] = item1;
        this.Count++;
        return handle;
    }

    private static DataType[] ReallocateAndCloneArray<DataType>(DataType[] oldArray, int newCapacity)
    {
        var newArray = new DataType[newCapacity];
        Array.Copy(oldArray, newArray, oldArray.Length);
        return newArray;
    }

    public ref ItemType0 GetData0Ref(int handle)
    {
        var itemIdx = this.handleToItemIdx[handle];
        return ref this.items0[itemIdx];
    }

    public ref ItemType1 GetData1Ref(int handle)
    {
        var itemIdx = this.handleToItemIdx[handle];
        return ref this.items1[itemIdx];
    }

    public void Free(int handle)
    {
        // Count drops first, making it the index of the last live slot, the one moved into the
        // gap.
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

            // Both arrays move together, which keeps items0 and items1 aligned by slot.
            this.items0[itemIdx] = this.items0[lastItemIdx];
            this.items1[itemIdx] = this.items1[lastItemIdx];
        }
    }

    public int Capacity => items0.Length;
    /// <summary>
    /// Returns the whole backing array, Capacity long, of which only the first Count entries are
    /// live; the reference goes stale once Allocate grows the array.
    /// </summary>
    public ItemType0[] ItemBuffer0 => items0;
    public Span<ItemType0> Items0 => new Span<ItemType0>(items0, 0, Count);
    public Span<ItemType1> Items1 => new Span<ItemType1>(items1, 0, Count);
    /// <summary>
    /// Entry i is the handle of the item in slot i; entries from Count onward list the free
    /// handles.
    /// </summary>
    public int[] ItemIdxToHandle => itemIdxToHandle;
}
