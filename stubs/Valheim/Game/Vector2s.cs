// Stand-in for the game's Vector2s: a zone's grid position as two small whole numbers.
using System;

public struct Vector2s : IEquatable<Vector2s>
{
    public short x;
    public short y;

    public Vector2s(int x, int y)
    {
        this.x = (short)x;
        this.y = (short)y;
    }

    public bool Equals(Vector2s other) { return x == other.x && y == other.y; }
    public override bool Equals(object obj) { return obj is Vector2s other && Equals(other); }
    public override int GetHashCode() { return (x << 16) ^ (ushort)y; }
    public static bool operator ==(Vector2s a, Vector2s b) { return a.Equals(b); }
    public static bool operator !=(Vector2s a, Vector2s b) { return !a.Equals(b); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}
