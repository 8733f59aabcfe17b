// Stand-in for Godot's math types (own code, not Godot's): vectors, quaternion, basis, transform, color, Mathf.
#nullable disable
using System;
using System.Globalization;

namespace Godot
{
    public enum EulerOrder { Xyz, Xzy, Yxz, Yzx, Zxy, Zyx }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
        public static Vector2 operator *(float s, Vector2 v) => new(v.X * s, v.Y * s);
        public static Vector2 operator /(Vector2 v, float s) => new(v.X / s, v.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);
        public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override readonly bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y);
        public override readonly string ToString() => $"({Mathf.Str(X)}, {Mathf.Str(Y)})";
    }

    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X, Y;
        public Vector2I(int x, int y) { X = x; Y = y; }
        public static Vector2I operator /(Vector2I vec, int divisor) => new(vec.X / divisor, vec.Y / divisor);
        public static implicit operator Vector2(Vector2I value) => new(value.X, value.Y);
        public static bool operator ==(Vector2I a, Vector2I b) => a.Equals(b);
        public static bool operator !=(Vector2I a, Vector2I b) => !a.Equals(b);
        public readonly bool Equals(Vector2I other) => X == other.X && Y == other.Y;
        public override readonly bool Equals(object obj) => obj is Vector2I v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y);
        public override readonly string ToString() => $"({X}, {Y})";
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 Zero => new(0, 0, 0);
        public static Vector3 One => new(1, 1, 1);
        public static Vector3 Up => new(0, 1, 0);
        public static Vector3 Down => new(0, -1, 0);
        public static Vector3 Forward => new(0, 0, -1);
        public static Vector3 Back => new(0, 0, 1);
        public static Vector3 Left => new(-1, 0, 0);
        public static Vector3 Right => new(1, 0, 0);

        public float this[int index]
        {
            readonly get => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set
            {
                if (index == 0) X = value;
                else if (index == 1) Y = value;
                else if (index == 2) Z = value;
                else throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, float s) => new(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator *(float s, Vector3 v) => new(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator *(Vector3 a, Vector3 b) => new(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator /(Vector3 v, float s) => new(v.X / s, v.Y / s, v.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public readonly float LengthSquared() => X * X + Y * Y + Z * Z;
        public readonly float Length() => MathF.Sqrt(LengthSquared());
        public readonly Vector3 Normalized() { float l = LengthSquared(); return l == 0 ? this : this / MathF.Sqrt(l); }
        public readonly float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
        public readonly Vector3 Cross(Vector3 with) => new(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
        public readonly Vector3 Rotated(Vector3 axis, float angle) => new Basis(axis, angle) * this;
        public readonly float DistanceTo(Vector3 to) => (to - this).Length();
        public readonly Vector3 Lerp(Vector3 to, float weight) => this + (to - this) * weight;
        public readonly Vector3 Abs() => new(MathF.Abs(X), MathF.Abs(Y), MathF.Abs(Z));
        public readonly bool IsEqualApprox(Vector3 other) =>
            Mathf.IsEqualApprox(X, other.X) && Mathf.IsEqualApprox(Y, other.Y) && Mathf.IsEqualApprox(Z, other.Z);
        public readonly bool IsZeroApprox() => Mathf.IsZeroApprox(X) && Mathf.IsZeroApprox(Y) && Mathf.IsZeroApprox(Z);

        public readonly bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override readonly bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override readonly string ToString() => $"({Mathf.Str(X)}, {Mathf.Str(Y)}, {Mathf.Str(Z)})";
    }

    public struct Vector3I
    {
        public int X, Y, Z;
        public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }
        public override readonly string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        public static Quaternion Identity => new(0, 0, 0, 1);
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f);
            X = axis.X * s; Y = axis.Y * s; Z = axis.Z * s; W = MathF.Cos(angle * 0.5f);
        }
        public Quaternion(Basis basis) { this = basis.GetQuaternion(); }

        public readonly float Dot(Quaternion b) => X * b.X + Y * b.Y + Z * b.Z + W * b.W;
        public readonly float LengthSquared() => Dot(this);
        public readonly float Length() => MathF.Sqrt(LengthSquared());
        public readonly Quaternion Normalized() { float l = Length(); return new(X / l, Y / l, Z / l, W / l); }

        public readonly Quaternion Slerp(Quaternion to, float weight)
        {
            float cos = Dot(to), sign = 1, s0 = 1 - weight, s1 = weight;
            if (cos < 0) { cos = -cos; sign = -1; }  // take the short way round
            if (1 - cos > 1e-6f)
            {
                float omega = MathF.Acos(cos), sin = MathF.Sin(omega);
                s0 = MathF.Sin((1 - weight) * omega) / sin;
                s1 = MathF.Sin(weight * omega) / sin;
            }
            s1 *= sign;
            return new(s0 * X + s1 * to.X, s0 * Y + s1 * to.Y, s0 * Z + s1 * to.Z, s0 * W + s1 * to.W);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        public override readonly string ToString() => $"({Mathf.Str(X)}, {Mathf.Str(Y)}, {Mathf.Str(Z)}, {Mathf.Str(W)})";
    }

    public struct Basis : IEquatable<Basis>
    {
        // Columns (the local axes); element (row r, column c) is column c's r-th component.
        public Vector3 X { get; set; }
        public Vector3 Y { get; set; }
        public Vector3 Z { get; set; }

        public static Basis Identity => new(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));
        public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { X = column0; Y = column1; Z = column2; }
        public Basis(Vector3 axis, float angle) : this(new Quaternion(axis, angle)) { }
        public Basis(Quaternion quaternion)
        {
            float s = 2f / quaternion.LengthSquared();
            float x = quaternion.X, y = quaternion.Y, z = quaternion.Z, w = quaternion.W;
            float xx = x * x * s, yy = y * y * s, zz = z * z * s, xy = x * y * s, xz = x * z * s, yz = y * z * s;
            float wx = w * x * s, wy = w * y * s, wz = w * z * s;
            X = new Vector3(1 - (yy + zz), xy + wz, xz - wy);
            Y = new Vector3(xy - wz, 1 - (xx + zz), yz + wx);
            Z = new Vector3(xz + wy, yz - wx, 1 - (xx + yy));
        }

        private readonly float M(int r, int c) => (c == 0 ? X : c == 1 ? Y : Z)[r];

        public static Basis FromScale(Vector3 scale) => new(new Vector3(scale.X, 0, 0), new Vector3(0, scale.Y, 0), new Vector3(0, 0, scale.Z));
        public readonly Vector3 Scale => new Vector3(X.Length(), Y.Length(), Z.Length()) * (Determinant() < 0 ? -1f : 1f);
        public readonly float Determinant() => X.Dot(Y.Cross(Z));
        public readonly Basis Transposed() => new(new Vector3(X.X, Y.X, Z.X), new Vector3(X.Y, Y.Y, Z.Y), new Vector3(X.Z, Y.Z, Z.Z));

        public readonly Basis Inverse()
        {
            Vector3 a = Y.Cross(Z), b = Z.Cross(X), c = X.Cross(Y);
            float det = X.Dot(a);
            return new Basis(a / det, b / det, c / det).Transposed();
        }

        public readonly Basis Orthonormalized()
        {
            Vector3 x = X.Normalized();
            Vector3 y = (Y - x * x.Dot(Y)).Normalized();
            Vector3 z = (Z - x * x.Dot(Z) - y * y.Dot(Z)).Normalized();
            return new(x, y, z);
        }

        public readonly Quaternion GetQuaternion()
        {
            float m00 = X.X, m11 = Y.Y, m22 = Z.Z, tr = m00 + m11 + m22, s;
            if (tr > 0)
            {
                s = MathF.Sqrt(tr + 1) * 2;
                return new((Y.Z - Z.Y) / s, (Z.X - X.Z) / s, (X.Y - Y.X) / s, s / 4);
            }
            if (m00 > m11 && m00 > m22)
            {
                s = MathF.Sqrt(1 + m00 - m11 - m22) * 2;
                return new(s / 4, (Y.X + X.Y) / s, (Z.X + X.Z) / s, (Y.Z - Z.Y) / s);
            }
            if (m11 > m22)
            {
                s = MathF.Sqrt(1 + m11 - m00 - m22) * 2;
                return new((Y.X + X.Y) / s, s / 4, (Z.Y + Y.Z) / s, (Z.X - X.Z) / s);
            }
            s = MathF.Sqrt(1 + m22 - m00 - m11) * 2;
            return new((Z.X + X.Z) / s, (Z.Y + Y.Z) / s, s / 4, (X.Y - Y.X) / s);
        }

        public readonly Quaternion GetRotationQuaternion()
        {
            Basis m = Orthonormalized();
            if (m.Determinant() < 0) m = new Basis(-m.X, -m.Y, -m.Z);
            return m.GetQuaternion();
        }

        // Order "ABC" means rotation = R_A * R_B * R_C (so YXZ = Ry * Rx * Rz).
        private static (int, int, int) Axes(EulerOrder order) => order switch
        {
            EulerOrder.Xyz => (0, 1, 2), EulerOrder.Xzy => (0, 2, 1), EulerOrder.Yxz => (1, 0, 2),
            EulerOrder.Yzx => (1, 2, 0), EulerOrder.Zxy => (2, 0, 1), EulerOrder.Zyx => (2, 1, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(order)),
        };

        public static Basis FromEuler(Vector3 euler, EulerOrder order = EulerOrder.Yxz)
        {
            var (i, j, k) = Axes(order);
            return AxisRotation(i, euler[i]) * AxisRotation(j, euler[j]) * AxisRotation(k, euler[k]);
        }

        private static Basis AxisRotation(int axis, float angle)
        {
            var a = new Vector3();
            a[axis] = 1;
            return new Basis(a, angle);
        }

        public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
        {
            var (i, j, k) = Axes(order);
            float sign = j == (i + 1) % 3 ? 1 : -1;  // +1 for cyclic axis orders
            float sb = Math.Clamp(sign * M(i, k), -1f, 1f), a, c;
            if (MathF.Abs(sb) < 1 - 1e-6f)
            {
                a = MathF.Atan2(-sign * M(j, k), M(k, k));
                c = MathF.Atan2(-sign * M(i, j), M(i, i));
            }
            else  // gimbal lock: put everything into the first angle
            {
                a = MathF.Atan2(sign * M(k, j), M(j, j));
                c = 0;
            }
            var e = new Vector3();
            e[i] = a; e[j] = MathF.Asin(sb); e[k] = c;
            return e;
        }

        public static Basis LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
        {
            Vector3 u = up ?? Vector3.Up;
            if (target.IsZeroApprox()) throw new ArgumentException("The vector can't be zero.", nameof(target));
            if (u.IsZeroApprox()) throw new ArgumentException("The vector can't be zero.", nameof(up));
            Vector3 z = target.Normalized();
            if (!useModelFront) z = -z;
            Vector3 x = u.Cross(z);
            if (x.IsZeroApprox()) throw new ArgumentException("The target vector and up vector can't be parallel to each other.");
            x = x.Normalized();
            return new(x, z.Cross(x), z);
        }

        public static Basis operator *(Basis a, Basis b) => new(a * b.X, a * b.Y, a * b.Z);
        public static Vector3 operator *(Basis basis, Vector3 vector) => basis.X * vector.X + basis.Y * vector.Y + basis.Z * vector.Z;
        public static bool operator ==(Basis a, Basis b) => a.Equals(b);
        public static bool operator !=(Basis a, Basis b) => !a.Equals(b);
        public readonly bool Equals(Basis other) => X == other.X && Y == other.Y && Z == other.Z;
        public override readonly bool Equals(object obj) => obj is Basis b && Equals(b);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override readonly string ToString() => $"[X: {X}, Y: {Y}, Z: {Z}]";
    }

    public struct Transform3D : IEquatable<Transform3D>
    {
        public Basis Basis;
        public Vector3 Origin;
        public static Transform3D Identity => new(Basis.Identity, Vector3.Zero);
        public Transform3D(Basis basis, Vector3 origin) { Basis = basis; Origin = origin; }

        public readonly Transform3D AffineInverse()
        {
            Basis inv = Basis.Inverse();
            return new(inv, inv * -Origin);
        }

        public readonly Transform3D Orthonormalized() => new(Basis.Orthonormalized(), Origin);

        public readonly Transform3D InterpolateWith(Transform3D transform, float weight)
        {
            Quaternion rot = Basis.GetRotationQuaternion().Slerp(transform.Basis.GetRotationQuaternion(), weight).Normalized();
            Vector3 scale = Basis.Scale.Lerp(transform.Basis.Scale, weight);
            return new(new Basis(rot) * Basis.FromScale(scale), Origin.Lerp(transform.Origin, weight));
        }

        public static Transform3D operator *(Transform3D a, Transform3D b) => new(a.Basis * b.Basis, a * b.Origin);
        public static Vector3 operator *(Transform3D transform, Vector3 vector) => transform.Basis * vector + transform.Origin;
        public static bool operator ==(Transform3D a, Transform3D b) => a.Equals(b);
        public static bool operator !=(Transform3D a, Transform3D b) => !a.Equals(b);
        public readonly bool Equals(Transform3D other) => Basis == other.Basis && Origin == other.Origin;
        public override readonly bool Equals(object obj) => obj is Transform3D t && Equals(t);
        public override readonly int GetHashCode() => HashCode.Combine(Basis, Origin);
        public override readonly string ToString() => $"[X: {Basis.X}, Y: {Basis.Y}, Z: {Basis.Z}, O: {Origin}]";
    }

    public struct Color : IEquatable<Color>
    {
        public float R, G, B, A;
        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
        public readonly Color Lerp(Color to, float weight) =>
            new(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override readonly bool Equals(object obj) => obj is Color c && Equals(c);
        public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override readonly string ToString() => $"({Mathf.Str(R)}, {Mathf.Str(G)}, {Mathf.Str(B)}, {Mathf.Str(A)})";
    }

    public static class Mathf
    {
        public const float Pi = 3.14159265358979323846f;
        public const float Tau = 6.28318530717958647692f;
        public const float Epsilon = 1e-06f;
        private const double DbToNeper = 0.11512925464970228420;  // ln(10) / 20

        internal static string Str(float v) => v.ToString(CultureInfo.InvariantCulture);

        public static float DegToRad(float deg) => deg * (Pi / 180f);
        public static double DegToRad(double deg) => deg * (Math.PI / 180.0);
        public static float RadToDeg(float rad) => rad * (180f / Pi);
        public static double RadToDeg(double rad) => rad * (180.0 / Math.PI);
        public static float DbToLinear(float db) => MathF.Exp(db * (float)DbToNeper);
        public static double DbToLinear(double db) => Math.Exp(db * DbToNeper);
        public static float LinearToDb(float linear) => MathF.Log(linear) / (float)DbToNeper;
        public static double LinearToDb(double linear) => Math.Log(linear) / DbToNeper;

        public static float Floor(float s) => MathF.Floor(s);
        public static double Floor(double s) => Math.Floor(s);
        public static float Round(float s) => MathF.Round(s);
        public static double Round(double s) => Math.Round(s);
        public static int Abs(int s) => Math.Abs(s);
        public static float Abs(float s) => MathF.Abs(s);
        public static double Abs(double s) => Math.Abs(s);
        public static int Sign(int s) => Math.Sign(s);
        public static int Sign(float s) => s == 0 ? 0 : s < 0 ? -1 : 1;
        public static int Sign(double s) => s == 0 ? 0 : s < 0 ? -1 : 1;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static double Min(double a, double b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static double Max(double a, double b) => a > b ? a : b;

        public static float Sqrt(float s) => MathF.Sqrt(s);
        public static double Sqrt(double s) => Math.Sqrt(s);
        public static float Sin(float s) => MathF.Sin(s);
        public static double Sin(double s) => Math.Sin(s);
        public static float Cos(float s) => MathF.Cos(s);
        public static double Cos(double s) => Math.Cos(s);
        public static float Acos(float s) => MathF.Acos(s);
        public static double Acos(double s) => Math.Acos(s);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static double Atan2(double y, double x) => Math.Atan2(y, x);
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
        public static double Lerp(double from, double to, double weight) => from + (to - from) * weight;

        public static bool IsEqualApprox(float a, float b)
        {
            if (a == b) return true;  // also covers equal infinities
            float tolerance = Math.Max(Epsilon * MathF.Abs(a), Epsilon);
            return MathF.Abs(a - b) < tolerance;
        }
        public static bool IsEqualApprox(double a, double b)
        {
            if (a == b) return true;
            double tolerance = Math.Max(Epsilon * Math.Abs(a), Epsilon);
            return Math.Abs(a - b) < tolerance;
        }
        public static bool IsZeroApprox(float s) => MathF.Abs(s) < Epsilon;
        public static bool IsZeroApprox(double s) => Math.Abs(s) < Epsilon;
    }
}
