/*
 * Lets tests start and drive the game in process through a SceneTree returned by Program.Start.
 * Time passes only when Wait advances the tree. Input goes through the global Input singleton, and
 * console output is redirected into a buffer while the instance lives. Dispose undoes what
 * outlives the tree: held actions, the multiplayer peer and the console writer. Test parallelism
 * is switched off because input, mouse mode, audio buses and Console.Out are shared across the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Godot;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does (main scene, buses) and drives it: game time, input actions, output.
public sealed class TestGame : IDisposable
{
    public readonly SceneTree Tree = Program.Start();
    /// <summary>
    /// Actions still pressed, so Dispose can release them and they do not leak into the next test
    /// through the shared Input singleton.
    /// </summary>
    readonly HashSet<string> held = new();
    readonly StringWriter output = new();
    readonly TextWriter console = Console.Out;

    public TestGame() => Console.SetOut(output);

    public string Output => output.ToString();
    /// <summary>
    /// Returns null when the path is missing, which the tests use to assert that nodes were freed.
    /// </summary>
    public T Node<T>(string path) where T : class => Tree.Root.GetNodeOrNull<T>(path);
    public GameManager Manager => Node<GameManager>("GameManager");
    public MainMenu Menu => Node<MainMenu>("GameManager/MainMenu");
    public LocalNetwork Network => Node<LocalNetwork>("GameManager/LocalNetwork");
    public void Wait(double seconds) => Tree.Advance(seconds);

    public void Press(string action)
    {
        held.Add(action);
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = true });
        // One frame is advanced so the tree processes the event before the caller checks anything.
        Wait(SceneTree.FrameTime);
    }

    public void Release(string action)
    {
        held.Remove(action);
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = false });
        Wait(SceneTree.FrameTime);
    }

    public void Tap(string action)
    {
        Press(action);
        // A tap is a press and a release, each followed by one frame, so it takes two frames of
        // game time.
        Release(action);
    }

    // A solo game from the main menu with this map and tank (numbers from 1), run for a moment.
    public Game StartSolo(int map = 1, int tank = 1)
    {
        // The option buttons count from 0, so map 2 selects index 1.
        Node<OptionButton>("GameManager/MainMenu/MainMenuContainer/MapOptionsContainer/MapOptionButton").Selected = map - 1;
        Node<OptionButton>("GameManager/MainMenu/MainMenuContainer/TankOptionsContainer/TankOptionButton").Selected = tank - 1;
        Menu.StartSoloGame();
        // Half a second lets the game scene load and settle before it is returned.
        Wait(0.5);
        return Node<Game>("Game");
    }

    public double Bar(string path) => Node<Godot.Range>("Game/CanvasLayer/UIManager/" + path).Value;

    public void Dispose()
    {
        // Held actions are released first. The peer is then closed, ending any server or
        // connection this tree holds, and the console writer saved at construction is restored.
        foreach (var action in held) Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = false });
        Tree.Multiplayer.MultiplayerPeer.Close();
        Console.SetOut(console);
    }
}
