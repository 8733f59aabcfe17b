// Stand-in for Godot's UI and input (own code, not Godot's): controls with visibility, focus and theme
// overrides, labels, ranges, buttons, containers, gradients, style boxes, input actions and events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public partial class CanvasItem : Node
{
    bool visible = true;
    public bool Visible { get => visible; set { Check(); visible = value; } }
    public void Show() => Visible = true;
    public void Hide() => Visible = false;
    public bool IsVisibleInTree() => Visible && GetParent() switch
    {
        CanvasItem item => item.IsVisibleInTree(),
        CanvasLayer layer => layer.Visible,
        _ => true,
    };
}

public partial class Control : CanvasItem
{
    readonly Dictionary<string, object> overrides = new();
    public Vector2 Position { get; set; }

    /// <summary>
    /// This is empty in this stub, while Godot gives the control keyboard focus.
    /// </summary>
    public void GrabFocus() { }
    public void AcceptEvent() => GetViewport()?.SetInputAsHandled();
    public void AddThemeFontSizeOverride(StringName name, int fontSize) => overrides["theme_override_font_sizes/" + name] = fontSize;
    public void AddThemeStyleboxOverride(StringName name, StyleBox stylebox) => overrides["theme_override_styles/" + name] = stylebox;

    internal override bool TryGetBuiltin(string name, out object value) => overrides.TryGetValue(name, out value);
}


public partial class Label : Control { public string Text { get; set; } = ""; }

public partial class Range : Control
{
    double value;
    public double MinValue { get; set; }
    public double MaxValue { get; set; } = 100;
    public double Value
    {
        get => value;
        set
        {
            // The value is only clamped here, while Godot also rounds it to the range's Step, so
            // values between steps can appear in this stub.
            var clamped = Math.Clamp(value, MinValue, Math.Max(MinValue, MaxValue));
            if (clamped == this.value) return;
            this.value = clamped;
            EmitSignal("value_changed", clamped);
        }
    }
}

public partial class ProgressBar : Range { }
public partial class Slider : Range { }
public partial class HSlider : Slider { }

public partial class BaseButton : Control
{
    public bool ButtonPressed { get; set; }
}

public partial class Button : BaseButton { public string Text { get; set; } = ""; }
public partial class CheckBox : Button { }

public partial class OptionButton : Button
{
    readonly List<string> items = new();
    int selected = -1;
    public int Selected { get => selected; set => Select(value); }
    public void AddItem(string label, int id = -1)
    {
        items.Add(label);
        if (selected < 0) Select(0);
    }
    public void Select(int idx)
    {
        selected = Math.Clamp(idx, -1, items.Count - 1);
        Text = selected < 0 ? "" : items[selected];
    }
}

public partial class Container : Control { }
public partial class BoxContainer : Container { }
public partial class VBoxContainer : BoxContainer { }
public partial class HBoxContainer : BoxContainer { }
public partial class GridContainer : Container { }
public partial class PanelContainer : Container { }
public partial class MarginContainer : Container { }

public partial class StyleBox : Resource { }
public partial class StyleBoxFlat : StyleBox { public Color BgColor { get; set; } = new Color(0.6f, 0.6f, 0.6f); }

public partial class Gradient : Resource
{
    public float[] Offsets { get; set; } = { 0, 1 };
    public Color[] Colors { get; set; } = { new Color(0, 0, 0), new Color(1, 1, 1) };

    // The colour at this offset, linear between the points around it.
    public Color Sample(float offset)
    {
        var points = Offsets.Zip(Colors).OrderBy(p => p.First).ToArray();
        if (offset <= points[0].First) return points[0].Second;
        for (int i = 1; i < points.Length; i++)
            if (offset <= points[i].First)
                return points[i - 1].Second.Lerp(points[i].Second, (offset - points[i - 1].First) / (points[i].First - points[i - 1].First));
        return points[^1].Second;
    }
}

public partial class InputEvent : Resource
{
    /// <summary>
    /// Only InputEventAction matches in this stub, and allowEcho and exactMatch are ignored, while
    /// Godot also matches key, mouse and joypad events bound to the action in the InputMap.
    /// </summary>
    public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) =>
        this is InputEventAction a && a.Action == action && a.Pressed;
}

public partial class InputEventAction : InputEvent
{
    public StringName Action { get; set; } = "";
    public bool Pressed { get; set; }
}

public partial class InputEventMouseMotion : InputEvent
{
    public Vector2 Relative { get; set; }
}

public static partial class Input
{
    public enum MouseModeEnum { Visible, Hidden, Captured, Confined, ConfinedHidden }
    public static MouseModeEnum MouseMode { get; set; }

    // Each action: held or not, and the frame in which it was last pressed and released.
    static readonly Dictionary<string, (bool Held, ulong PressedFrame, ulong ReleasedFrame)> actions = new();

    static (bool Held, ulong PressedFrame, ulong ReleasedFrame) State(string action) =>
        actions.TryGetValue(action, out var s) ? s : (false, 0, 0);

    public static bool IsActionPressed(StringName action, bool exactMatch = false) => State(action).Held;
    public static bool IsActionJustPressed(StringName action, bool exactMatch = false) => State(action) is { Held: true } s && s.PressedFrame == Engine.Frames;
    public static bool IsActionJustReleased(StringName action, bool exactMatch = false) => State(action) is { Held: false } s && s.ReleasedFrame == Engine.Frames;
    /// <summary>
    /// This gives only -1, 0 or 1 here, while Godot subtracts the actions' strengths, which can be
    /// fractions for analog input.
    /// </summary>
    public static float GetAxis(StringName negativeAction, StringName positiveAction) =>
        (IsActionPressed(positiveAction) ? 1 : 0) - (IsActionPressed(negativeAction) ? 1 : 0);

    // The action's state changes for the next frame, and the event goes to the nodes then.
    public static void ParseInputEvent(InputEvent @event)
    {
        if (@event is InputEventAction a)
        {
            var s = State(a.Action);
            if (a.Pressed && !s.Held) s = (true, Engine.Frames + 1, s.ReleasedFrame);
            if (!a.Pressed && s.Held) s = (false, s.PressedFrame, Engine.Frames + 1);
            actions[a.Action] = s;
        }
        SceneTree.Events.Enqueue(@event);
    }
}
