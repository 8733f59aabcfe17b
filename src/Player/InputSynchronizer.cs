using Godot;

// The player's input, read on the peer that has authority over it and synced to the server.
public partial class InputSynchronizer : MultiplayerSynchronizer
{
	[Export] public float inputDirForward;
	[Export] public float inputDirRotation;
	[Export] public bool inputShoot;
	[Export] public bool inputThrowMine;
	[Export] public bool cannonRaise;
	[Export] public bool cannonLower;

	public override void _PhysicsProcess(double delta)
	{
		if (!IsMultiplayerAuthority())
		{
			return;
		}

		inputDirForward = Input.GetAxis("move_forward", "move_back");
		inputDirRotation = Input.GetAxis("move_left", "move_right");
		inputShoot = Input.IsActionJustPressed("shoot");
		inputThrowMine = Input.IsActionJustPressed("throw_mine");
		cannonRaise = Input.IsActionPressed("raise_cannon");
		cannonLower = Input.IsActionPressed("lower_cannon");
	}
}
