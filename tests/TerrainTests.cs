/*
 * Checks the random terrain of map 2: scattered trees and grass, a grass MultiMesh, the height
 * query and the collision mesh. Each placed object and each collision vertex must sit at the
 * height the terrain reports for its X and Z. The map's own height query is the terrain's plus 10.
 * Regenerating the terrain must replace its mesh without adding children.
 */
using System.Linq;
using Godot;
using Xunit;

public class TerrainTests
{
    [Fact]
    public void RandomTerrain()
    {
        using var game = new TestGame();
        var map = game.StartSolo(2);
        game.Wait(1.5);
        var terrain = game.Node<RandomTerrain>("Game/RandomTerrain");
        var kids = terrain.GetChildren();
        var placed = kids.OfType<Node3D>().Where(n => $"{n.Name}".Contains("Tree") || $"{n.Name}".Contains("Grass")).ToList();
        Assert.Equal(100, placed.Count(n => $"{n.Name}".Contains("Tree")));
        // 100 trees plus 1000 grass nodes make 1100 placed children, and each must sit at the
        // terrain height for its X and Z.
        Assert.Equal(1100, placed.Count);
        Assert.All(placed, n => Assert.Equal(terrain.GetHeight(n.Position.X, n.Position.Z), n.Position.Y, 3));
        Assert.Equal(1000, kids.OfType<MultiMeshInstance3D>().Single().Multimesh.InstanceCount);
        Assert.Equal(terrain.GetHeight(7, -3) + 10, map.GetHeight(7, -3));
        var tank = game.Node<SoloPlayer>("Game/SoloPlayer");
        var enemy = game.Node<Enemy>("Game/Enemy1");
        var at = enemy.GlobalPosition;
        Assert.True(tank.IsOnFloor() && enemy.IsOnFloor());
        Assert.InRange(tank.GlobalPosition.Y - terrain.GetHeight(0, 0), 1, 2);
        Assert.InRange(at.Y - terrain.GetHeight(at.X, at.Z), 0, 2);
        var mesh = terrain.MeshInstance.Mesh;
        // Setting updateTerrain rebuilds the mesh. The unchanged child count shows earlier trees
        // and grass are not piled up on regeneration.
        terrain.Set("updateTerrain", true);
        game.Wait(0.1);
        Assert.NotSame(mesh, terrain.MeshInstance.Mesh);
        Assert.Equal(kids.Count, terrain.GetChildren().Count);
    }

    [Fact]
    public void TerrainCornersSitAtTheNoiseHeight()
    {
        using var game = new TestGame();
        game.StartSolo(2);
        var terrain = game.Node<RandomTerrain>("Game/RandomTerrain");
        var corners = ((ConcavePolygonShape3D)terrain.CollisionShape.Shape).Data;
        // 200×200 cells, each two triangles of 3 vertices, give 240000 vertices.
        Assert.Equal(200 * 200 * 6, corners.Length);
        Assert.Equal(-1000, corners.Min(v => v.X));
        // Every vertex lies on a 10-unit grid: from −1000 on, 200 cells of 10 span 2000 units.
        // Each vertex height matches GetHeight to within 0.001.
        Assert.True(corners.All(v => v.X % 10 == 0 && v.Z % 10 == 0 && Mathf.Abs(v.Y - terrain.GetHeight(v.X, v.Z)) < 1e-3));
    }
}
