/*
 * Stores a resizable two-dimensional grid as a flat array plus its dimensions, all in fields Unity
 * can serialize. Cell (x, y) lives at index x * SizeY + y. Get and Set use that index directly,
 * while Array2D copies the whole grid out or replaces it. Changing SizeX or SizeY goes through
 * Resize, which keeps the overlapping cells.
 */
using System;

using UnityEngine;

public class Serializable2DArray<T>
{
    [SerializeField]
    public T[] _Items;

    [SerializeField]
    int _SizeX = 5;

    [SerializeField]
    int _SizeY = 5;

    // ---------------------------
    // Items
    // ---------------------------
    T[] Items
    {
        get
        {
            // ----------------------
            // Normal array
            // ----------------------
            if (_Items != null && _Items.Length == SizeX * SizeY)
            {
                // If the stored array's length does not equal SizeX * SizeY, it is replaced below
                // with a new array of defaults, and the old contents are lost.
                return _Items;
            }

            // -----------------------
            // Resize
            // -----------------------
            _Items = new T[SizeX * SizeY];

            return _Items;
        }
    }

    // -------------------------------
    // Array2D
    // -------------------------------
    internal T[,] Array2D
    {
        get
        {
            // -------------------------------
            // Make result
            // -------------------------------
            T[,] ret = new T[SizeX, SizeY];

            // -------------------------------
            // Cycle
            // -------------------------------
            for (int x = 0; x < SizeX; x++)
            {
                for (int y = 0; y < SizeY; y++)
                {
                    // Example: with SizeY 5, cell (2, 3) is read from index 13.
                    ret[x, y] = Items[(x * SizeY) + y];
                }
            }

            return ret;
        }

        set
        {
            // The sizes come from the incoming array's dimensions, and both the flat array and the
            // stored sizes are replaced.
            _Items = new T[value.GetLength(0) * value.GetLength(1)];
            _SizeX = value.GetLength(0);
            _SizeY = value.GetLength(1);

            // -------------------------------
            // Cycle
            // -------------------------------
            for (int x = 0; x < SizeX; x++)
            {
                for (int y = 0; y < SizeY; y++)
                {
                    _Items[(x * SizeY) + y] = value[x, y];
                }
            }
        }
    }

    // -----------------------
    // Set()
    // -----------------------
    internal void Set(int x, int y, T item)
    {
        // Out-of-range writes are ignored rather than thrown.
        if (x < 0)
            return;

        if (y < 0)
            return;

        if (x >= SizeX)
            return;

        if (y >= SizeY)
            return;

        Items[(x * SizeY) + y] = item;
    }

    // -----------------------
    // Get()
    // -----------------------
    internal T Get(int x, int y)
    {
        // Out-of-range reads return the type's default, for example 0 for bytes.
        if (x < 0)
            return default(T);

        if (y < 0)
            return default(T);

        if (x >= SizeX)
            return default(T);

        if (y >= SizeY)
            return default(T);

        return Items[(x * SizeY) + y];
    }

    // -----------------------
    // SizeX
    // -----------------------
    public int SizeX
    {
        get
        {
            return _SizeX;
        }

        set
        {
            // An unchanged size returns early, which avoids a full copy.
            if (_SizeX == value)
            {
                return;
            }

            Resize(value, SizeY);
        }
    }

    // -----------------------
    // SizeY
    // -----------------------
    public int SizeY
    {
        get
        {
            return _SizeY;
        }

        set
        {
            if (_SizeY == value)
            {
                return;
            }

            Resize(SizeX, value);
        }
    }

    void Resize(int destX, int destY)
    {
        T[,] newItems = new T[destX, destY];

        // Cells inside both the old and the new bounds are copied, and cells added by growing keep
        // default values. Example: shrinking 5 by 5 to 3 by 5 keeps x from 0 to 2.
        T[,] originalItems = Array2D;

        for (int x = 0; x < destX; x++)
        {
            for (int y = 0; y < destY; y++)
            {
                if (originalItems.GetLength(0) > x)
                {
                    if (originalItems.GetLength(1) > y)
                    {
                        newItems[x, y] = originalItems[x, y];
                    }
                }
            }
        }

        // Assigning through Array2D updates _SizeX and _SizeY, which is how the size change takes
        // effect.
        Array2D = newItems;
    }
}

/// <summary>
/// A concrete, non-generic type marked Serializable, so a byte grid can be stored as a field.
/// </summary>
[Serializable]
public class Byte2DArray : Serializable2DArray<byte>
{
}
