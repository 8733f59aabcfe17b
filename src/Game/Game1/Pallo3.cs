using Godot;

public partial class Pallo3 : RigidBody3D
{
	public void OnBodyHitEvent(Node hitTarget)
	{
		// The as-cast yields null for any body that isn't a Player, so other collisions do
		// nothing.
		var player = hitTarget as Player;
		if (player != null)
		{
			player.Die();
			var window = GetTree().Root.GetWindow();
			Vector2I vScale = window.ContentScaleSize;
			Vector2 vMiddle = vScale / 2;
			Label label = new()
			{
				Text = "LOL Kuolit!"
			};
			label.AddThemeFontSizeOverride("font_size", 20);
			GetTree().Root.AddChild(label);
			// Places the label's top-left corner, not its centre, 120 pixels above the middle of
			// the window's content area.
			label.Position = vMiddle - new Vector2(0, 120);
		}
	}
}
