using Godot;

public partial class Pallo3 : RigidBody3D
{
	public void OnBodyHitEvent(Node hitTarget)
	{
		var p = hitTarget as Player;
		if (p != null)
		{
			p.Die();
			var r = GetTree().Root.GetWindow();
			Vector2I vScale = r.ContentScaleSize;
			Vector2 vMiddle = vScale / 2;
			Label l = new()
			{
				Text = "LOL Kuolit!"
			};
			l.AddThemeFontSizeOverride("font_size", 20);
			GetTree().Root.AddChild(l);
			l.Position = vMiddle - new Vector2(0, 120);
		}
	}
}
