using Godot;

// The third-person camera arm that a tank carries under CameraOrigin and hands to its flying shell.
public partial class CameraSpringArm3D : SpringArm3D
{
	const float mouseSensitivity = 0.005f;
	const float minPitch = -80f;
	const float maxPitch = 30f;

	public override void _Ready()
	{
		Input.MouseMode = Input.MouseModeEnum.Captured;
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (@event is InputEventMouseMotion motion && Input.MouseMode == Input.MouseModeEnum.Captured)
		{
			Vector3 rotation = Rotation;
			rotation.Y -= motion.Relative.X * mouseSensitivity;
			rotation.X = Mathf.Clamp(rotation.X - motion.Relative.Y * mouseSensitivity, Mathf.DegToRad(minPitch), Mathf.DegToRad(maxPitch));
			Rotation = rotation;
		}
	}
}
