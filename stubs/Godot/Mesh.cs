// Stand-in for Godot's noise, mesh building and trimesh shapes (own code, not Godot's): seeded 2D Perlin noise,
// SurfaceTool -> ArrayMesh triangle lists, ConcavePolygonShape3D with a lazy XZ grid for floor queries, MultiMesh storage.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Godot
{
    public partial class Noise : Resource
    {
        public virtual float GetNoise1D(float x) => GetNoise2D(x, 0f);
        public virtual float GetNoise2D(float x, float y) => 0f;
        public float GetNoise2Dv(Vector2 v) => GetNoise2D(v.X, v.Y);
    }

    public partial class FastNoiseLite : Noise
    {
        public enum NoiseTypeEnum { Value = 5, ValueCubic = 4, Perlin = 3, Cellular = 2, Simplex = 0, SimplexSmooth = 1 }

        private int _seed;
        private int[] _perm;
        private static readonly double[] GradX, GradY;

        static FastNoiseLite()
        {
            GradX = new double[8]; GradY = new double[8];
            for (int i = 0; i < 8; i++) { GradX[i] = Math.Cos(i * Math.PI / 4); GradY[i] = Math.Sin(i * Math.PI / 4); }
        }

        public NoiseTypeEnum NoiseType { get; set; } = NoiseTypeEnum.SimplexSmooth;
        public int Seed { get => _seed; set { _seed = value; _perm = null; } }
        public float Frequency { get; set; } = 0.01f;

        public void SetNoiseType(NoiseTypeEnum type) => NoiseType = type;
        public NoiseTypeEnum GetNoiseType() => NoiseType;
        public void SetSeed(int seed) => Seed = seed;
        public int GetSeed() => Seed;
        public void SetFrequency(float freq) => Frequency = freq;
        public float GetFrequency() => Frequency;

        private int[] Perm()
        {
            if (_perm != null) return _perm;
            var p = new int[512];
            for (int i = 0; i < 256; i++) p[i] = i;
            ulong s = (ulong)(uint)_seed * 0x9E3779B97F4A7C15UL + 0x2545F4914F6CDD1DUL;
            for (int i = 255; i > 0; i--)
            {
                s += 0x9E3779B97F4A7C15UL; // splitmix64 step
                ulong z = s; z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL; z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL; z ^= z >> 31;
                int j = (int)(z % (ulong)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }
            for (int i = 0; i < 256; i++) p[i + 256] = p[i];
            return _perm = p;
        }

        // Classic gradient (Perlin) noise with 8 unit gradients; raw range is +-sqrt(2)/2, scaled to +-1.
        public override float GetNoise2D(float x, float y)
        {
            var p = Perm();
            double fx = x * Frequency, fy = y * Frequency;
            double flx = Math.Floor(fx), fly = Math.Floor(fy);
            int xi = (int)(long)flx & 255, yi = (int)(long)fly & 255;
            double dx = fx - flx, dy = fy - fly;
            double G(int ix, int iy, double ox, double oy) { int g = p[p[ix] + iy] & 7; return GradX[g] * ox + GradY[g] * oy; }
            double n00 = G(xi, yi, dx, dy), n10 = G(xi + 1, yi, dx - 1, dy);
            double n01 = G(xi, yi + 1, dx, dy - 1), n11 = G(xi + 1, yi + 1, dx - 1, dy - 1);
            double u = dx * dx * dx * (dx * (dx * 6 - 15) + 10), v = dy * dy * dy * (dy * (dy * 6 - 15) + 10);
            double a = n00 + u * (n10 - n00), b = n01 + u * (n11 - n01);
            double r = (a + v * (b - a)) * Math.Sqrt(2.0);
            return (float)Math.Clamp(r, -1.0, 1.0);
        }
    }

    public partial class Mesh : Resource
    {
        public enum PrimitiveType { Points, Lines, LineStrip, Triangles, TriangleStrip }

        public virtual Vector3[] GetFaces() => Array.Empty<Vector3>();
        public ConcavePolygonShape3D CreateTrimeshShape() => new ConcavePolygonShape3D { Data = GetFaces() };
    }

    public partial class ArrayMesh : Mesh
    {
        internal readonly List<Vector3> Faces = new List<Vector3>();
        internal int SurfaceCount;

        public int GetSurfaceCount() => SurfaceCount;
        public void ClearSurfaces() { Faces.Clear(); SurfaceCount = 0; }
        public override Vector3[] GetFaces() => Faces.ToArray();
    }

    public partial class SurfaceTool : RefCounted
    {
        private readonly List<Vector3> _vertices = new List<Vector3>();
        private Mesh.PrimitiveType _primitive = Mesh.PrimitiveType.Triangles; // only Triangles yields faces

        public void Begin(Mesh.PrimitiveType primitive) { _vertices.Clear(); _primitive = primitive; }
        public void Clear() => _vertices.Clear();
        public void AddVertex(Vector3 vertex) => _vertices.Add(vertex);

        public void AddTriangleFan(Vector3[] vertices, Vector2[] uvs = null, Color[] colors = null, Vector2[] uv2S = null, Vector3[] normals = null)
        {
            if (vertices == null) return;
            for (int i = 1; i + 1 < vertices.Length; i++) { _vertices.Add(vertices[0]); _vertices.Add(vertices[i]); _vertices.Add(vertices[i + 1]); }
        }

        public ArrayMesh Commit(ArrayMesh existing = null, ulong flags = 0)
        {
            var mesh = existing ?? new ArrayMesh();
            if (_primitive == Mesh.PrimitiveType.Triangles) mesh.Faces.AddRange(_vertices.GetRange(0, _vertices.Count / 3 * 3));
            mesh.SurfaceCount++;
            return mesh;
        }
    }

    public partial class ConcavePolygonShape3D : Shape3D
    {
        private Vector3[] _data = Array.Empty<Vector3>();
        private float[] _tri;            // 9 floats per triangle
        private int[] _cellStart, _cellTris;
        private int _cells;
        private float _minX, _minZ, _cellW, _cellH;

        public Vector3[] Data
        {
            get => (Vector3[])_data.Clone();
            set { _data = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone(); _tri = null; _cellStart = null; _cellTris = null; }
        }

        public void SetFaces(Vector3[] faces) => Data = faces;
        public Vector3[] GetFaces() => Data;

        private void BuildIndex()
        {
            int n = _data.Length / 3;
            _tri = new float[n * 9];
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            for (int i = 0; i < n * 3; i++)
            {
                var v = _data[i];
                _tri[i * 3] = v.X; _tri[i * 3 + 1] = v.Y; _tri[i * 3 + 2] = v.Z;
                minX = Math.Min(minX, v.X); maxX = Math.Max(maxX, v.X); minZ = Math.Min(minZ, v.Z); maxZ = Math.Max(maxZ, v.Z);
            }
            if (n == 0) minX = maxX = minZ = maxZ = 0;
            _cells = Math.Clamp((int)Math.Sqrt(n / 2.0), 1, 1024);
            _minX = minX; _minZ = minZ;
            _cellW = Math.Max((maxX - minX) / _cells, 1e-6f); _cellH = Math.Max((maxZ - minZ) / _cells, 1e-6f);
            var counts = new int[_cells * _cells + 1]; // pass 0 counts per cell, pass 1 uses prefix sums as write cursors
            for (int pass = 0; pass < 2; pass++)
            {
                if (pass == 1)
                {
                    for (int c = 1; c < counts.Length; c++) counts[c] += counts[c - 1];
                    _cellTris = new int[counts[^1]]; _cellStart = (int[])counts.Clone();
                }
                for (int t = 0, o = 0; t < n; t++, o += 9)
                {
                    // same monotonic float mapping as the query, so a covered point always lands in a covered cell
                    int cx0 = CellX(Math.Min(_tri[o], Math.Min(_tri[o + 3], _tri[o + 6]))), cx1 = CellX(Math.Max(_tri[o], Math.Max(_tri[o + 3], _tri[o + 6])));
                    int cz0 = CellZ(Math.Min(_tri[o + 2], Math.Min(_tri[o + 5], _tri[o + 8]))), cz1 = CellZ(Math.Max(_tri[o + 2], Math.Max(_tri[o + 5], _tri[o + 8])));
                    for (int cz = cz0; cz <= cz1; cz++)
                        for (int cx = cx0; cx <= cx1; cx++)
                            if (pass == 0) counts[cz * _cells + cx + 1]++; else _cellTris[counts[cz * _cells + cx]++] = t;
                }
            }
        }

        private int CellX(float x) => Math.Clamp((int)MathF.Floor((x - _minX) / _cellW), 0, _cells - 1);
        private int CellZ(float z) => Math.Clamp((int)MathF.Floor((z - _minZ) / _cellH), 0, _cells - 1);

        [MethodImpl(MethodImplOptions.AggressiveOptimization)]
        internal bool FloorAt(float x, float z, float maxY, out float y, out Vector3 normal)
        {
            y = 0; normal = new Vector3(0, 1, 0);
            if (_cellStart == null) BuildIndex();
            const float eps = 1e-3f;
            if (x < _minX - eps || z < _minZ - eps || x > _minX + _cellW * _cells + eps || z > _minZ + _cellH * _cells + eps) return false;
            int cell = CellZ(z) * _cells + CellX(x), best = -1;
            double bestY = double.NegativeInfinity;
            for (int k = _cellStart[cell]; k < _cellStart[cell + 1]; k++)
            {
                int o = _cellTris[k] * 9;
                double ax = _tri[o], ay = _tri[o + 1], az = _tri[o + 2], bx = _tri[o + 3], by = _tri[o + 4], bz = _tri[o + 5];
                double cx = _tri[o + 6], cy = _tri[o + 7], cz = _tri[o + 8];
                double d = (bz - cz) * (ax - cx) + (cx - bx) * (az - cz);
                if (Math.Abs(d) < 1e-12) continue; // vertical / degenerate in XZ
                double l1 = ((bz - cz) * (x - cx) + (cx - bx) * (z - cz)) / d;
                double l2 = ((cz - az) * (x - cx) + (ax - cx) * (z - cz)) / d;
                double l3 = 1 - l1 - l2;
                const double be = -1e-6;
                if (l1 < be || l2 < be || l3 < be) continue;
                double h = l1 * ay + l2 * by + l3 * cy;
                if (h <= maxY && h > bestY) { bestY = h; best = o; }
            }
            if (best < 0) return false;
            y = (float)bestY;
            int b = best;
            float ux = _tri[b + 3] - _tri[b], uy = _tri[b + 4] - _tri[b + 1], uz = _tri[b + 5] - _tri[b + 2];
            float vx = _tri[b + 6] - _tri[b], vy = _tri[b + 7] - _tri[b + 1], vz = _tri[b + 8] - _tri[b + 2];
            float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
            float len = MathF.Sqrt(nx * nx + ny * ny + nz * nz) * (ny < 0 ? -1 : 1);
            normal = new Vector3(nx / len, ny / len, nz / len);
            return true;
        }
    }

    public partial class MultiMesh : Resource
    {
        public enum TransformFormatEnum { Transform2D = 0, Transform3D = 1 }

        private Transform3D[] _transforms = Array.Empty<Transform3D>();

        public TransformFormatEnum TransformFormat { get; set; } = TransformFormatEnum.Transform2D;
        public Mesh Mesh { get; set; }
        public int VisibleInstanceCount { get; set; } = -1;
        public int InstanceCount
        {
            get => _transforms.Length;
            set => Array.Resize(ref _transforms, Math.Max(0, value));
        }

        public void SetInstanceTransform(int instance, Transform3D transform)
        { if (instance >= 0 && instance < _transforms.Length) _transforms[instance] = transform; }
        public Transform3D GetInstanceTransform(int instance) =>
            instance >= 0 && instance < _transforms.Length ? _transforms[instance] : default;
    }

    public partial class MultiMeshInstance3D : GeometryInstance3D
    {
        public MultiMesh Multimesh { get; set; }
    }
}
