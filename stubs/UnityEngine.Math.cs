// Stand-in for Unity's math types (UnityEngine.Vector2/3, Quaternion, Color, Rect, Mathf,
// Random): only the members this mod calls, with System.Numerics doing the rotation work.
using System;
using SN = System.Numerics;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public float magnitude => MathF.Sqrt(x * x + y * y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 right => new(1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
    public static Vector3 operator *(float k, Vector3 a) => a * k;
    public static Vector3 operator /(Vector3 a, float k) => new(a.x / k, a.y / k, a.z / k);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 Cross(Vector3 a, Vector3 b) => From(SN.Vector3.Cross(a.N, b.N));
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    /// <summary>Turns a toward b by the angle between them times t, blending the lengths.</summary>
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
    {
        t = Mathf.Clamp01(t);
        var la = a.magnitude; var lb = b.magnitude;
        if (la < 1e-5f || lb < 1e-5f) return Lerp(a, b, t);
        var na = a / la; var nb = b / lb;
        var angle = MathF.Acos(Math.Clamp(Dot(na, nb), -1f, 1f));
        if (angle < 1e-4f) return Lerp(a, b, t);
        var dir = (na * MathF.Sin((1 - t) * angle) + nb * MathF.Sin(t * angle)) / MathF.Sin(angle);
        return dir * (la + (lb - la) * t);
    }

    internal SN.Vector3 N => new(x, y, z);
    internal static Vector3 From(SN.Vector3 v) => new(v.X, v.Y, v.Z);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);
    internal SN.Quaternion N => w == 0 && x == 0 && y == 0 && z == 0 ? SN.Quaternion.Identity : new(x, y, z, w);
    internal static Quaternion From(SN.Quaternion q) => new(q.X, q.Y, q.Z, q.W);

    /// <summary>Unity's order: z, then x, then y, in degrees.</summary>
    public static Quaternion Euler(Vector3 e) => From(SN.Quaternion.CreateFromYawPitchRoll(
        e.y * Mathf.Deg2Rad, e.x * Mathf.Deg2Rad, e.z * Mathf.Deg2Rad));
    public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        var f = forward.normalized;
        var r = Vector3.Cross(up, f).normalized;
        var u = Vector3.Cross(f, r);
        var m = new SN.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
        return From(SN.Quaternion.Normalize(SN.Quaternion.CreateFromRotationMatrix(m)));
    }
    public static Quaternion Inverse(Quaternion q) => From(SN.Quaternion.Inverse(q.N));
    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
    public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(SN.Vector3.Transform(v.N, q.N));
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1, 1, 1);
    /// <summary>The linear color in gamma (sRGB) space; alpha is left as it is.</summary>
    public Color gamma => new(ToGamma(r), ToGamma(g), ToGamma(b), a);
    static float ToGamma(float c) => c <= 0.0031308f ? 12.92f * c : 1.055f * MathF.Pow(c, 1f / 2.4f) - 0.055f;
    public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMax => x + width;
    public float yMax => y + height;
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 57.29578f;
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
    public static int CeilToInt(float v) => (int)MathF.Ceiling(v);
    public static int RoundToInt(float v) => (int)MathF.Round(v);
    public static float PingPong(float t, float length)
    {
        var m = t - MathF.Floor(t / (length * 2)) * length * 2;
        return length - MathF.Abs(m - length);
    }
    public static float Sin(float v) => MathF.Sin(v);
    public static float Cos(float v) => MathF.Cos(v);
    public static float Tan(float v) => MathF.Tan(v);
    public static float Sqrt(float v) => MathF.Sqrt(v);
    public static float Abs(float v) => MathF.Abs(v);
}

public static class Random
{
    static readonly System.Random Rng = new();
    /// <summary>
    /// NextDouble is always below 1, so this stub never returns max itself, while Unity's float
    /// Range can.
    /// </summary>
    public static float Range(float min, float max) => min + (float)Rng.NextDouble() * (max - min);
}
