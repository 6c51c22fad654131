// Stand-in for the Quadruple package's Quad type (package not served here): a small replacement with
// the members the Welveza code calls. A value is a double significand in [1, 2) times 2 raised to a
// 64-bit exponent, so products of many small likelihoods neither underflow nor overflow.
using System;

namespace Quadruple;

/// <summary>
/// Keeps the significand in a double, so a value holds 53 bits of precision, unlike the Quadruple
/// package's Quad, which keeps a 64-bit significand beside its 64-bit exponent.
/// </summary>
public readonly struct Quad : IComparable<Quad>, IEquatable<Quad>
{
    /// <summary>The significand: 0, a value in [1, 2) with its sign, NaN or an infinity.</summary>
    public readonly double Significand;
    /// <summary>The base-2 exponent (0 for zero, NaN and infinities).</summary>
    public readonly long Exponent;

    public Quad(double significand, long exponent)
    {
        if (significand == 0 || !double.IsFinite(significand))
        {
            Significand = significand;
            Exponent = 0;
            return;
        }

        int shift = Math.ILogB(significand);
        Significand = Math.ScaleB(significand, -shift);
        Exponent = exponent + shift;
    }

    private bool IsSpecial => Significand == 0 || !double.IsFinite(Significand);

    public static implicit operator Quad(double value) => new(value, 0);

    public static explicit operator double(Quad value)
    {
        if (value.IsSpecial)
        {
            return value.Significand;
        }

        long exponent = Math.Clamp(value.Exponent, -2000, 2000);
        return Math.ScaleB(value.Significand, (int)exponent);
    }

    public static Quad Abs(Quad value) => new(Math.Abs(value.Significand), value.Exponent);

    /// <summary>The natural logarithm.</summary>
    public static double Log(Quad value)
    {
        if (value.IsSpecial || value.Significand < 0)
        {
            return Math.Log(value.Significand);
        }

        return Math.Log(value.Significand) + value.Exponent * Math.Log(2);
    }

    public static Quad operator -(Quad value) => new(-value.Significand, value.Exponent);

    public static Quad operator *(Quad x, Quad y)
    {
        if (x.IsSpecial || y.IsSpecial)
        {
            return new Quad(x.Significand * y.Significand, 0);
        }

        return new Quad(x.Significand * y.Significand, x.Exponent + y.Exponent);
    }

    public static Quad operator +(Quad x, Quad y)
    {
        if (x.IsSpecial || y.IsSpecial)
        {
            return x.Significand == 0 ? y : y.Significand == 0 ? x : new Quad(x.Significand + y.Significand, 0);
        }

        if (x.Exponent < y.Exponent)
        {
            (x, y) = (y, x);
        }

        long difference = x.Exponent - y.Exponent;
        if (difference > 64)
        {
            return x;
        }

        return new Quad(x.Significand + Math.ScaleB(y.Significand, (int)-difference), x.Exponent);
    }

    public static Quad operator -(Quad x, Quad y) => x + -y;

    public int CompareTo(Quad other)
    {
        if (IsSpecial || other.IsSpecial || Math.Sign(Significand) != Math.Sign(other.Significand))
        {
            return Significand.CompareTo(other.Significand);
        }

        int magnitude = Exponent != other.Exponent
                            ? Exponent.CompareTo(other.Exponent)
                            : Math.Abs(Significand).CompareTo(Math.Abs(other.Significand));
        return Significand < 0 ? -magnitude : magnitude;
    }

    private static bool Ordered(Quad x, Quad y) => !double.IsNaN(x.Significand) && !double.IsNaN(y.Significand);

    public static bool operator <(Quad x, Quad y) => Ordered(x, y) && x.CompareTo(y) < 0;
    public static bool operator >(Quad x, Quad y) => Ordered(x, y) && x.CompareTo(y) > 0;
    public static bool operator ==(Quad x, Quad y) => Ordered(x, y) && x.CompareTo(y) == 0;
    public static bool operator !=(Quad x, Quad y) => !(x == y);

    public bool Equals(Quad other) => this == other;
    public override bool Equals(object obj) => obj is Quad other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Significand, Exponent);
}
