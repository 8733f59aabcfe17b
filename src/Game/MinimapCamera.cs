/*
 * Follows the node given to SetTarget at a fixed offset, but keeps the height the camera had at
 * _Ready.
 */
using Godot;

public partial class MinimapCamera : Camera3D
{
	Node3D target;
	Vector3 offset;
	float height;
	public override void _Ready()
	{
		height = GlobalPosition.Y;
	}

	public void SetTarget(Node3D cameraTarget, Vector3 offsetToTarget)
	{
		offset = offsetToTarget;
		target = cameraTarget;
	}

	public override void _Process(double delta)
	{
		// Until SetTarget is called, the camera stays where it is.
		if (target != null)
		{
			var newCameraPosition = target.GlobalPosition + offset;
			newCameraPosition.Y = height;
			GlobalPosition = newCameraPosition;
		}
	}
}
