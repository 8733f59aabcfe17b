// The stand-in host: does the engine's part and no more. It loads the buses, puts the main scene under the
// root, runs the game loop and reads commands from standard input (see README) until quit, its end or
// GetTree().Quit().
using System;
using System.Globalization;
using System.Linq;
using Godot;

public static class Program
{
    public static int Main(string[] args)
    {
        OS.CmdlineArgs = args;
        var tree = Start();
        Console.WriteLine("3DTykkipeli on the stand-in. Commands: press ACTION | release ACTION | wait SECONDS | call NODE_PATH METHOD [ARGS...] | set NODE_PATH PROPERTY VALUE | show | quit");
        string line;
        while (!tree.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith('#')) continue;
            if (words[0] == "quit") break;
            try
            {
                Run(tree, words);
            }
            catch (Exception e)
            {
                GD.PrintErr("ERROR: ", e.GetType().Name, ": ", e.Message);
            }
        }
        return tree.ExitCode;
    }

    // A new scene tree with the buses loaded and the main scene under its root.
    public static SceneTree Start()
    {
        Scenes.Register();
        var tree = new SceneTree();
        AudioServer.SetBusLayout(GD.Load<AudioBusLayout>("res://default_bus_layout.tres"));
        tree.Root.AddChild(GD.Load<PackedScene>("res://src/Main.tscn").Instantiate());
        return tree;
    }

    static void Run(SceneTree tree, string[] words)
    {
        Node At(string path) => tree.Root.GetNodeOrNull(path) ?? throw new ArgumentException($"no node at {path}");
        switch (words[0])
        {
            case "press" or "release":
                Input.ParseInputEvent(new InputEventAction { Action = words[1], Pressed = words[0] == "press" });
                tree.Advance(SceneTree.FrameTime);
                break;
            case "wait":
                tree.Advance(double.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "call":
                Call(tree, At(words[1]), words[2], words.Skip(3).ToArray());
                tree.Advance(SceneTree.FrameTime);
                break;
            case "set":
                At(words[1]).Set(words[2], string.Join(' ', words.Skip(3)));
                tree.Advance(SceneTree.FrameTime);
                break;
            case "show":
                Show(tree);
                break;
            default:
                GD.PrintErr("Unknown command: ", words[0]);
                break;
        }
    }

    // What a connected button, slider or text field would call: a slider connected to the method moves
    // to the value (and so calls it); anything else is called directly.
    static void Call(SceneTree tree, Node target, string method, string[] args)
    {
        var slider = tree.Root.Subtree().OfType<Godot.Range>().FirstOrDefault(r =>
            r.Connections().Any(c => c.Signal == "value_changed" && c.Callable.Target == target && c.Callable.Method == method));
        if (slider != null && args.Length == 1)
            slider.Value = double.Parse(args[0], CultureInfo.InvariantCulture);
        else
            target.Call(method, args.Select(a => (Variant)a).ToArray());
    }

    // The stand-in's screen: each label, bar, slider, option and check box (hidden ones marked), each body,
    // the mouse, the pause and the buses.
    static void Show(SceneTree tree)
    {
        string Path(Node n) => n.GetPath().ToString()["/root/".Length..];
        string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
        foreach (var node in tree.Root.Subtree())
        {
            string text = node switch
            {
                Label l => $"\"{l.Text.Replace("\n", "\\n")}\"",
                Godot.Range r => $"{F(r.Value)} / {F(r.MaxValue)}",
                CheckBox b => $"[{(b.ButtonPressed ? "x" : " ")}] {b.Text}",
                OptionButton o => $"{o.Selected}: {o.Text}",
                CollisionObject3D b when b is not StaticBody3D => $"at {b.GlobalPosition}",
                _ => null,
            };
            bool hidden = node is CanvasItem c ? !c.IsVisibleInTree() : node is Node3D n && !n.IsVisibleInTree();
            if (text != null) Console.WriteLine($"{Path(node)}: {text}{(hidden ? " (hidden)" : "")}");
        }
        var buses = Enumerable.Range(0, AudioServer.BusCount).Select(i => $"{AudioServer.GetBusName(i)} {F(AudioServer.GetBusVolumeDb(i))} dB");
        Console.WriteLine($"mouse: {Input.MouseMode}, paused: {tree.Paused.ToString().ToLowerInvariant()}, buses: {string.Join(", ", buses)}");
    }
}
