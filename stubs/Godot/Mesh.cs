// Stand-in for Godot's noise, mesh building and trimesh shapes (own code, not Godot's): seeded 2D Perlin
// noise, SurfaceTool -> ArrayMesh triangles, ConcavePolygonShape3D with an XZ grid for floor queries, MultiMesh.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public partial class Noise : Resource
{
    public virtual float GetNoise2D(float x, float y) => 0;
}

public partial class FastNoiseLite : Noise
{
    public enum NoiseTypeEnum { Value = 5, ValueCubic = 4, Perlin = 3, Cellular = 2, Simplex = 0, SimplexSmooth = 1 }
    int[] perm;
    int seed;

    public NoiseTypeEnum NoiseType { get; set; } = NoiseTypeEnum.SimplexSmooth;
    public int Seed { get => seed; set { seed = value; perm = null; } }
    public float Frequency { get; set; } = 0.01f;
    public void SetNoiseType(NoiseTypeEnum type) => NoiseType = type;
    public void SetSeed(int seed) => Seed = seed;
    public void SetFrequency(float freq) => Frequency = freq;

    // Classic gradient noise: 8 unit gradients at the lattice points, shuffled by the seed, quintic fade;
    // the raw range +-sqrt(2)/2 is scaled to +-1.
    public override float GetNoise2D(float x, float y)
    {
        // NoiseType is never read, so every type gives this single-octave gradient noise. Godot's
        // FastNoiseLite computes the selected type (simplex smooth by default) and layers fractal
        // octaves by default, so its values for the same seed differ.
        if (perm == null)
        {
            var random = new Random(seed);
            var p = Enumerable.Range(0, 256).OrderBy(_ => random.Next()).ToArray();
            perm = p.Concat(p).ToArray();
        }
        double fx = x * Frequency, fy = y * Frequency, x0 = Math.Floor(fx), y0 = Math.Floor(fy), dx = fx - x0, dy = fy - y0;
        int xi = (int)(long)x0 & 255, yi = (int)(long)y0 & 255;
        double Grad(int ix, int iy, double ox, double oy)
        {
            double angle = (perm[perm[ix] + iy] & 7) * Math.PI / 4;
            return Math.Cos(angle) * ox + Math.Sin(angle) * oy;
        }
        double Fade(double t) => t * t * t * (t * (t * 6 - 15) + 10);
        double u = Fade(dx), v = Fade(dy);
        double a = Grad(xi, yi, dx, dy) + u * (Grad(xi + 1, yi, dx - 1, dy) - Grad(xi, yi, dx, dy));
        double b = Grad(xi, yi + 1, dx, dy - 1) + u * (Grad(xi + 1, yi + 1, dx - 1, dy - 1) - Grad(xi, yi + 1, dx, dy - 1));
        return (float)Math.Clamp((a + v * (b - a)) * Math.Sqrt(2), -1, 1);
    }
}

public partial class Mesh : Resource
{
    public enum PrimitiveType { Points, Lines, LineStrip, Triangles, TriangleStrip }
    internal readonly List<Vector3> faces = new();
    public ConcavePolygonShape3D CreateTrimeshShape() => new() { Data = faces.ToArray() };
}

public partial class ArrayMesh : Mesh { }

public partial class SurfaceTool : RefCounted
{
    readonly List<Vector3> vertices = new();

    /// <summary>
    /// The primitive type is dropped here, and later calls always build triangles. Godot's
    /// SurfaceTool records the primitive it is given.
    /// </summary>
    public void Begin(Mesh.PrimitiveType primitive) => vertices.Clear();

    // A fan: triangles (v0, vi, vi+1).
    public void AddTriangleFan(Vector3[] vertices, Vector2[] uvs = null, Color[] colors = null, Vector2[] uv2S = null, Vector3[] normals = null)
    {
        // Only positions are kept: uvs, colors, uv2S and normals are ignored. Godot's SurfaceTool
        // stores them as vertex attributes.
        for (int i = 1; i + 1 < vertices.Length; i++) this.vertices.AddRange(new[] { vertices[0], vertices[i], vertices[i + 1] });
    }

    public ArrayMesh Commit(ArrayMesh existing = null, ulong flags = 0)
    {
        var mesh = existing ?? new ArrayMesh();
        mesh.faces.AddRange(vertices);
        return mesh;
    }
}

public partial class ConcavePolygonShape3D : Shape3D
{
    const float Cell = 10;
    Vector3[] data = Array.Empty<Vector3>();
    Dictionary<(int, int), List<int>> grid;

    public Vector3[] Data { get => data; set { data = value; grid = null; } }

    static (int, int) CellOf(float x, float z) => ((int)MathF.Floor(x / Cell), (int)MathF.Floor(z / Cell));

    // In the shape's space: the highest triangle point over or under (x, z) at or below maxY, with the
    // triangle's upward normal. The triangles are indexed by the XZ grid cells their bounds cover.
    internal bool FloorAt(float x, float z, float maxY, out float y, out Vector3 normal)
    {
        if (grid == null)
        {
            grid = new();
            for (int t = 0; t + 2 < data.Length; t += 3)
            {
                var (x0, z0) = CellOf(Math.Min(data[t].X, Math.Min(data[t + 1].X, data[t + 2].X)), Math.Min(data[t].Z, Math.Min(data[t + 1].Z, data[t + 2].Z)));
                var (x1, z1) = CellOf(Math.Max(data[t].X, Math.Max(data[t + 1].X, data[t + 2].X)), Math.Max(data[t].Z, Math.Max(data[t + 1].Z, data[t + 2].Z)));
                for (int cx = x0; cx <= x1; cx++)
                    for (int cz = z0; cz <= z1; cz++)
                    {
                        if (!grid.TryGetValue((cx, cz), out var list)) grid[(cx, cz)] = list = new();
                        list.Add(t);
                    }
            }
        }
        (y, normal) = (float.NegativeInfinity, Vector3.Up);
        if (!grid.TryGetValue(CellOf(x, z), out var triangles)) return false;
        foreach (int t in triangles)
        {
            Vector3 a = data[t], b = data[t + 1], c = data[t + 2];
            float d = (b.Z - c.Z) * (a.X - c.X) + (c.X - b.X) * (a.Z - c.Z);
            if (MathF.Abs(d) < 1e-9f) continue;
            float l1 = ((b.Z - c.Z) * (x - c.X) + (c.X - b.X) * (z - c.Z)) / d, l2 = ((c.Z - a.Z) * (x - c.X) + (a.X - c.X) * (z - c.Z)) / d;
            if (l1 < -1e-5f || l2 < -1e-5f || l1 + l2 > 1 + 1e-5f) continue;
            float h = l1 * a.Y + l2 * b.Y + (1 - l1 - l2) * c.Y;
            if (h > maxY || h <= y) continue;
            var n = (b - a).Cross(c - a).Normalized();
            (y, normal) = (h, n.Y < 0 ? -n : n);
        }
        return !float.IsNegativeInfinity(y);
    }
}

public partial class MultiMesh : Resource
{
    public enum TransformFormatEnum { Transform2D = 0, Transform3D = 1 }
    Transform3D[] transforms = Array.Empty<Transform3D>();
    public TransformFormatEnum TransformFormat { get; set; }
    public Mesh Mesh { get; set; }
    public int InstanceCount { get => transforms.Length; set => Array.Resize(ref transforms, value); }
    public void SetInstanceTransform(int instance, Transform3D transform) => transforms[instance] = transform;
    public Transform3D GetInstanceTransform(int instance) => transforms[instance];
}

public partial class MultiMeshInstance3D : GeometryInstance3D
{
    public MultiMesh Multimesh { get; set; }
}
