/*
 * Remembers the body's starting position and signals its death once it falls more than three units
 * below it.
 */
using Godot;

public partial class Pallo : RigidBody3D
{
	[Export]
	private Vector3 vector3;
	[Signal]
	public delegate void EnemyDiedEventHandler(string enemyName);
	public override void _Ready()
	{
		SetDeferred(PropertyName.vector3, GlobalPosition);
	}
	public override void _PhysicsProcess(double delta)
	{
		if ((vector3 - GlobalPosition).Y > 3)
		{
			EmitSignal(SignalName.EnemyDied, "Pallo");
			// Lowers the reference point to Y -100, so the signal repeats only if the body drops
			// below Y -103.
			vector3 = new Vector3(0, -100, 0);
		}
	}
}
