/*
 * Adds each frame's delta to a running time and shows it on a checkbox label as minutes, seconds
 * and centiseconds. GameFinished freezes the count, ticks the box and reveals an extra panel.
 */
using Godot;

public partial class SpeedRunClock : Control
{
    private double inGameTime = 0.0f;
    private bool stopped = false;
    private CheckBox clockCheckbox;

    public override void _Ready()
    {
        clockCheckbox = GetNode<CheckBox>("PanelContainer/VBoxContainer/CheckBox");
    }

    public void GameFinished(){
        stopped = true;
        clockCheckbox.ButtonPressed = true;
        GetNode<MarginContainer>("PanelContainer/VBoxContainer/MarginContainer").Show();
    }

    public override void _Process(double delta)
    {
        if(stopped){
            return;
        }
        inGameTime += delta;

        // For example, 75.37 s gives 01:15:37.
        var minutes = Mathf.Floor(inGameTime / 60);
        var seconds = Mathf.Floor(inGameTime % 60);
        var centiseconds = Mathf.Floor(inGameTime % 1 * 100);

        clockCheckbox.Text = $"{minutes:00}:{seconds:00}:{centiseconds:00}";
    }
}
