/*
 * Moves a tank-like physics body: in each physics frame it falls under gravity while airborne and,
 * while on the floor, tilts its "Tankki" model and body collision shape toward the floor normal
 * from its ray cast. It frees itself once it drops below Y = -200. The Hit overloads subtract an
 * ammo's or a mine's damage, clamp hit points at zero, and emit EnemyDied before EnemyHit. Cannon
 * shots are limited by a flag that a five-second timer clears.
 */
using Godot;
using Godot.Collections;

public partial class Enemy : CharacterBody3D
{
	[Signal]
	public delegate void EnemyHitEventHandler(string enemyName, double damage);

	[Signal]
	public delegate void EnemyDiedEventHandler(string enemyName);

	const int forwardSpeed = 20;
	const float rotationSpeed = 0.03f;
	const int FallSpeed = 700;

	Vector3 velocity = Vector3.Zero;

	Node3D forwardDirNode;

	MeshInstance3D cannon;
	Node3D ammoStart;

	RayCast3D rayCast3D;

	bool ShootCooldownOn = false;

	PackedScene ammoScene;

	[Export]
	private int currentHp = 100;

	public override void _Ready()
	{
		forwardDirNode = GetNode<Node3D>("Tankki/ForwardDir");
		cannon = GetNode<MeshInstance3D>("Tankki/Cannon");
		rayCast3D = GetNode<RayCast3D>("RayCast3D");
	}

	public override void _Process(double delta)
	{
		if (GlobalPosition.Y < -200) // Too low
		{
			QueueFree();
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		// Velocity is rebuilt from zero each frame, so fall speed does not build up. At 60 fps
		// (delta ≈ 0.0167) Y is about -11.7 in every airborne frame.
		velocity = Vector3.Zero;

		if (IsOnFloor())
			AlignToFloor(rayCast3D.GetCollisionNormal());

		// Gravity
		if (!IsOnFloor())
			velocity.Y -= FallSpeed * (float)delta;

		// Apply velocity
		Velocity = velocity;
		MoveAndSlide();
	}

	public double GetHealth()
	{
		return currentHp;
	}

	public void AlignToFloor(Vector3 collisionNormal)
	{
		if (collisionNormal == Vector3.Zero)
			return;

		Transform3D globalTransform;

		globalTransform = GetNode<Node3D>("Tankki").GlobalTransform;
		globalTransform.Basis.Y = collisionNormal;
		// X is taken from -Z crossed with the normal, which keeps the heading while Y becomes the
		// floor normal. Orthonormalizing then makes the basis consistent.
		globalTransform.Basis.X = -globalTransform.Basis.Z.Cross(collisionNormal);
		globalTransform.Basis = globalTransform.Basis.Orthonormalized();
		// Blending 30% toward the target on each frame eases the tilt instead of snapping to it.
		GetNode<Node3D>("Tankki").GlobalTransform = GetNode<Node3D>("Tankki").GlobalTransform.InterpolateWith(globalTransform, 0.3f);

		globalTransform = GetNode<Node3D>("CollisionShapeBody").GlobalTransform;
		globalTransform.Basis.Y = collisionNormal;
		globalTransform.Basis.X = -globalTransform.Basis.Z.Cross(collisionNormal);
		globalTransform.Basis = globalTransform.Basis.Orthonormalized();
		GetNode<Node3D>("CollisionShapeBody").GlobalTransform = GetNode<Node3D>("CollisionShapeBody").GlobalTransform.InterpolateWith(globalTransform, 0.3f);
	}

	private void ShootWithCannon()
	{
		if (!ShootCooldownOn) // If you can shoot
		{
			GD.Print("Pew!");

			Vector3 targetDirection = ammoStart.GlobalPosition - cannon.GlobalPosition;

			Ammo ammo = ammoScene.Instantiate() as Ammo;
			ammo.velocity = targetDirection.Normalized() * 10f;

			ShootCooldownOn = true;

			GetTree().Root.AddChild(ammo);
			ammo.GlobalPosition = ammoStart.GlobalPosition;

			// The shell is freed after 20 seconds, and the cooldown clears after 5 seconds, so at
			// most one shot is fired per 5 seconds.
			GetTree().CreateTimer(20).Timeout += ammo.QueueFree; 
			GetTree().CreateTimer(5).Timeout += ResetShootCooldown;

			GetViewport().SetInputAsHandled();
		}
	}

	public void Hit(Ammo ammo)
	{
		currentHp -= ammo.damage;

		if (currentHp <= 0)
		{
			currentHp = 0;
			GD.Print("Enemy dead!");
			GetNode<CollisionShape3D>("CollisionShapeBody").Disabled = true;

			EmitSignal(SignalName.EnemyDied, Name);
		}

		// This fires even after death and carries the remaining hit points (0 once dead), not the
		// damage dealt.
		EmitSignal(SignalName.EnemyHit, Name, currentHp);
	}

	public void Hit(Mine mine)
	{
		currentHp -= mine.damage;

		if (currentHp <= 0)
		{
			currentHp = 0;
			GD.Print("Enemy dead!");

			EmitSignal(SignalName.EnemyDied, Name);
		}

		EmitSignal(SignalName.EnemyHit, Name, currentHp);
	}

	private void ResetShootCooldown()
	{
		ShootCooldownOn = false;
	}
}
