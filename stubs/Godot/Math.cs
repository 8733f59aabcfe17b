// Stand-in for Godot's math types (own code, not Godot's): vectors, quaternion, basis (columns X, Y, Z),
// transform, color and Mathf; Euler angles in Godot's YXZ order.
using System;
using System.Globalization;

namespace Godot;

public enum EulerOrder { Xyz, Xzy, Yxz, Yzx, Zxy, Zyx }

public struct Vector2
{
    public float X, Y;
    public Vector2(float x, float y) { X = x; Y = y; }
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public override readonly string ToString() => $"({Mathf.Str(X)}, {Mathf.Str(Y)})";
}

public struct Vector2I
{
    public int X, Y;
    public Vector2I(int x, int y) { X = x; Y = y; }
    public static Vector2I operator /(Vector2I vec, int divisor) => new(vec.X / divisor, vec.Y / divisor);
    public static implicit operator Vector2(Vector2I value) => new(value.X, value.Y);
}

public struct Vector3 : IEquatable<Vector3>
{
    public float X, Y, Z;
    public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static Vector3 Zero => new(0, 0, 0);
    public static Vector3 Up => new(0, 1, 0);
    public static Vector3 Down => new(0, -1, 0);
    public static Vector3 Right => new(1, 0, 0);

    public float this[int index]
    {
        // Any index other than 0 or 1 reads or writes Z here, so an index of 3 or -1 gives Z.
        // Godot's Vector3 indexer throws ArgumentOutOfRangeException for any index outside 0 to 2.
        readonly get => index == 0 ? X : index == 1 ? Y : Z;
        set { if (index == 0) X = value; else if (index == 1) Y = value; else Z = value; }
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 v) => new(-v.X, -v.Y, -v.Z);
    public static Vector3 operator *(Vector3 v, float s) => new(v.X * s, v.Y * s, v.Z * s);
    public static Vector3 operator *(float s, Vector3 v) => v * s;
    public static Vector3 operator *(Vector3 a, Vector3 b) => new(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
    public static Vector3 operator /(Vector3 v, float s) => new(v.X / s, v.Y / s, v.Z / s);
    public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
    public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

    public readonly float LengthSquared() => X * X + Y * Y + Z * Z;
    public readonly float Length() => MathF.Sqrt(LengthSquared());
    public readonly Vector3 Normalized() => LengthSquared() == 0 ? this : this / Length();
    public readonly float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
    public readonly Vector3 Cross(Vector3 with) => new(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
    public readonly Vector3 Rotated(Vector3 axis, float angle) => new Basis(axis, angle) * this;
    public readonly float DistanceTo(Vector3 to) => (to - this).Length();
    public readonly Vector3 Lerp(Vector3 to, float weight) => this + (to - this) * weight;
    public readonly bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
    public override readonly bool Equals(object obj) => obj is Vector3 v && Equals(v);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override readonly string ToString() => $"({Mathf.Str(X)}, {Mathf.Str(Y)}, {Mathf.Str(Z)})";
}

public struct Vector3I
{
    public int X, Y, Z;
    public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }
}

public struct Quaternion
{
    public float X, Y, Z, W;
    public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    public Quaternion(Vector3 axis, float angle)
    {
        float s = MathF.Sin(angle / 2);
        (X, Y, Z, W) = (axis.X * s, axis.Y * s, axis.Z * s, MathF.Cos(angle / 2));
    }

    public readonly float Dot(Quaternion b) => X * b.X + Y * b.Y + Z * b.Z + W * b.W;
    public readonly Quaternion Normalized() { float l = MathF.Sqrt(Dot(this)); return new(X / l, Y / l, Z / l, W / l); }

    // Spherical interpolation the short way round.
    public readonly Quaternion Slerp(Quaternion to, float weight)
    {
        float cos = Dot(to), sign = cos < 0 ? -1 : 1, s0 = 1 - weight, s1 = weight;
        cos = MathF.Abs(cos);
        if (1 - cos > 1e-6f)
        {
            float omega = MathF.Acos(cos), sin = MathF.Sin(omega);
            (s0, s1) = (MathF.Sin((1 - weight) * omega) / sin, MathF.Sin(weight * omega) / sin);
        }
        s1 *= sign;
        return new(s0 * X + s1 * to.X, s0 * Y + s1 * to.Y, s0 * Z + s1 * to.Z, s0 * W + s1 * to.W);
    }
}

public struct Basis : IEquatable<Basis>
{
    public Vector3 X { get; set; }
    public Vector3 Y { get; set; }
    public Vector3 Z { get; set; }

    public static Basis Identity => new(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));
    public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { X = column0; Y = column1; Z = column2; }
    public Basis(Vector3 axis, float angle) : this(new Quaternion(axis, angle)) { }
    public Basis(Quaternion q)
    {
        float s = 2f / q.Dot(q);
        float xx = q.X * q.X * s, yy = q.Y * q.Y * s, zz = q.Z * q.Z * s, xy = q.X * q.Y * s, xz = q.X * q.Z * s, yz = q.Y * q.Z * s;
        float wx = q.W * q.X * s, wy = q.W * q.Y * s, wz = q.W * q.Z * s;
        X = new Vector3(1 - (yy + zz), xy + wz, xz - wy);
        Y = new Vector3(xy - wz, 1 - (xx + zz), yz + wx);
        Z = new Vector3(xz + wy, yz - wx, 1 - (xx + yy));
    }

    public static Basis FromScale(Vector3 scale) => new(new Vector3(scale.X, 0, 0), new Vector3(0, scale.Y, 0), new Vector3(0, 0, scale.Z));
    readonly float Determinant() => X.Dot(Y.Cross(Z));
    public readonly Vector3 Scale => new Vector3(X.Length(), Y.Length(), Z.Length()) * (Determinant() < 0 ? -1f : 1f);
    public readonly Basis Transposed() => new(new Vector3(X.X, Y.X, Z.X), new Vector3(X.Y, Y.Y, Z.Y), new Vector3(X.Z, Y.Z, Z.Z));

    public readonly Basis Inverse()
    {
        float det = Determinant();
        // A zero determinant is not checked here, so the division gives infinite or NaN
        // components. Godot's Basis.Inverse throws InvalidOperationException for a singular
        // matrix.
        return new Basis(Y.Cross(Z) / det, Z.Cross(X) / det, X.Cross(Y) / det).Transposed();
    }

    // Gram-Schmidt on X, then Y, then Z.
    public readonly Basis Orthonormalized()
    {
        Vector3 x = X.Normalized(), y = (Y - x * x.Dot(Y)).Normalized();
        return new(x, y, (Z - x * x.Dot(Z) - y * y.Dot(Z)).Normalized());
    }

    public readonly Quaternion GetRotationQuaternion()
    {
        Basis m = Orthonormalized();
        if (m.Determinant() < 0) m = new Basis(-m.X, -m.Y, -m.Z);
        float tr = m.X.X + m.Y.Y + m.Z.Z, s;
        if (tr > 0)
        {
            s = MathF.Sqrt(tr + 1) * 2;
            return new((m.Y.Z - m.Z.Y) / s, (m.Z.X - m.X.Z) / s, (m.X.Y - m.Y.X) / s, s / 4);
        }
        if (m.X.X > m.Y.Y && m.X.X > m.Z.Z)
        {
            s = MathF.Sqrt(1 + m.X.X - m.Y.Y - m.Z.Z) * 2;
            return new(s / 4, (m.Y.X + m.X.Y) / s, (m.Z.X + m.X.Z) / s, (m.Y.Z - m.Z.Y) / s);
        }
        if (m.Y.Y > m.Z.Z)
        {
            s = MathF.Sqrt(1 + m.Y.Y - m.X.X - m.Z.Z) * 2;
            return new((m.Y.X + m.X.Y) / s, s / 4, (m.Z.Y + m.Y.Z) / s, (m.Z.X - m.X.Z) / s);
        }
        s = MathF.Sqrt(1 + m.Z.Z - m.X.X - m.Y.Y) * 2;
        return new((m.Z.X + m.X.Z) / s, (m.Z.Y + m.Y.Z) / s, s / 4, (m.X.Y - m.Y.X) / s);
    }

    // Rotation Ry * Rx * Rz (YXZ, the only order the game uses).
    public static Basis FromEuler(Vector3 euler, EulerOrder order = EulerOrder.Yxz) =>
        new Basis(Vector3.Up, euler.Y) * new Basis(Vector3.Right, euler.X) * new Basis(new Vector3(0, 0, 1), euler.Z);

    // YXZ angles; a pure rotation about X comes back as that one angle, past +-90 degrees too.
    public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
    {
        // The order argument is never read, so every call decomposes as YXZ. Godot's GetEuler
        // returns the angles in whichever order is passed.
        if (Y.X == 0 && Z.X == 0 && X.Y == 0 && X.Z == 0 && X.X == 1) return new Vector3(MathF.Atan2(-Z.Y, Y.Y), 0, 0);
        float sx = Math.Clamp(-Z.Y, -1f, 1f);
        if (MathF.Abs(sx) > 1 - 1e-6f) return new Vector3(MathF.Asin(sx), MathF.Atan2(-X.Z, X.X), 0);
        return new Vector3(MathF.Asin(sx), MathF.Atan2(Z.X, Z.Z), MathF.Atan2(X.Y, Y.Y));
    }

    // The basis whose -Z (or +Z with useModelFront) points along target, with Y toward up.
    public static Basis LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        // Neither a zero target nor a target parallel to up is rejected here. For example, target
        // (0, 1, 0) with the default up gives z = (0, -1, 0) and a zero cross product, so the X
        // and Y columns are both zero. Godot throws ArgumentException for these inputs in debug
        // builds.
        Vector3 z = useModelFront ? target.Normalized() : -target.Normalized();
        Vector3 x = (up ?? Vector3.Up).Cross(z).Normalized();
        return new(x, z.Cross(x), z);
    }

    public static Basis operator *(Basis a, Basis b) => new(a * b.X, a * b.Y, a * b.Z);
    public static Vector3 operator *(Basis basis, Vector3 v) => basis.X * v.X + basis.Y * v.Y + basis.Z * v.Z;
    public readonly bool Equals(Basis other) => X == other.X && Y == other.Y && Z == other.Z;
    public override readonly bool Equals(object obj) => obj is Basis b && Equals(b);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
}

public struct Transform3D
{
    public Basis Basis;
    public Vector3 Origin;
    public static Transform3D Identity => new(Basis.Identity, Vector3.Zero);
    public Transform3D(Basis basis, Vector3 origin) { Basis = basis; Origin = origin; }

    public readonly Transform3D AffineInverse()
    {
        Basis inverse = Basis.Inverse();
        return new(inverse, inverse * -Origin);
    }

    // Scale, rotation (slerp) and origin each interpolated.
    public readonly Transform3D InterpolateWith(Transform3D transform, float weight)
    {
        var rotation = Basis.GetRotationQuaternion().Slerp(transform.Basis.GetRotationQuaternion(), weight).Normalized();
        return new(new Basis(rotation) * Basis.FromScale(Basis.Scale.Lerp(transform.Basis.Scale, weight)), Origin.Lerp(transform.Origin, weight));
    }

    public static Transform3D operator *(Transform3D a, Transform3D b) => new(a.Basis * b.Basis, a * b.Origin);
    public static Vector3 operator *(Transform3D t, Vector3 v) => t.Basis * v + t.Origin;
}

public struct Color
{
    public float R, G, B, A;
    public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
    public readonly Color Lerp(Color to, float weight) =>
        new(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);
    public override readonly string ToString() => $"({Mathf.Str(R)}, {Mathf.Str(G)}, {Mathf.Str(B)}, {Mathf.Str(A)})";
}

public static class Mathf
{
    public const float Pi = MathF.PI;
    const float DbToNeper = 0.115129255f; // ln(10) / 20

    internal static string Str(float v) => v.ToString(CultureInfo.InvariantCulture);
    public static float DegToRad(float deg) => deg * (Pi / 180f);
    public static float RadToDeg(float rad) => rad * (180f / Pi);
    public static float DbToLinear(float db) => MathF.Exp(db * DbToNeper);
    public static float LinearToDb(float linear) => MathF.Log(linear) / DbToNeper;
    public static double Floor(double s) => Math.Floor(s);
    public static float Abs(float s) => MathF.Abs(s);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}
