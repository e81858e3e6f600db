/*
 * Holds an integer 2D point and adds helpers on List<Int2> that find component-wise bounds, test
 * membership by linear scan, and check whether a rectangle of cells is free. Fits builds on the
 * Has overload that takes coordinates, testing each cell of the rectangle against the whole list.
 */
using System.Collections.Generic;
using System;

public static class Int2ListExtensions {
    /// <summary>
    /// Starting from Int2.max lets the first element win each component, so an empty list returns
    /// Int2.max. X and y are taken separately, so the result may not be an element: for (1,5) and
    /// (3,2) it gives (1,2).
    /// </summary>
    public static Int2 GetMin(this List<Int2> data) {
        Int2 min = Int2.max;
        foreach (var p in data) {
            min = Int2.Min(min, p);
        }
        return min;
    }

    /// <summary>
    /// This mirrors GetMin, so an empty list returns Int2.min.
    /// </summary>
    public static Int2 GetMax(this List<Int2> data) {
        Int2 max = Int2.min;
        foreach (var p in data) {
            max = Int2.Max(max, p);
        }
        return max;
    }

    public static bool Has(this List<Int2> data, Int2 element) {
        foreach (var i in data) {
            if (i.Equals(element)) {
                return true;
            }
        }
        return false;
    }

    public static bool Has(this List<Int2> data, int x, int y) {
        foreach (var i in data) {
            if (i.Equals(x, y)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only if no list point lies in x from xPos to xPos+xSize-1 and y from yPos to
    /// yPos+ySize-1. For example, xPos 2 and xSize 2 test x 2 and 3. A zero or negative size tests
    /// nothing and returns true.
    /// </summary>
    public static bool Fits(this List<Int2> data, int xPos, int yPos, int xSize, int ySize) {
        for (int i = yPos; i < yPos + ySize; i++) {
            for (int j = xPos; j < xPos + xSize; j++) {
                if (data.Has(j, i)) {
                    return false;
                }
            }
        }
        return true;
    }
}

[Serializable]
public struct Int2 {
    public int x;
    public int y;

    public static readonly Int2 zero = new Int2(0, 0);
    public static readonly Int2 one = new Int2(1, 1);
    public static readonly Int2 min = new Int2(int.MinValue, int.MinValue);
    public static readonly Int2 max = new Int2(int.MaxValue, int.MaxValue);

    public Int2(int x, int y) {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Int2 a) {
        return x == a.x && y == a.y;
    }

    public bool Equals(int x, int y) {
        return this.x == x && this.y == y;
    }

    /// <summary>
    /// Since Int2 is a struct, calling Add on a copy, such as a foreach variable or a list element
    /// read by index, changes only that copy.
    /// </summary>
    public void Add(Int2 a) {
        this.x += a.x;
        this.y += a.y;
    }

    public static Int2 Min(Int2 a, Int2 b) {
        Int2 min = a;
        if (b.x < min.x) {
            min.x = b.x;
        }
        if (b.y < min.y) {
            min.y = b.y;
        }
        return min;
    }

    public static Int2 Max(Int2 a, Int2 b) {
        Int2 max = a;
        if (b.x > max.x) {
            max.x = b.x;
        }
        if (b.y > max.y) {
            max.y = b.y;
        }
        return max;
    }

    public static float VipPercent() {
        float percent = 0;
        int vipLevel = PlayerData.Instance.vipPlayerData.VipLevel;

        return percent;
    }

}
