// Stand-in for Godot's 3D nodes (own code, not Godot's): Node3D transforms through parents, cameras,
// mesh instances, animation players with lengths, and audio players and buses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Godot;

public partial class Node3D : Node
{
    Transform3D local = Transform3D.Identity;
    bool visible = true;

    Transform3D ParentGlobal => GetParent() is Node3D p ? p.GlobalTransform : Transform3D.Identity;

    public Transform3D Transform { get { Check(); return local; } set { Check(); local = value; } }
    public Transform3D GlobalTransform
    {
        get => ParentGlobal * Transform;
        set => Transform = ParentGlobal.AffineInverse() * value;
    }
    public Basis Basis { get => Transform.Basis; set => Transform = new Transform3D(value, local.Origin); }
    public Vector3 Position { get => Transform.Origin; set => Transform = new Transform3D(local.Basis, value); }
    public Vector3 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set => Position = ParentGlobal.AffineInverse() * value;
    }
    public Vector3 Scale
    {
        get => Basis.Scale;
        set => Basis = Basis.FromEuler(Rotation) * Basis.FromScale(value);
    }
    public Vector3 Rotation
    {
        get => Basis.Orthonormalized().GetEuler();
        set => Basis = Basis.FromEuler(value) * Basis.FromScale(Scale);
    }
    public Vector3 RotationDegrees
    {
        get { var r = Rotation; return new Vector3(Mathf.RadToDeg(r.X), Mathf.RadToDeg(r.Y), Mathf.RadToDeg(r.Z)); }
        set => Rotation = new Vector3(Mathf.DegToRad(value.X), Mathf.DegToRad(value.Y), Mathf.DegToRad(value.Z));
    }
    public Vector3 GlobalRotation
    {
        get => GlobalTransform.Basis.Orthonormalized().GetEuler();
        set
        {
            var g = GlobalTransform;
            GlobalTransform = new Transform3D(Basis.FromEuler(value) * Basis.FromScale(g.Basis.Scale), g.Origin);
        }
    }

    public bool Visible { get => visible; set { Check(); visible = value; } }
    public void Show() => Visible = true;
    public void Hide() => Visible = false;
    public bool IsVisibleInTree() => Visible && (GetParent() is not Node3D p || p.IsVisibleInTree());

    public void RotateX(float angle) => Basis = new Basis(Vector3.Right, angle) * Basis;
    public void RotateY(float angle) => Basis = new Basis(Vector3.Up, angle) * Basis;

    public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        var g = GlobalTransform;
        var direction = target - g.Origin;
        if (direction.LengthSquared() < 1e-10f || direction.Normalized().Cross(up ?? Vector3.Up).LengthSquared() < 1e-10f)
        {
            GD.PrintErr("ERROR: LookAt: the target is at the node or straight along the up vector.");
            return;
        }
        GlobalTransform = new Transform3D(Basis.LookingAt(direction, up, useModelFront) * Basis.FromScale(g.Basis.Scale), g.Origin);
    }
}

public partial class Camera3D : Node3D { }

public partial class SpringArm3D : Node3D
{
    /// <summary>
    /// SpringLength is only stored in this stub, while Godot's SpringArm3D casts along its axis
    /// each physics frame and pulls its children in to the first hit.
    /// </summary>
    public float SpringLength { get; set; } = 1;
}

public partial class VisualInstance3D : Node3D
{
    public uint Layers { get; set; } = 1;
    /// <summary>
    /// This stub has no range check, unlike Godot, which reports an error for a layer number
    /// outside 1 to 20; here layer 0 shifts by -1, which C# masks to 31.
    /// </summary>
    public void SetLayerMaskValue(int layerNumber, bool value) =>
        Layers = value ? Layers | (1u << (layerNumber - 1)) : Layers & ~(1u << (layerNumber - 1));
}

public partial class GeometryInstance3D : VisualInstance3D { }

public partial class MeshInstance3D : GeometryInstance3D
{
    public Mesh Mesh { get; set; }
}

public partial class Animation : Resource
{
    public enum LoopModeEnum { None, Linear, Pingpong }
    public float Length { get; set; } = 1;
    public LoopModeEnum LoopMode { get; set; }
}

public partial class AnimationLibrary : Resource
{
    internal readonly Dictionary<string, Animation> animations = new();
    public Error AddAnimation(StringName name, Animation animation) { animations[name] = animation; return Error.Ok; }
}

public partial class AnimationMixer : Node
{
    internal readonly Dictionary<string, AnimationLibrary> libraries = new();
    public delegate void AnimationFinishedEventHandler(StringName animName);
    public event AnimationFinishedEventHandler AnimationFinished
    {
        add => On("animation_finished", value, true);
        remove => On("animation_finished", value, false);
    }
    public Error AddAnimationLibrary(StringName name, AnimationLibrary library) { libraries[name] = library; return Error.Ok; }

    internal Animation Find(string name) => libraries.Values.Select(l => l.animations.GetValueOrDefault(name)).FirstOrDefault(a => a != null);
}

public partial class AnimationPlayer : AnimationMixer
{
    Animation current;
    bool playing, backwards;
    public string CurrentAnimation { get; private set; } = "";
    public double CurrentAnimationPosition { get; private set; }
    public float SpeedScale { get; set; } = 1;

    /// <summary>
    /// customBlend and customSpeed are ignored in this stub, unlike Godot, where the custom speed
    /// multiplies the playback speed; here fromEnd alone decides the direction.
    /// </summary>
    public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1.0f, bool fromEnd = false)
    {
        Check();
        string n = name == null || name.IsEmpty ? CurrentAnimation : (string)name;
        var animation = Find(n);
        if (animation == null)
        {
            GD.PrintErr($"ERROR: Animation not found: \"{n}\".");
            return;
        }
        bool restart = !playing || n != CurrentAnimation || backwards != fromEnd;
        current = animation;
        CurrentAnimation = n;
        backwards = fromEnd;
        if (restart) CurrentAnimationPosition = fromEnd ? animation.Length : 0;
        playing = true;
    }

    public void PlayBackwards(StringName name = null, double customBlend = -1) => Play(name, customBlend, -1, true);
    public bool IsPlaying() => playing;

    internal override void EngineProcess(double delta)
    {
        if (!playing) return;
        CurrentAnimationPosition += (backwards ? -delta : delta) * SpeedScale;
        if (CurrentAnimationPosition >= 0 && CurrentAnimationPosition <= current.Length) return;
        // Pingpong wraps around like Linear in this stub, while Godot reverses direction at each
        // end.
        if (current.LoopMode != Animation.LoopModeEnum.None)
        {
            CurrentAnimationPosition = backwards ? CurrentAnimationPosition + current.Length : CurrentAnimationPosition - current.Length;
            return;
        }
        playing = false;
        CurrentAnimationPosition = backwards ? 0 : current.Length;
        EmitSignal("animation_finished", (StringName)CurrentAnimation);
    }
}

public partial class AudioStreamPlayer3D : Node3D
{
    public bool Playing { get; private set; }
    public float PitchScale { get; set; } = 1;
    /// <summary>
    /// fromPosition is ignored and Playing stays true until Stop, unlike Godot, which clears it and
    /// emits finished when a non-looping stream ends.
    /// </summary>
    public void Play(float fromPosition = 0) { Check(); Playing = true; }
    public void Stop() { Check(); Playing = false; }
}

public partial class AudioBusLayout : Resource
{
    internal readonly List<(string Name, float VolumeDb)> buses = new() { ("Master", 0) };

    // Reads the buses of a .tres bus layout: lines such as bus/1/name = &"Music" and bus/1/volume_db = -6.0.
    internal static AudioBusLayout Parse(IEnumerable<string> lines)
    {
        var layout = new AudioBusLayout();
        foreach (var line in lines.Where(l => l.StartsWith("bus/")))
        {
            var parts = line.Split('=', 2);
            var key = parts[0].Trim().Split('/');
            int index = int.Parse(key[1]);
            while (layout.buses.Count <= index) layout.buses.Add(("", 0));
            var value = parts[1].Trim();
            if (key[2] == "name") layout.buses[index] = (value.Trim('&', '"'), layout.buses[index].VolumeDb);
            if (key[2] == "volume_db") layout.buses[index] = (layout.buses[index].Name, float.Parse(value, CultureInfo.InvariantCulture));
        }
        return layout;
    }
}

public static class AudioServer
{
    static readonly List<(string Name, float VolumeDb)> buses = new() { ("Master", 0) };

    public static void SetBusLayout(AudioBusLayout busLayout)
    {
        buses.Clear();
        buses.AddRange(busLayout.buses);
    }

    public static int BusCount => buses.Count;
    public static int GetBusIndex(StringName busName) => buses.FindIndex(b => b.Name == busName);
    public static string GetBusName(int busIdx) => buses[busIdx].Name;
    public static float GetBusVolumeDb(int busIdx) => buses[busIdx].VolumeDb;
    public static void SetBusVolumeDb(int busIdx, float volumeDb) => buses[busIdx] = (buses[busIdx].Name, volumeDb);
}
