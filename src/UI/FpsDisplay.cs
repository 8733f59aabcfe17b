/*
 * Each frame writes the engine's measured frame rate, rounded to a whole number, into the child
 * label.
 */
using Godot;
using System;

public partial class FpsDisplay : Control
{
    private Label fpsLabel;

    public override void _Ready()
    {
        fpsLabel = GetNode<Label>("FpsLabel");
    }

    public override void _Process(double delta)
    {
        var fps = Engine.GetFramesPerSecond();
        fpsLabel.Text = "FPS: " + Math.Round(fps);
    }
}
