// Stand-in for Godot's 3D physics, plain (own code, not Godot's): the floor is the top of each static
// box and the triangles of each trimesh; characters move and stand on it, rays hit it straight down,
// rigid bodies fall and rest on it, and areas and rigid bodies report the bodies they touch.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public partial class Shape3D : Resource { }
public partial class BoxShape3D : Shape3D { public Vector3 Size { get; set; } = new Vector3(1, 1, 1); }
public partial class SphereShape3D : Shape3D { public float Radius { get; set; } = 0.5f; }

public partial class CollisionShape3D : Node3D
{
    public Shape3D Shape { get; set; }
    public bool Disabled { get; set; }
}

public partial class CollisionObject3D : Node3D
{
    internal readonly HashSet<CollisionObject3D> touching = new();
    internal override void OnTreeChanged(bool entered)
    {
        if (entered) GetTree().bodies.Add(this);
        else GetTree().bodies.Remove(this);
    }
    internal IEnumerable<CollisionShape3D> Shapes =>
        GetChildren().OfType<CollisionShape3D>().Where(s => !s.Disabled && s.Shape != null);
}

public partial class PhysicsBody3D : CollisionObject3D { }
public partial class StaticBody3D : PhysicsBody3D { }

public partial class CharacterBody3D : PhysicsBody3D
{
    const float StepHeight = 0.5f, SnapLength = 0.5f;
    bool onFloor;
    public Vector3 Velocity { get; set; }

    public bool IsOnFloor() => onFloor;

    public bool MoveAndSlide()
    {
        var from = GlobalPosition;
        var to = from + Velocity * (float)SceneTree.FrameTime;
        float bottom = Physics.Bottom(this);
        bool wasOnFloor = onFloor;
        onFloor = false;
        // Only the floor under the destination is resolved here, so horizontal motion passes
        // through walls and other bodies. Godot's MoveAndSlide slides along any colliding surface.
        if (Shapes.Any() && Physics.FloorAt(GetTree(), to, Math.Max(from.Y, to.Y) + bottom + StepHeight, out float y, out _)
            && (to.Y + bottom <= y + 1e-3f || (wasOnFloor && Velocity.Y <= 0 && to.Y + bottom - y <= SnapLength)))
        {
            to.Y = y - bottom;
            onFloor = true;
            if (Velocity.Y < 0) Velocity = new Vector3(Velocity.X, 0, Velocity.Z);
        }
        GlobalPosition = to;
        // Returns whether the position changed, while Godot's MoveAndSlide returns whether the
        // body collided.
        return to != from;
    }
}

public partial class RigidBody3D : PhysicsBody3D
{
    Vector3 force;
    public float Mass { get; set; } = 1;
    public float GravityScale { get; set; } = 1;
    public Vector3 LinearVelocity { get; set; }
    public delegate void BodyEnteredEventHandler(Node body);
    public event BodyEnteredEventHandler BodyEntered { add => On("body_entered", value, true); remove => On("body_entered", value, false); }

    // The force acts over the next physics step.
    public void ApplyForce(Vector3 force, Vector3 position = default) => this.force += force;

    internal void Integrate(float delta)
    {
        LinearVelocity += (Vector3.Down * Physics.Gravity * GravityScale + force / Mass) * delta;
        force = Vector3.Zero;
        var from = GlobalPosition;
        var to = from + LinearVelocity * delta;
        float bottom = Physics.Bottom(this);
        if (Physics.FloorAt(GetTree(), to, from.Y + bottom + 1e-3f, out float y, out _) && to.Y + bottom <= y + 1e-3f)
        {
            to.Y = y - bottom;
            LinearVelocity = new Vector3(LinearVelocity.X, 0, LinearVelocity.Z);
        }
        GlobalPosition = to;
    }
}

public partial class Area3D : CollisionObject3D
{
    public delegate void BodyEnteredEventHandler(Node3D body);
    public event BodyEnteredEventHandler BodyEntered { add => On("body_entered", value, true); remove => On("body_entered", value, false); }
}

public partial class RayCast3D : Node3D
{
    public Vector3 TargetPosition { get; set; } = new Vector3(0, -1, 0);

    bool Cast(out float y, out Vector3 normal)
    {
        var g = GlobalTransform;
        float lowest = (g * TargetPosition).Y;
        // The ray always runs straight down from its origin and reaches only as far as the height
        // of TargetPosition allows. It sees only static bodies. Godot casts along TargetPosition
        // in any direction and hits any collision object in its mask.
        return Physics.FloorAt(GetTree(), g.Origin, g.Origin.Y, out y, out normal) && y >= lowest;
    }

    public bool IsColliding() => Cast(out _, out _);
    public Vector3 GetCollisionPoint() { var p = GlobalPosition; return Cast(out float y, out _) ? new Vector3(p.X, y, p.Z) : Vector3.Zero; }
    public Vector3 GetCollisionNormal() => Cast(out _, out var n) ? n : Vector3.Zero;
}

internal static class Physics
{
    internal const float Gravity = 9.8f;

    static IEnumerable<CollisionShape3D> ShapesOf<T>(SceneTree tree) where T : CollisionObject3D =>
        tree.bodies.OfType<T>().Where(b => !b.freed).SelectMany(b => b.Shapes);

    // The highest floor at (x, z) whose top is at or below maxY.
    internal static bool FloorAt(SceneTree tree, Vector3 p, float maxY, out float y, out Vector3 normal)
    {
        bool found = false;
        y = float.NegativeInfinity;
        normal = Vector3.Up;
        foreach (var shape in ShapesOf<StaticBody3D>(tree))
            if (Surface(shape, p, maxY, out float top, out var n) && top > y)
                (found, y, normal) = (true, top, n);
        return found;
    }

    static bool Surface(CollisionShape3D shape, Vector3 p, float maxY, out float top, out Vector3 normal)
    {
        var g = shape.GlobalTransform;
        var local = g.AffineInverse() * p;
        normal = g.Basis.Y.Normalized();
        top = 0;
        switch (shape.Shape)
        {
            case BoxShape3D box:
                var half = box.Size / 2;
                if (Math.Abs(local.X) > half.X || Math.Abs(local.Z) > half.Z) return false;
                top = (g * new Vector3(local.X, half.Y, local.Z)).Y;
                return top <= maxY;
            case ConcavePolygonShape3D mesh:
                float localMax = (g.AffineInverse() * new Vector3(p.X, maxY, p.Z)).Y;
                if (!mesh.FloorAt(local.X, local.Z, localMax, out float ly, out var ln)) return false;
                top = (g * new Vector3(local.X, ly, local.Z)).Y;
                normal = (g.Basis * ln).Normalized();
                return true;
        }
        return false;
    }

    // How far below the body's origin its lowest enabled shape reaches (negative below).
    internal static float Bottom(CollisionObject3D body)
    {
        float origin = body.GlobalPosition.Y, lowest = float.PositiveInfinity;
        foreach (var s in body.Shapes)
            lowest = Math.Min(lowest, s.Shape is SphereShape3D sphere
                ? s.GlobalPosition.Y - sphere.Radius * s.GlobalTransform.Basis.Scale.Y
                : Corners(s).Min(c => c.Y));
        return float.IsInfinity(lowest) ? 0 : lowest - origin;
    }

    static IEnumerable<Vector3> Corners(CollisionShape3D s)
    {
        var half = s.Shape is BoxShape3D box ? box.Size / 2 : Vector3.Zero;
        var g = s.GlobalTransform;
        for (int i = 0; i < 8; i++)
            yield return g * new Vector3((i & 1) == 0 ? -half.X : half.X, (i & 2) == 0 ? -half.Y : half.Y, (i & 4) == 0 ? -half.Z : half.Z);
    }

    static bool Overlap(CollisionShape3D a, CollisionShape3D b)
    {
        if (a.Shape is SphereShape3D && b.Shape is not SphereShape3D) (a, b) = (b, a);
        if (b.Shape is SphereShape3D sb)
        {
            float rb = sb.Radius * b.GlobalTransform.Basis.Scale.X;
            var centre = b.GlobalPosition;
            if (a.Shape is SphereShape3D sa) return a.GlobalPosition.DistanceTo(centre) <= sa.Radius * a.GlobalTransform.Basis.Scale.X + rb;
            if (a.Shape is not BoxShape3D box) return false;
            var g = a.GlobalTransform;
            var local = g.AffineInverse() * centre;
            var half = box.Size / 2;
            var closest = new Vector3(Math.Clamp(local.X, -half.X, half.X), Math.Clamp(local.Y, -half.Y, half.Y), Math.Clamp(local.Z, -half.Z, half.Z));
            return (g * closest).DistanceTo(centre) <= rb;
        }
        if (a.Shape is not BoxShape3D || b.Shape is not BoxShape3D) return false;
        var (ca, cb) = (Corners(a).ToList(), Corners(b).ToList());
        for (int axis = 0; axis < 3; axis++)
            if (ca.Max(c => c[axis]) < cb.Min(c => c[axis]) || cb.Max(c => c[axis]) < ca.Min(c => c[axis])) return false;
        return true;
    }

    static bool Touches(CollisionObject3D detector, CollisionObject3D body)
    {
        foreach (var mine in detector.Shapes)
            foreach (var theirs in body.Shapes)
                if (theirs.Shape is ConcavePolygonShape3D)
                {
                    var p = mine.GlobalPosition;
                    if (Surface(theirs, p, float.PositiveInfinity, out float top, out _) && detector.GlobalPosition.Y + Bottom(detector) <= top) return true;
                }
                else if (Overlap(mine, theirs)) return true;
        return false;
    }

    internal static void Step(SceneTree tree, float delta)
    {
        foreach (var body in tree.bodies.OfType<RigidBody3D>().ToList()) if (!body.freed) body.Integrate(delta);
        foreach (var detector in tree.bodies.Where(b => b is Area3D or RigidBody3D).ToList())
            foreach (var body in tree.bodies.Where(b => b is PhysicsBody3D && b != detector).ToList())
            {
                if (detector.freed || body.freed || detector.tree != tree || body.tree != tree) continue;
                // A body that stops touching is dropped without any signal, because no body_exited
                // is emitted. Rigid bodies also report entries without contact monitoring. Godot
                // emits body_exited, and for RigidBody3D it needs ContactMonitor and
                // MaxContactsReported set before body_entered fires.
                if (!Touches(detector, body)) detector.touching.Remove(body);
                else if (detector.touching.Add(body)) detector.EmitSignal("body_entered", body);
            }
    }
}
