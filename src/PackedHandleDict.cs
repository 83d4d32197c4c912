/*
 * Maps keys to values stored in a PackedHandleArray, with a Dictionary from key to handle: Add
 * allocates a slot, Remove frees it, and the indexer reads through the handle. Values lists the
 * live values in packed order, not key order.
 */
using System;
using System.Collections.Generic;

public sealed class PackedHandleDict<KeyType, ValueType>
{
    private Dictionary<KeyType, int>  keyToHandle;
    private PackedHandleArray<ValueType> packedHandleArray;

    public PackedHandleDict(int initialCapacity = 4)
    {
        this.keyToHandle = new Dictionary<KeyType, int>(initialCapacity);
        this.packedHandleArray = new PackedHandleArray<ValueType>(initialCapacity);
    }

    public void Add(KeyType key, ValueType value)
    {
        // Adding a key that is already present replaces its handle while the old slot stays
        // allocated, so Count still grows by one.
        int handle = this.packedHandleArray.Allocate(value);
        this.keyToHandle[key] = handle;
    }

    public bool Remove(KeyType key)
    {
        if (this.keyToHandle.TryGetValue(key, out int handle))
        {
            this.keyToHandle.Remove(key);
            this.packedHandleArray.Free(handle);
            return true;
        }
        return false;
    }

    public ValueType this[KeyType key] {
        get {
            int handle = this.keyToHandle[key];
            // Returns a copy of the value, and the indexer has no setter.
            return this.packedHandleArray.GetDataRef(handle);
        }
    }

    public Span<ValueType> Values => packedHandleArray.Items;
    public int Count => packedHandleArray.Count;

}
