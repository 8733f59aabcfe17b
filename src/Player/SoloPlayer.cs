/*
 * Drives a player tank: each physics frame reads input to pitch the cannon, changes a signed speed
 * while spending fuel, steers by turning a forward vector, tilts to the floor and moves with
 * gravity. When fuel runs out it spawns a refuel scene, and ReFuelFinished refills the tank when
 * that scene is done. Shooting spawns an ammo scene, moves the camera arm onto the ammo until its
 * spectating event hands the camera back, and blocks further shots for 3 seconds. Die stops
 * physics updates only.
 */
using Godot;
using System;

/// <summary>
/// A player controlled tank.
/// </summary>
public partial class SoloPlayer : CharacterBody3D
{
	[Export] public float speed = 0.0f;
	[Export] public float maxSpeed = 20.0f;
	/// <summary>
	/// Kept as a field so Y can build up while falling across frames; X and Z are rewritten every
	/// frame.
	/// </summary>
	private Vector3 velocity = Vector3.Zero;
	[Export] public float currentFuel = 100.0f;
	[Export] public float maxFuel = 100.0f;
	/// <summary>
	/// Fuel units per second, drained only while forward or back is held; a full 100 lasts 10
	/// seconds of throttle.
	/// </summary>
	private float fuelConsumption = 10.0f;
	private const float rotationSpeed = 0.03f;
	private const int FallSpeed = 60;
	private const float acceleration = 0.1f;
	public Node3D forwardDirNode;
	private MeshInstance3D cannon;
	private Node3D ammoStart;
	private RayCast3D rayCast3D;
	private bool ShootCooldownOn = false;
	private PackedScene ammoScene;
	private CameraSpringArm3D cameraSpringArm3D;
	private Node3D playerCameraOrigin;
	private Game game;
	private bool dead = false;
	private AnimationPlayer animationPlayer;
	private PackedScene tankkiUkkoScene;
	private TankkiUkko tankkiUkko;
	private AudioStreamPlayer3D drivingSoundPlayer;
	private AudioStreamPlayer3D startSoundPlayer;
	
	public override void _Ready()
	{
		forwardDirNode = GetNode<Node3D>("Tankki/ForwardDir");
		cannon = GetNode<MeshInstance3D>("Tankki/Cannon");
		rayCast3D = GetNode<RayCast3D>("RayCast3D");
		ammoStart = GetNode<Node3D>("Tankki/Cannon/AmmoStart");
		ammoScene = ResourceLoader.Load<PackedScene>("res://src/Ammo/BasicAmmo.tscn", null, ResourceLoader.CacheMode.Reuse);
		cameraSpringArm3D = GetNode<CameraSpringArm3D>("CameraOrigin/CameraSpringArm3D");
		playerCameraOrigin = GetNode<Node3D>("CameraOrigin");
		animationPlayer = GetNode<AnimationPlayer>("Tankki/AnimationPlayer");
		tankkiUkkoScene = ResourceLoader.Load<PackedScene>("res://src/Refuel/TankkiUkko.tscn", null, ResourceLoader.CacheMode.Reuse);
		drivingSoundPlayer = GetNode<AudioStreamPlayer3D>("DrivingSoundPlayer");
		startSoundPlayer = GetNode<AudioStreamPlayer3D>("StartSoundPlayer");
		startSoundPlayer.Play();
	}
	
	public override void _Process(double delta)
    {
	    //fuel decreasing happens in physics process
	    if (Input.IsActionJustPressed("shoot"))
	    {
		    ShootWithCannon();
	    }
	}

    public override void _ExitTree()
    {
		tankkiUkko?.QueueFree();
		
        base._ExitTree();
    }

    public override void _PhysicsProcess(double delta)
	{
		if (dead) {return;}
		float cannonRotation = 0.0F;
		// The cannon pitches one degree per physics frame within about 0 to -90 degrees, checked
		// against the angle before the step.
		if (Input.IsActionJustReleased("raise_cannon") || Input.IsActionPressed("raise_cannon"))
		{
			if (cannon.RotationDegrees.X < 0.0F)
			{
				cannonRotation += Mathf.DegToRad(1.0F);
			}
		}
		if (Input.IsActionJustReleased("lower_cannon") || Input.IsActionPressed("lower_cannon"))
		{
			if (cannon.RotationDegrees.X > -90.0F)
			{
				cannonRotation -= Mathf.DegToRad(1.0F);
			}
		}
		cannon.RotateX(cannonRotation);
		
		float directionZ = Input.GetAxis("move_forward", "move_back");
		float directionX = Input.GetAxis("move_left", "move_right");

		if (Math.Abs(directionZ) > 0.1)
		{
			if (currentFuel > 0.5f)
			{
				// A second step is added when speed has the same sign as directionZ, which means
				// the input opposes the motion. At speed 5, pressing back (directionZ 1) gives 4.9
				// and then 4.8, while pressing forward gives only 5.1.
				speed += -directionZ * acceleration;
				if (Math.Sign(speed) == Math.Sign(directionZ))
				{
					speed += -directionZ * acceleration;
				}
			
				speed = Math.Min(speed, maxSpeed);
				speed = Math.Max(speed, -maxSpeed);	
			}
			else
			{
				// Without fuel the tank coasts down by 0.15 per frame, and speeds under 0.2 snap
				// to 0. At speed 0.1, the step gives -0.05, which then snaps to 0.
				speed += -Math.Sign(speed)* acceleration * 1.5f;
				
				if (Math.Abs(speed) < 0.2)
				{
					speed = 0.0f;
				}
			}

			// Fuel drains whenever throttle is held, even with an empty tank, but never drops
			// below 0.
			currentFuel -= fuelConsumption * (float)delta;
			currentFuel = Math.Max(currentFuel, 0.0f);
			if (Math.Abs(speed) > 2.0f)
			{
				// Below speed 2 the animation is left as it is; from 2 to 8 it plays at half rate,
				// and at 8 or more at full rate.
				animationPlayer.SpeedScale = Math.Abs(speed) < 8.0f ? 0.5f : 1.0f;
				
				if (speed < 0)
				{
					animationPlayer.PlayBackwards("TankForward");	
				}
				else
				{
					animationPlayer.Play("TankForward");
				}				
			}
		}
		else
		{
			speed += -Math.Sign(speed)* acceleration * 1.5f;
			if (Math.Abs(speed) < 0.2)
			{
				speed = 0.0f;
			}

			if (Math.Abs(speed) > 2.0f)
			{
				animationPlayer.SpeedScale = Math.Abs(speed) < 8.0f ? 0.5f : 1.0f;
				
				if (speed < 0)
				{
					animationPlayer.PlayBackwards("TankForward");	
				}
				else
				{
					animationPlayer.Play("TankForward");
				}				
			}
		}
		
		// The start sound is also replayed after refuelling, so this restarts the driving loop
		// that FuelRefillLogic stops.
		if (startSoundPlayer.Playing == true && drivingSoundPlayer.Playing == false)
		{
			drivingSoundPlayer.Play();
		}

		// Pitch runs from 0.5 at rest to 1.5 at maxSpeed; a speed of 10 gives 1.0.
		drivingSoundPlayer.PitchScale = (Math.Abs(speed) / maxSpeed) + 0.5f;
		
		FuelRefillLogic((float)delta);
		
		// Heading is the global offset from Tankki to its ForwardDir child, turned by 0.03 radians
		// per frame at full steering.
		var forwardDirection = forwardDirNode.GlobalPosition - forwardDirNode.GetParent<Node3D>().GlobalPosition;
		
		Vector3 Direction = forwardDirection.Rotated(Vector3.Up, -rotationSpeed * directionX);
		
		// The visual and collision nodes get the same heading so they stay in step before
		// AlignToFloor tilts both.
		GetNode<Node3D>("Tankki").Basis = Basis.LookingAt(Direction);
		GetNode<Node3D>("CollisionShapeBody").Basis = Basis.LookingAt(Direction);
		if (IsOnFloor())
		{
			AlignToFloor(rayCast3D.GetCollisionNormal());
			velocity.Y = 0;
		}

		Direction = Direction.Normalized();

		if (Direction != Vector3.Zero)
		{
			Direction = Direction.Normalized();
		}

		velocity.X = Direction.X * speed;
		velocity.Z = Direction.Z * speed;
        
		if (!IsOnFloor())
		{
			velocity.Y -= FallSpeed * (float)delta;
		}
		
		Velocity = velocity;
        MoveAndSlide();
	}

	private void FuelRefillLogic(float delta)
	{
		// The null check means only one refuel scene exists at a time; it is placed at fixed world
		// coordinates under the root.
		if (currentFuel < 0.5f && tankkiUkko == null)
		{
			tankkiUkko = (TankkiUkko) tankkiUkkoScene.Instantiate();
			tankkiUkko.soloPlayerOwner = this;
			GetTree().Root.AddChild(tankkiUkko);
			tankkiUkko.GlobalPosition = new Vector3(70.0f, 10.0f, 70.0f);
			drivingSoundPlayer.Stop();
		}
		
		currentFuel = Math.Min(currentFuel, maxFuel);
	}

	/// <summary>
	/// The animation name is ignored. This refills the tank, frees the refuel scene and replays the
	/// start sound.
	/// </summary>
	public void ReFuelFinished(StringName animationName)
	{
		currentFuel = maxFuel;
		tankkiUkko.QueueFree();
		tankkiUkko = null;
		startSoundPlayer.Play();
	}

	public void SetGameObject(Game gameObject)
	{
		game = gameObject;
	}
	
	/// <summary>
	/// Builds a target basis with up equal to the floor normal and right from forward crossed with
	/// it, then moves 30% of the way there per call, so tilting smooths over several frames. A zero
	/// normal skips the call.
	/// </summary>
	public void AlignToFloor(Vector3 collisionNormal)
	{
		if (collisionNormal == Vector3.Zero) { return; }

		Transform3D globalTrans = GetNode<Node3D>("Tankki").GlobalTransform;

		globalTrans.Basis.Y = collisionNormal;
		globalTrans.Basis.X = -globalTrans.Basis.Z.Cross(collisionNormal);

		//keeping the transform square to prevent glitching
		globalTrans.Basis = globalTrans.Basis.Orthonormalized();

		GetNode<Node3D>("Tankki").GlobalTransform = (GetNode<Node3D>("Tankki").GlobalTransform.InterpolateWith(globalTrans, 0.3f));
		
		
		//same thing for parent
		globalTrans = GetNode<Node3D>("CollisionShapeBody").GlobalTransform;

		globalTrans.Basis.Y = collisionNormal;
		globalTrans.Basis.X = -globalTrans.Basis.Z.Cross(collisionNormal);

		//keeping the transform square to prevent glitching
		globalTrans.Basis = globalTrans.Basis.Orthonormalized();

		GetNode<Node3D>("CollisionShapeBody").GlobalTransform = (GetNode<Node3D>("CollisionShapeBody").GlobalTransform.InterpolateWith(globalTrans, 0.3f));
	}

	private void ShootWithCannon()
	{
		// cameraSpringArm3D is null while the camera rides the ammo, so no new shot is possible
		// until ReturnCameraToPlayer runs.
		if (!ShootCooldownOn && cameraSpringArm3D != null)
		{
			//play shoot audio
			GetNode<AudioStreamPlayer3D>("ShootAudio")?.Play();
			
			GD.Print("Pew!");
			var ammoDir = ammoStart.GlobalPosition - cannon.GlobalPosition;
			var ammo = ammoScene.Instantiate() as Ammo;
			// The shell flies at 12 units per second along the barrel, from the cannon origin
			// toward AmmoStart.
			ammo.velocity = ammoDir.Normalized() * 12.0f;
			ShootCooldownOn = true;
			GetTree().Root.AddChild(ammo);
			
			//attach camera to the ammo
			game.ShowShootCd(0);
			// The camera arm is reparented onto the ammo, so the view follows the shell.
			playerCameraOrigin.RemoveChild(cameraSpringArm3D);

			ammo.AddChild(cameraSpringArm3D);
			cameraSpringArm3D = null;
			
			ammo.GlobalPosition = ammoStart.GlobalPosition;
			ammo.AmmoSpectatingEnded += ReturnCameraToPlayer;
			
			game?.SetMinimapFocusToAmmo(ammo);

			// The ammo is freed after 20 seconds at the latest.
			GetTree().CreateTimer(20).Timeout += ammo.QueueFree;
			GetTree().CreateTimer(3).Timeout += ResetShootCooldown; 

			// Marking the input handled keeps other nodes from reacting to the same shoot press.
			GetViewport().SetInputAsHandled();
		}
	}

	private void ReturnCameraToPlayer(CameraSpringArm3D camera)
	{
		playerCameraOrigin.AddChild(camera);
		cameraSpringArm3D = camera;

		game?.FocusMinimapToSoloPlayer(this);
	}

	private void ResetShootCooldown()
	{
		ShootCooldownOn = false;
	}

	public void Die()
	{
		// Only _PhysicsProcess checks this flag, so _Process still handles the shoot action.
		dead = true;
	}
}
