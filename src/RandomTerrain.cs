/*
 * Builds a centred grid of square tiles whose corner heights come from Perlin noise, then scatters
 * trees and grass over it. _Ready and the editor toggle in _Process run the same order: fill
 * _tiles, build the mesh and collision shape, then place the vegetation. Every placement reads
 * heights through GetHeight, so noise must exist before any of these steps run. Trees and grass
 * are added as child nodes, and a further batch of grass is drawn through one MultiMeshInstance3D.
 */
using Godot;
using System;

[Tool]
public partial class RandomTerrain : StaticBody3D
{
    /// <summary>
    /// Edge length of one tile in world units; it sets the corner offsets and the loop step in
    /// update.
    /// </summary>
    public static int TileSize = 10;
    
    public static int SizeX = 200;
    public static int SizeZ = 200;
    
    /// <summary>
    /// 200 * 10 gives 2000 units on X and Z, which centring turns into -1000 to 1000; Y is 1, so
    /// _tiles has one layer.
    /// </summary>
    public static Vector3I dimensions = new Vector3I(SizeX * TileSize, 1, SizeZ * TileSize);

    private static readonly int[] _square = new[]
    {
        0, 1, 2, 3
    };
    /// <summary>
    /// Local corners of one tile in winding order; _square lists the indices 0 to 3 into this
    /// array.
    /// </summary>
    private static readonly Vector3[] _vertices = new[]
    {
        new Vector3(0, 0, 0),
        new Vector3(TileSize, 0, 0),
        new Vector3(TileSize, 0, TileSize),
        new Vector3(0, 0, TileSize),
    };
    
    private SurfaceTool _surfaceTool = new SurfaceTool();
    
    /// <summary>
    /// 2000 / 10 gives 200 cells per horizontal axis.
    /// </summary>
    private Tile[,,] _tiles = new Tile[dimensions.X / TileSize, dimensions.Y, dimensions.Z / TileSize];

    /// <summary>
    /// Toggle set in the inspector and polled each frame by _Process.
    /// </summary>
    [Export] private bool updateTerrain;
    
    [Export] public CollisionShape3D CollisionShape { get; set; }
    [Export] public MeshInstance3D MeshInstance { get; set; }
    
    [Export] public PackedScene TreeScene { get; set; }
    [Export] public PackedScene Tree2Scene { get; set; }
    [Export] public int NumberOfTrees { get; set; } = 100;
    
    [Export] public PackedScene GrassScene { get; set; }
    [Export] public int NumberOfGrass { get; set; } = 1000;
    
    private FastNoiseLite noise;

    public override void _Ready()
    {
        noise = new FastNoiseLite();
        noise.SetNoiseType(FastNoiseLite.NoiseTypeEnum.Perlin);
        // The fixed seed makes every regeneration yield the same heights.
        noise.SetSeed(12345);
        noise.SetFrequency(0.01f);

        generate();
        update();
        PlaceTrees();
        PlaceGrass();
        PlaceGrassMultiMesh();
    }

    public override void _Process(double delta)
    {
        if (updateTerrain)
        {
            GD.Print("Terrain updated");
            generate();
            update();
            // Removes the trees, grass and multimesh from the last pass, keeping the two nodes
            // that update writes into.
            foreach (var child in GetChildren())
                if (child != CollisionShape && child != MeshInstance)
                    child.QueueFree();
            PlaceTrees();
            PlaceGrass();
            PlaceGrassMultiMesh();
            // Clearing the flag makes each toggle regenerate only once.
            updateTerrain = false;
        }
    }

    private void generate()
    {
        Tile tile = new Tile();
        // Walks every world unit, so each cell is written TileSize * TileSize times, and all cells
        // hold the same Tile instance.
        for (var x = 0; x < dimensions.X; x++)
        {
            for (var z = 0; z < dimensions.Z; z++)
            {
                _tiles[x / TileSize, 0, z / TileSize] = tile;
            }
        }
    }

    private void update()
    {
        _surfaceTool.Begin(Mesh.PrimitiveType.Triangles);

        // Half the extent, 1000, so the grid is centred on the node.
        var baseX = dimensions.X / 2;
        var baseZ = dimensions.Z / 2;

        // x runs 0, 10, ..., 1990, giving tile origins from -1000 to 990; the last tile reaches
        // 1000.
        for (var x = 0; x < dimensions.X; x += TileSize)
        {
            for (var z = 0; z < dimensions.Z; z += TileSize)
            {
                createTile(new Vector3I(x - baseX, 0, z - baseZ));
            }
        }
        
        var arrayMesh = _surfaceTool.Commit();
        
        MeshInstance.Mesh = arrayMesh;
        // The collision shape is built from the same committed mesh, so physics matches what is
        // drawn.
        CollisionShape.Shape = arrayMesh.CreateTrimeshShape();
    }

    private void createTile(Vector3I tilePosition)
    {
        createFaceMesh(_square, tilePosition);
    }

    private void createFaceMesh(int[] face, Vector3I tilePosition)
    {
        // Get vertex positions with noise applied
        var a = _vertices[face[0]] + heightNoise(tilePosition, 0);
        var b = _vertices[face[1]] + heightNoise(tilePosition, 1);
        var c = _vertices[face[2]] + heightNoise(tilePosition, 2);
        var d = _vertices[face[3]] + heightNoise(tilePosition, 3);

        // Define the two triangles
        var triangle1 = new[] { a, b, c };
        // The quad is split along the a–c diagonal; a fan of three vertices adds exactly one
        // triangle.
        var triangle2 = new[] { a, c, d };

        // Add triangles to surface tool
        _surfaceTool.AddTriangleFan(triangle1);
        _surfaceTool.AddTriangleFan(triangle2);
    }

    public float GetHeight(float x, float z)
    {
        // Noise of roughly -1 to 1 is scaled to heights of roughly -20 to 20 units.
        return noise.GetNoise2D(x, z) * 20;
    }
    /// <summary>
    /// Returns an offset to add to a local corner: the tile origin on X and Z, plus the noise
    /// height sampled at that corner's world position.
    /// </summary>
    private Vector3 heightNoise(Vector3I position, int faceNumber)
    {
        var x = position.X;
        var z = position.Z;

        var nX = 0.0f;
        var nZ = 0.0f;

        switch (faceNumber)
        {
            case 0:
                nX = x;
                nZ = z;
                break;
            case 1:
                nX = x + TileSize;
                nZ = z;
                break;
            case 2:
                nX = x + TileSize;
                nZ = z + TileSize;
                break;
            case 3:
                nX = x;
                nZ = z + TileSize;
                break;
        }

        var n = GetHeight(nX, nZ);

        // Example: tile (-1000, -1000), corner 2: (10, 0, 10) + (-1000, h, -1000) = (-990, h,
        // -990), where h is sampled at (-990, -990). Neighbouring tiles therefore get equal
        // heights at shared corners.
        return new Vector3(x, n, z);
    }

    private void PlaceTrees()
    {
        var random = new Random();
        for (int i = 0; i < NumberOfTrees; i++)
        {
            // Picks either scene with equal odds.
            var treeScene = random.Next(2) == 0 ? TreeScene.Instantiate() as Node3D : Tree2Scene.Instantiate() as Node3D;
            if (treeScene != null)
            {
                // x is in [-1000, 1000); the integer division 2000 / 2 gives 1000.
                var x = (float)random.NextDouble() * dimensions.X - dimensions.X / 2;
                var z = (float)random.NextDouble() * dimensions.Z - dimensions.Z / 2;
                // The height comes from the noise, not from the mesh, so between corners it can
                // differ from the flat triangle surface.
                var y = GetHeight(x, z);

                treeScene.Position = new Vector3(x, y, z);
                
                treeScene.Scale = new Vector3(5f, 5f, 5f);
                
                // Yaw between -30 and 30 degrees.
                var randomRotationY = (float)(random.NextDouble() * 60 - 30);
                treeScene.RotationDegrees = new Vector3(0, randomRotationY, 0);
                
                AddChild(treeScene);
            }
        }
    }

    private void PlaceGrass()
    {
        var random = new Random();
        for (int i = 0; i < NumberOfGrass; i++)
        {
            var grassScene = GrassScene.Instantiate() as Node3D;
            if (grassScene != null)
            {
                var x = (float)random.NextDouble() * dimensions.X - dimensions.X / 2;
                var z = (float)random.NextDouble() * dimensions.Z - dimensions.Z / 2;
                var y = GetHeight(x, z);

                grassScene.Position = new Vector3(x, y, z);
                
                // Tilts of ±10 degrees on X and Z, yaw of ±45 degrees.
                var randomRotationX = (float)(random.NextDouble() * 20 - 10);
                var randomRotationZ = (float)(random.NextDouble() * 20 - 10);
                var randomRotationY = (float)(random.NextDouble() * 90 - 45);
                grassScene.RotationDegrees = new Vector3(randomRotationX, randomRotationY, randomRotationZ);
                
                AddChild(grassScene);
            }
        }
    }
    
    private void PlaceGrassMultiMesh()
    {
        var multiMeshInstance = new MultiMeshInstance3D();
        // Puts the batched grass on render layer 2.
        multiMeshInstance.SetLayerMaskValue(2, true);

        // The transform format is set here, before InstanceCount is assigned below.
        var multiMesh = new MultiMesh
        {
            TransformFormat = MultiMesh.TransformFormatEnum.Transform3D
        };

        // Load the grass mesh from the GrassScene
        var grassScene = GrassScene.Instantiate() as Node3D;
        // This instance only supplies the mesh and is never added as a child.
        if (grassScene == null)
        {
            GD.PrintErr("Error: Could not instantiate GrassScene.");
            return;
        }

        // Looks for a child node named "Grass".
        var grassMeshInstance = grassScene.GetNodeOrNull<MeshInstance3D>("Grass");
        if (grassMeshInstance == null)
        {
            GD.PrintErr("Error: GrassScene does not contain a MeshInstance3D.");
            return;
        }

        multiMesh.Mesh = grassMeshInstance.Mesh;
        // Allocates one slot per blade, filled by index in the loop.
        multiMesh.InstanceCount = NumberOfGrass;

        multiMeshInstance.Multimesh = multiMesh;

        var random = new Random();
        for (int i = 0; i < NumberOfGrass; i++)
        {
            var x = (float)random.NextDouble() * dimensions.X - dimensions.X / 2;
            var z = (float)random.NextDouble() * dimensions.Z - dimensions.Z / 2;
            // Sinks each blade 0.7 units below the sampled height.
            var y = GetHeight(x, z) - 0.7f;
            
            var transform = new Transform3D();
            transform.Origin = new Vector3(x, y, z);
            // Euler angles are converted to radians with the same tilt and yaw ranges as
            // PlaceGrass.
            transform.Basis = Basis.FromEuler(new Vector3(
                Mathf.DegToRad((float)(random.NextDouble() * 20 - 10)),
                Mathf.DegToRad((float)(random.NextDouble() * 90 - 45)),
                Mathf.DegToRad((float)(random.NextDouble() * 20 - 10))
            ));

            multiMesh.SetInstanceTransform(i, transform);
        }

        AddChild(multiMeshInstance);
    }
}
