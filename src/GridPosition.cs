/*
 * A cell of a chess board by column and row. It is a value: two positions with the same column and
 * row are equal, and a field of this type needs no initialising.
 */
using System;

public struct GridPosition : IEquatable<GridPosition>
{
    public int col;
    public int row;

    public bool Equals(GridPosition other)
    {
        return col == other.col && row == other.row;
    }

    public override bool Equals(object obj)
    {
        return obj is GridPosition && Equals((GridPosition)obj);
    }

    public override int GetHashCode()
    {
        return col * 397 ^ row;
    }

    public static bool operator ==(GridPosition a, GridPosition b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(GridPosition a, GridPosition b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return "(" + col + ", " + row + ")";
    }
}
