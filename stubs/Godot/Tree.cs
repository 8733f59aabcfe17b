// Stand-in for Godot's scene tree (own code, not Godot's): nodes and paths, the lifecycle, the 60 Hz loop
// (input, process, physics, timers, deferred calls, queued frees), pause, timers and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot;

public partial class Node : GodotObject
{
    public enum InternalMode { Disabled, Front, Back }

    StringName name = "";
    Node parent;
    readonly List<Node> children = new();
    readonly Dictionary<string, Node> names = new();
    static int nameCounter;
    internal SceneTree tree;
    bool ready, queued, physicsProcessing = true;
    int authority = 1;

    public StringName Name
    {
        get { Check(); return name; }
        set
        {
            Check();
            if (parent == null) name = value;
            else
            {
                parent.names.Remove(name);
                parent.names[name = parent.UniqueName(value, this, true)] = this;
            }
        }
    }

    // A name no sibling has: the wanted one, else with a number (readable) or as @Name@number.
    string UniqueName(string wanted, Node child, bool readable)
    {
        if (string.IsNullOrEmpty(wanted)) wanted = child.GetType().Name;
        bool Free(string candidate) => !names.TryGetValue(candidate, out var other) || other == child;
        if (Free(wanted)) return wanted;
        string stem = wanted.TrimEnd("0123456789".ToCharArray());
        for (int i = 2; ; i++)
        {
            string candidate = readable ? stem + i : "@" + stem + "@" + ++nameCounter;
            if (Free(candidate)) return candidate;
        }
    }

    public virtual void _EnterTree() { }
    public virtual void _ExitTree() { }
    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _Input(InputEvent @event) { }
    public virtual void _UnhandledInput(InputEvent @event) { }
    internal virtual void EngineProcess(double delta) { }
    internal virtual void OnTreeChanged(bool entered) { }

    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        Check();
        // A node that already has a parent makes this throw; Godot instead prints an error and
        // leaves the node where it was.
        if (node.parent != null) throw new InvalidOperationException($"{node.name} already has a parent");
        node.name = UniqueName(node.name, node, forceReadableName);
        node.parent = this;
        children.Add(node);
        names[node.name] = node;
        if (tree != null)
        {
            node.Enter(tree);
            node.ReadyPass();
        }
    }

    void Enter(SceneTree t)
    {
        tree = t;
        OnTreeChanged(true);
        _EnterTree();
        foreach (var child in children.ToArray()) if (child.parent == this) child.Enter(t);
    }

    void ReadyPass()
    {
        foreach (var child in children.ToArray()) if (child.parent == this) child.ReadyPass();
        if (!ready && tree != null)
        {
            ready = true;
            _Ready();
        }
    }

    void Exit()
    {
        foreach (var child in children.ToArray()) child.Exit();
        _ExitTree();
        OnTreeChanged(false);
        tree = null;
    }

    public void RemoveChild(Node node)
    {
        Check();
        if (node.parent != this) return;
        if (tree != null) node.Exit();
        children.Remove(node);
        names.Remove(node.name);
        node.parent = null;
    }

    public override void Free()
    {
        if (freed) return;
        parent?.RemoveChild(this);
        foreach (var child in children.ToArray()) child.Free();
        base.Free();
    }

    public void QueueFree()
    {
        Check();
        if (queued) return;
        queued = true;
        (tree ?? SceneTree.Current).freeQueue.Add(this);
    }

    public bool IsQueuedForDeletion() { Check(); return queued; }
    public SceneTree GetTree() { Check(); return tree; }
    public Node GetParent() { Check(); return parent; }
    public T GetParent<T>() where T : class => (T)(object)GetParent();

    public Godot.Collections.Array<Node> GetChildren(bool includeInternal = false)
    {
        Check();
        var array = new Godot.Collections.Array<Node>();
        foreach (var child in children) array.Add(child);
        return array;
    }

    public Node GetNodeOrNull(NodePath path)
    {
        Check();
        string p = path;
        Node node = this;
        if (p.StartsWith('/'))
        {
            if (tree == null) return null;
            node = tree.Root;
            p = p.TrimStart('/');
            if (p == "root" || p.StartsWith("root/")) p = p.Length > 4 ? p[5..] : "";
        }
        foreach (var part in p.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            node = part switch
            {
                "." => node,
                ".." => node.parent,
                _ => node.names.GetValueOrDefault(part),
            };
            if (node == null) return null;
        }
        return node;
    }

    public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

    public Node GetNode(NodePath path)
    {
        var node = GetNodeOrNull(path);
        if (node == null) GD.PrintErr($"ERROR: Node not found: \"{path}\" (relative to \"{GetPath()}\").");
        return node;
    }

    public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

    public NodePath GetPath() => parent == null ? "/" + name : parent.GetPath() + "/" + name;

    public Viewport GetViewport()
    {
        Check();
        for (var n = this; n != null; n = n.parent) if (n is Viewport v) return v;
        return null;
    }

    public Window GetWindow() => GetViewport() as Window;

    public void SetPhysicsProcess(bool enable) { Check(); physicsProcessing = enable; }
    internal bool PhysicsProcessing => physicsProcessing;

    public MultiplayerApi Multiplayer => GetTree()?.Multiplayer;

    public void SetMultiplayerAuthority(int id, bool recursive = true)
    {
        Check();
        authority = id;
        if (recursive) foreach (var child in children) child.SetMultiplayerAuthority(id);
    }

    public int GetMultiplayerAuthority() => authority;
    public bool IsMultiplayerAuthority() => Multiplayer.GetUniqueId() == authority;

    // Nothing is sent: the call runs here when its [Rpc] says CallLocal.
    public Error Rpc(StringName method, params Variant[] args)
    {
        Check();
        var m = FindMethod(method, args.Length);
        if (m?.GetCustomAttribute<RpcAttribute>() is not { } rpc) return Error.Failed;
        if (rpc.CallLocal) Invoke(m, this, args);
        return Error.Ok;
    }

    internal IEnumerable<Node> Subtree()
    {
        yield return this;
        foreach (var child in children.ToArray())
            foreach (var n in child.Subtree()) yield return n;
    }

    public override string ToString() => freed ? "<Freed Object>" : $"{name}:<{GetType().Name}>";
}

public partial class Viewport : Node
{
    internal bool inputHandled;
    public void SetInputAsHandled() => inputHandled = true;
}

public partial class Window : Viewport
{
    public Vector2I ContentScaleSize { get; set; } = new Vector2I(1152, 648);
}

public partial class CanvasLayer : Node
{
    public bool Visible { get; set; } = true;
}

public partial class MainLoop : GodotObject { }

public partial class SceneTree : MainLoop
{
    /// <summary>
    /// Each frame here advances exactly 1/60 s and runs one physics step, and _Process and
    /// _PhysicsProcess both get that same delta; in Godot the process delta follows real elapsed
    /// time, and a frame can run zero or several physics steps.
    /// </summary>
    public const double FrameTime = 1.0 / 60;
    internal static readonly Queue<InputEvent> Events = new();
    // The tree running a frame now, or the newest: it takes deferred calls of objects outside a tree.
    internal static SceneTree Current;
    internal readonly Queue<Action> deferred = new();
    internal readonly List<Node> freeQueue = new();
    readonly List<SceneTreeTimer> timers = new();
    internal readonly HashSet<CollisionObject3D> bodies = new();

    public Window Root { get; }
    public bool Paused { get; set; }
    public MultiplayerApi Multiplayer { get; } = new();
    internal bool QuitRequested { get; private set; }
    internal int ExitCode { get; private set; }

    public SceneTree()
    {
        Root = new Window { Name = "root" };
        Root.tree = Current = this;
    }

    public void Quit(int exitCode = -1)
    {
        QuitRequested = true;
        ExitCode = Math.Max(exitCode, 0);
    }

    public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
    {
        var timer = new SceneTreeTimer { TimeLeft = timeSec, processAlways = processAlways };
        timers.Add(timer);
        return timer;
    }

    // Runs the game for this much game time, a frame at a time.
    public void Advance(double seconds)
    {
        for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / FrameTime)); i < n && !QuitRequested; i++) Frame();
    }

    internal void Frame()
    {
        const double delta = FrameTime;
        Current = this;
        Engine.Tick(delta);
        Multiplayer.Poll();
        var nodes = Root.Subtree().ToList();
        bool Alive(Node n) => !n.freed && n.tree == this;
        while (Events.Count > 0)
        {
            var e = Events.Dequeue();
            // Pause drops queued input, and below it skips _Process and physics for every node,
            // because no node's process mode is looked at; in Godot, nodes whose process mode is
            // Always or WhenPaused keep getting input and processing while paused.
            if (Paused) continue;
            Root.inputHandled = false;
            // _Input reaches each live node in tree order and is not stopped by SetInputAsHandled,
            // which only ends the _UnhandledInput pass; Godot sends _input from the last node
            // toward the root and stops at the first node that marks it handled.
            foreach (var n in nodes.Where(Alive)) n._Input(e);
            for (int i = nodes.Count - 1; i >= 0 && !Root.inputHandled; i--)
                if (Alive(nodes[i])) nodes[i]._UnhandledInput(e);
        }
        if (!Paused)
        {
            foreach (var n in nodes) if (Alive(n)) n._Process(delta);
            foreach (var n in nodes) if (Alive(n)) n.EngineProcess(delta);
            // Here _Process runs before _PhysicsProcess within a frame, whereas Godot runs a
            // frame's physics steps first.
            foreach (var n in Root.Subtree().ToList()) if (Alive(n) && n.PhysicsProcessing) n._PhysicsProcess(delta);
            Physics.Step(this, (float)delta);
        }
        foreach (var timer in timers.ToArray())
            if (timer.processAlways || !Paused)
            {
                timer.TimeLeft -= delta;
                if (timer.TimeLeft > 1e-9) continue;
                timers.Remove(timer);
                timer.EmitSignal("timeout");
            }
        for (int guard = 0; deferred.Count > 0 && guard < 10000; guard++) deferred.Dequeue()();
        while (freeQueue.Count > 0) // a node queued while others are freed goes in the same flush
        {
            var n = freeQueue[0];
            freeQueue.RemoveAt(0);
            n.Free();
        }
    }
}

public partial class SceneTreeTimer : RefCounted
{
    internal bool processAlways;
    public double TimeLeft { get; set; }
    public event Action Timeout { add => On("timeout", value, true); remove => On("timeout", value, false); }
}

public partial class Timer : Node
{
    public double WaitTime { get; set; } = 1;
    public bool OneShot { get; set; }
    double timeLeft;
    bool running;

    public event Action Timeout { add => On("timeout", value, true); remove => On("timeout", value, false); }

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        timeLeft = WaitTime;
        running = true;
    }


    internal override void EngineProcess(double delta)
    {
        if (!running) return;
        timeLeft -= delta;
        if (timeLeft > 1e-9) return;
        if (OneShot) running = false;
        else timeLeft += WaitTime;
        EmitSignal("timeout");
    }
}

public partial class PackedScene : Resource
{
    // The scene table: a builder for each res:// scene path (stands in for the .tscn files).
    internal static readonly Dictionary<string, Func<Node>> Table = new();
    internal Func<Node> builder;

    public Node Instantiate() => builder();
    public T Instantiate<T>() where T : class => (T)(object)builder();
}

public static class ResourceLoader
{
    public enum CacheMode { Ignore, Reuse, Replace, IgnoreDeep, ReplaceDeep }
    static readonly Dictionary<string, Resource> cache = new();

    public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class =>
        (T)(object)Load(path, typeHint, cacheMode);

    public static Resource Load(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse)
    {
        if (cacheMode == CacheMode.Reuse && cache.TryGetValue(path, out var cached)) return cached;
        Resource resource;
        if (PackedScene.Table.TryGetValue(path, out var builder)) resource = new PackedScene { builder = builder };
        else if (path.EndsWith(".tres") && File.Exists(ProjectSettings.GlobalizePath(path)))
            resource = AudioBusLayout.Parse(File.ReadAllLines(ProjectSettings.GlobalizePath(path)));
        else
        {
            GD.PrintErr($"ERROR: Cannot load resource \"{path}\".");
            return null;
        }
        return cache[path] = resource;
    }
}

public static class ProjectSettings
{
    // The project's folder: the nearest folder above the program or the working folder that holds project.godot.
    static readonly string root = new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }
        .SelectMany(d => { var list = new List<string>(); for (var i = new DirectoryInfo(d); i != null; i = i.Parent) list.Add(i.FullName); return list; })
        .FirstOrDefault(d => File.Exists(Path.Combine(d, "project.godot"))) ?? Directory.GetCurrentDirectory();

    public static string GlobalizePath(string path) => path.StartsWith("res://") ? Path.Combine(root, path[6..]) : path;
}
