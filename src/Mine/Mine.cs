/*
 * Moves a mine as a projectile and resolves its hits, with motion and hit results decided only on
 * the server. Each server physics tick adds gravity to velocity, turns the mine to face its travel
 * direction and moves it. OnHit stops the motion, pushes rigid bodies, damages an enemy or player
 * and marks the mine as spent. A "shoot" press removes an attached camera spring arm.
 */
using Godot;

public partial class Mine : Area3D
{
	private const float AMMOSPEED = 20.6f;
	public int damage { get; private set;}
	private Player shooter;
	[Export] private Explosion explosion;
	public Vector3 velocity = Vector3.Zero;
	public Vector3 startForce = Vector3.Zero;
	[Export] private Vector3 gravity = Vector3.Down * 6f;
	private bool targetHit;

	public Mine()
	{
		damage = 50;
	}
	public override void _Ready()
	{
		explosion = GetNode<Explosion>("Explosion");
	}
	public void SetShooter(Player player)
	{
		shooter = player;
	}
	public Player GetShooter()
	{
		return shooter;
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (Input.IsActionJustPressed("shoot"))
		{
			foreach (var child in GetChildren())
			{
				// Only the first spring arm child is removed, which ends spectating from the mine.
				if (child is CameraSpringArm3D spring)
				{
					GD.Print("Ammo Spec ended!");
					RemoveChild(spring);
					break;
				}
			}
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		if (Multiplayer.IsServer())
		{
			velocity += gravity * (float)delta;
			LookAt(Transform.Origin + velocity.Normalized(), Vector3.Up);
			// With velocity (0,-1,0) and delta 0.016, the mine moves 0.016 × 20.6 ≈ 0.33 units
			// down in one tick.
			GlobalPosition += velocity * (float)delta * AMMOSPEED;
		}
	}
	private void AddExplosion()
	{
		explosion.Visible = true;
	}
	public void OnHit(Node3D hitTarget)
	{
		if (!Multiplayer.IsServer())
		{
			return;
		}
		GD.Print("PAM! Hit target: " + hitTarget.Name);
		// Motion stops on every server hit, including hits after targetHit is already set.
		SetPhysicsProcess(false);
		if (targetHit)
		{
			return;
		}
		if (hitTarget is RigidBody3D body)
		{
			body.ApplyForce(velocity * 4);
		}
		else if (hitTarget is StaticBody3D)
		{
			GlobalRotation = Vector3.Up;
		}
		if (hitTarget is Enemy enemy)
		{
			enemy.Hit(this);
			targetHit = true;
		}
		if (hitTarget is Player player)
		{
			targetHit = true;
			// The shooter scores 2 only when Hit returns true and the victim is someone else.
			if(player.Hit(this) && shooter!=player)
			{
				shooter.AddScore(2);
			}
			AddExplosion();
		}
	}
}
