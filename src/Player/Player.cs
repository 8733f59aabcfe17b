/*
 * Drives one networked tank. Every peer plays its animation and sounds, while the server alone
 * applies synchronized input to movement, fuel, cannon pitch, shooting and mine throwing. _Ready
 * finds child nodes, gives the camera to the local peer and adds the tank to gameManager.players;
 * _ExitTree takes it out again. When fuel runs out a TankkiUkko is spawned, and ReFuelFinished
 * removes it and adds fuel back. Die hides the tank, moves it and starts respawnTimer; Respawn
 * restores HP and shows it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Godot;
using Godot.Collections;
using Array = Godot.Collections.Array;
using Vector3 = Godot.Vector3;

public partial class Player : CharacterBody3D
{
	/// <summary>
	/// Signed speed: its sign follows the opposite of inputDirForward, it is clamped to ±maxSpeed,
	/// and negative values play the track animation backwards.
	/// </summary>
	[Export] public float speed = 0f;
	[Export] public float maxSpeed = 12f;
	const float acceleration = 0.1f;
	const float rotationSpeed = 0.015f;
	/// <summary>
	/// Added to the downward velocity each second while the tank is airborne.
	/// </summary>
	const int FallSpeed = 50;
	/// <summary>
	/// Kept as a field so that velocity.Y builds up over airborne frames; it is copied to Velocity
	/// before MoveAndSlide.
	/// </summary>
	Vector3 velocity = Vector3.Zero;
	public Node3D forwardDirNode;
	private RayCast3D rayCast3D;
	private RayCast3D groundChecker;

	/// <summary>
	/// Fuel drains at fuelConsumption per second while forward input is held, so 150 at 15 per
	/// second lasts about 10 seconds of driving.
	/// </summary>
	[Export] public float currentFuel = 150;
	[Export] public float maxFuel = 150;
	private float fuelConsumption = 15f;

	private MeshInstance3D cannon;
	private Node3D ammoStart;
	/// <summary>
	/// These cooldown flags are set when an action fires and cleared by one-shot SceneTree timers.
	/// </summary>
	private bool ShootCooldownOn = false;
	private bool ShootSoundCooldownOn = false;
	private bool MineShootCooldownOn = false;

	private CameraSpringArm3D cameraSpringArm3D;
	private Node3D playerCameraOrigin;

	private Game game;

	[Export] private int score = 0;
	[Export] public int maxHp = 100;
	[Export] public int currentHp = 100;
	[Export] private String playerName;
	[Export] private int playerId;
	[Export] private InputSynchronizer inputSynchronizer;


	private float shootCd = 3;
	private float mineCd = 3;
	private Timer respawnTimer;

	private Timer audioTimer;

	private GameManager gameManager;
	private bool dead = false;
	private TankkiUkko tankkiUkko;
	private AnimationPlayer animationPlayer;
	/// <summary>
	/// On the first physics frame the tank is snapped to the ground and movement is skipped.
	/// </summary>
	public bool justSpawned = true;
	private AudioStreamPlayer3D drivingSoundPlayer;
	private AudioStreamPlayer3D startSoundPlayer;

	public override void _Ready()
	{
		forwardDirNode = GetNode<Node3D>("Tankki/ForwardDir");
		cannon = GetNode<MeshInstance3D>("Tankki/Cannon");
		rayCast3D = GetNode<RayCast3D>("RayCast3D");
		groundChecker = GetNode<RayCast3D>("GroundChecker");
		ammoStart = GetNode<Node3D>("Tankki/Cannon/AmmoStart");
		playerCameraOrigin = GetNode<Node3D>("CameraOrigin");
		animationPlayer = GetNode<AnimationPlayer>("Tankki/AnimationPlayer");
		respawnTimer = GetNode<Timer>("RespawnTimer");
		audioTimer = GetNode<Timer>("AudioTimer");
		drivingSoundPlayer = GetNode<AudioStreamPlayer3D>("DrivingSoundPlayer");
		startSoundPlayer = GetNode<AudioStreamPlayer3D>("StartSoundPlayer");

		// Logs every command-line argument that contains "--".
		foreach (var arg in OS.GetCmdlineArgs())
		{
			if (arg.Contains("--"))
			{
				GD.Print("PlayerReady:" + arg);
			}
		}

		GD.Print($"PlayerReady: PlayerID: {playerId}");
		GD.Print($"PlayerReady: Multiplayer.GetUniqueId(): {Multiplayer.GetUniqueId()}");
		// Deferred, so the peer whose id is playerId gets authority over the input synchronizer
		// once the tree is ready.
		inputSynchronizer?.CallDeferred("set_multiplayer_authority", playerId);
		gameManager = GetTree().Root.GetNode<GameManager>("GameManager");
		game = gameManager.GetGameObject();
		// Only the owning peer gets a camera, or any peer when playerId is 0.
		if (Multiplayer.GetUniqueId() == playerId || playerId == 0)
		{
			PackedScene cameraScene =
				(PackedScene)ResourceLoader.Load("res://src/Camera/CameraSpringArm3D.tscn");
			cameraSpringArm3D = (CameraSpringArm3D)cameraScene.Instantiate();
			playerCameraOrigin.AddChild(cameraSpringArm3D);
			GD.Print("PlayerReady: Focusing!");
			game.FocusMinimapToPlayer(this);
			
			LocalNetwork localNetwork = gameManager.GetLocalNetwork();
			if (localNetwork != null)
			{
				// The call runs locally too (CallLocal), so every peer, this one included, stores
				// the name.
				Rpc("SetPlayerName", localNetwork.localUserName);
			}
			
			gameManager.localPlayer = this;
		}

		// Remote tanks are registered as well, so players holds every tank on this peer.
		gameManager.players.Add(this);
	}

	public override void _ExitTree()
	{
		// The break leaves the loop right after the removal, so the changed collection is not
		// enumerated further.
		foreach (var player in gameManager.players)
		{
			if (player == this)
			{
				gameManager.players.Remove(player);
				break;
			}
		}

		base._ExitTree();
	}

	public void SetPlayerID(int id)
	{
		playerId = id;
	}

	public int GetPlayerID()
	{
		return playerId;
	}

	public TankkiUkko GetTankkiUkko()
	{
		return tankkiUkko;
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	public void SetPlayerName(String name)
	{
		playerName = name;
	}

	public int GetPlayerScore()
	{
		return score;
	}

	public void AddScore(int scoreToAdd)
	{
		score += scoreToAdd;
	}

	public String GetPlayerName()
	{
		return playerName;
	}

	public override void _PhysicsProcess(double delta)
	{
		if (justSpawned)
		{
			FixTankHeight();
			justSpawned = false;
			drivingSoundPlayer.Play();
			return;
		}

		// The animation runs only above speed 2, at half rate below speed 8.
		if (Mathf.Abs(speed) > 2)
		{
			animationPlayer.SpeedScale = Math.Abs(speed) < 8f ? 0.5f : 1f;

			if (speed < 0)
			{
				animationPlayer.PlayBackwards("TankForward");
			}
			else
			{
				animationPlayer.Play("TankForward");
			}
		}

		if (startSoundPlayer.Playing && !drivingSoundPlayer.Playing)
		{
			drivingSoundPlayer.Play();
		}

		// Pitch grows with speed: 0.5 at rest, 1.0 at 6 and 1.5 at maxSpeed 12.
		drivingSoundPlayer.PitchScale = Math.Abs(speed) / maxSpeed + .5f;

		// A peer without a connection only animates; it runs no input, sound or server logic.
		if (Multiplayer.MultiplayerPeer.GetConnectionStatus() == MultiplayerPeer.ConnectionStatus.Disconnected)
		{
			return;
		}
		
		// Each peer plays the shot sound on its own with its own 3-second cooldown, separate from
		// the server's shot cooldown.
		if (inputSynchronizer.inputShoot)
		{
			playCannonSound();
		}

		// Everything below changes game state and runs only on the server.
		if (!Multiplayer.IsServer()) return;
		if (dead)
		{
			return;
		}

		if (inputSynchronizer.inputShoot)
		{
			ShootWithCannon();
		}

		if (inputSynchronizer.inputThrowMine)
		{
			ThrowMine();
		}

		if (inputSynchronizer == null)
		{
			GD.PrintErr("Player should have inputSynchronizer!");
		}

		//cannon up/down
		float cannonRotation = 0;
		// The cannon moves 1 degree per frame and stays between -100 and 0 degrees of X rotation.
		if (inputSynchronizer.cannonRaise && cannon.RotationDegrees.X < 0)
		{
			cannonRotation += Mathf.DegToRad(1);
		}

		if (inputSynchronizer.cannonLower && cannon.RotationDegrees.X > -100)
		{
			cannonRotation -= Mathf.DegToRad(1);
		}

		cannon.RotateX(cannonRotation);

		float inputDirForward = inputSynchronizer.inputDirForward;
		float inputDirRotation = inputSynchronizer.inputDirRotation;

		if (Math.Abs(inputDirForward) > 0.1)
		{
			if (currentFuel > 0.5f)
			{
				// Pressing against the current motion counts twice: speed -5 with input -1 gives
				// -4.9, and since both signs are now negative it gives -4.8, while speed 5 with
				// input -1 only rises to 5.1.
				speed += -inputDirForward * acceleration;
				if (Math.Sign(speed) == Math.Sign(inputDirForward))
				{
					speed += -inputDirForward * acceleration;
				}

				speed = Math.Min(speed, maxSpeed);
				speed = Math.Max(speed, -maxSpeed);
			}
			else
			{
				// Out of fuel, the tank coasts as if there were no input, but held input still
				// burns fuel, which is then clamped at 0.
				speed += -Math.Sign(speed) * acceleration * 1.5f;
				if (Math.Abs(speed) < 0.2)
				{
					speed = 0;
				}
			}

			currentFuel -= fuelConsumption * (float)delta;
			currentFuel = Math.Max(currentFuel, 0);
		}
		else
		{
			// Slows by 0.15 per frame and snaps to 0 under 0.2: 1.0, 0.85, 0.7 … 0.25, then 0.1
			// becomes 0.
			speed += -Math.Sign(speed) * acceleration * 1.5f;
			if (Math.Abs(speed) < 0.2)
			{
				speed = 0;
			}
		}

		FuelRefillLogic((float)delta);

		// Forward is the offset of ForwardDir from its parent. Turning both bodies to face the
		// rotated offset moves ForwardDir too, so turns add up frame by frame at 0.015 rad per
		// unit of input.
		Vector3 directionVector = forwardDirNode.GlobalPosition - forwardDirNode.GetParent<Node3D>().GlobalPosition;

		directionVector = directionVector.Rotated(Vector3.Up, -rotationSpeed * inputDirRotation);
		GetNode<Node3D>("Tankki").Basis = Basis.LookingAt(directionVector);
		GetNode<Node3D>("CollisionShapeBody").Basis = Basis.LookingAt(directionVector);
		// On ground the body eases toward the slope normal and falling stops.
		if (IsOnFloor() && rayCast3D.IsColliding())
		{
			AlignToFloor(rayCast3D.GetCollisionNormal());
			velocity.Y = 0.0f;
		}

		directionVector = directionVector.Normalized();
		if (directionVector != Vector3.Zero)
		{
			directionVector = directionVector.Normalized();
		}

		// Only X and Z are used, so on a tilted tank part of the unit vector is in Y and ground
		// speed falls below speed.
		velocity.X = directionVector.X * speed;
		velocity.Z = directionVector.Z * speed;

		if (!IsOnFloor())
		{
			// A tank that falls below -200 is moved up 220 units and its fall is reset.
			if (GlobalPosition.Y < -200.0f)
			{
				GlobalPosition += new Vector3(0, 220, 0);
				velocity.Y = 0.0f;
			}
			else
			{
				velocity.Y -= FallSpeed * (float)delta;
			}
		}


		Velocity = velocity;
		MoveAndSlide();
	}

	/// <summary>
	/// Spawns the refuel helper once, 70 units away on X and Z and 10 up, when fuel drops under
	/// 0.5, and caps fuel at maxFuel each frame.
	/// </summary>
	private void FuelRefillLogic(float delta)
	{
		if (currentFuel < 0.5)
		{
			if (tankkiUkko == null)
			{
				tankkiUkko = game.SpawnTankkiUkko();
				tankkiUkko.owner = this;
				tankkiUkko.ownerID = playerId;
				tankkiUkko.GlobalPosition = GlobalPosition + new Vector3(70, 10, 70);
				drivingSoundPlayer.Stop();
			}
		}

		currentFuel = Math.Min(currentFuel, maxFuel);
	}

	/// <summary>
	/// Its parameter fits an animation-finished callback, but the name is not checked. The extra
	/// 150 can go past maxFuel until the next FuelRefillLogic caps it.
	/// </summary>
	public void ReFuelFinished(StringName animationName)
	{
		if (Multiplayer.IsServer())
		{
			currentFuel += 150;
			tankkiUkko.QueueFree();
			tankkiUkko = null;
			startSoundPlayer.Play();
		}
	}

	public void SetGameObject(Game gameObject)
	{
		game = gameObject;
	}

	/// <summary>
	/// The target basis gets the floor normal as Y and a new X from Z crossed with it, is
	/// orthonormalized, and then each body moves 30% of the way toward it per call, so tilting
	/// eases in.
	/// </summary>
	public void AlignToFloor(Vector3 collisionNormal)
	{
		if (collisionNormal == Vector3.Zero) return;

		var tankkiTransform = GetNode<Node3D>("Tankki").GlobalTransform;
		tankkiTransform.Basis.Y = collisionNormal;
		tankkiTransform.Basis.X = -tankkiTransform.Basis.Z.Cross(collisionNormal);
		tankkiTransform.Basis = tankkiTransform.Basis.Orthonormalized();
		GetNode<Node3D>("Tankki").GlobalTransform =
			GetNode<Node3D>("Tankki").GlobalTransform.InterpolateWith(tankkiTransform, 0.3f);

		tankkiTransform = GetNode<Node3D>("CollisionShapeBody").GlobalTransform;
		tankkiTransform.Basis.Y = collisionNormal;
		tankkiTransform.Basis.X = -tankkiTransform.Basis.Z.Cross(collisionNormal);
		tankkiTransform.Basis = tankkiTransform.Basis.Orthonormalized();
		GetNode<Node3D>("CollisionShapeBody").GlobalTransform =
			GetNode<Node3D>("CollisionShapeBody").GlobalTransform.InterpolateWith(tankkiTransform, 0.3f);
	}


	private void playCannonSound()
	{
		if (!ShootSoundCooldownOn)
		{
			GetNode<AudioStreamPlayer3D>("ShootAudio")?.Play();

			ShootSoundCooldownOn = true;
			GetTree().CreateTimer(3).Timeout += ResetShootSoundCooldown;
		}
	}

	/// <summary>
	/// The ammo flies from the cannon base toward AmmoStart at speed 12, is freed after 20 seconds,
	/// and further shots wait shootCd seconds.
	/// </summary>
	private void ShootWithCannon()
	{
		if (!ShootCooldownOn)
		{
			GetNode<AudioStreamPlayer3D>("ShootAudio")?.Play();

			GD.Print("Pew!");
			Vector3 shootDirection = ammoStart.GlobalPosition - cannon.GlobalPosition;
			Ammo ammo =
				game.SpawnAmmo();

			game.Rpc("ShowShootCd", playerId);
			ammo.velocity = shootDirection.Normalized() * 12;
			ShootCooldownOn = true;
			ammo.GlobalPosition = ammoStart.GlobalPosition;
			ammo.SetShooter(this);
			GetTree().CreateTimer(20).Timeout += ammo.QueueFree;
			GetTree().CreateTimer(shootCd).Timeout += ResetShootCooldown;

			GetViewport().SetInputAsHandled();
		}
	}

	/// <summary>
	/// A null cameraSpringArm3D marks the camera as moved to the ammo; AmmoSpectatingEnded brings
	/// it back.
	/// </summary>
	private void AttachCameraToAmmo(Ammo firedAmmo)
	{
		playerCameraOrigin.RemoveChild(cameraSpringArm3D);
		firedAmmo.AddChild(cameraSpringArm3D);
		cameraSpringArm3D = null;
		game?.SetMinimapFocusToAmmo(firedAmmo);
		firedAmmo.AmmoSpectatingEnded += ReturnCameraToPlayer;
	}

	private void ReturnCameraToPlayer(CameraSpringArm3D camera)
	{
		GD.Print("ReturnCameraToPlayer!");

		// If a camera is already attached, the returned one is not added.
		if (cameraSpringArm3D != null)
		{
			GD.Print("Something weird happened!");
		}
		else
		{
			playerCameraOrigin.AddChild(camera);
			cameraSpringArm3D = camera;
		}

		game.FocusMinimapToPlayer(this);
	}

	private void ResetShootCooldown()
	{
		ShootCooldownOn = false;
	}

	private void ResetShootSoundCooldown()
	{
		ShootSoundCooldownOn = false;
	}

	private void ResetMineShootCooldown()
	{
		MineShootCooldownOn = false;
	}

	/// <summary>
	/// Returns true when this hit kills. HP may go below zero before Die sets it to 0.
	/// </summary>
	public bool Hit(Ammo ammo)
	{
		currentHp -= ammo.damage;
		GD.Print($"PAM! HP after hit: {currentHp}");

		if (currentHp <= 0)
		{
			Die();
			return true;
		}

		return false;
	}

	public bool Hit(Mine mine)
	{
		currentHp -= mine.damage;

		if (currentHp <= 0)
		{
			Die();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Adds 20 fuel instead of filling the tank, and restores full HP.
	/// </summary>
	private void Respawn()
	{
		dead = false;
		currentFuel += 20f;
		currentHp = maxHp;
		startSoundPlayer.Play();
		Show();
	}

	/// <summary>
	/// Places the tank 1.5 units above the GroundChecker hit; with no hit the position stays as it
	/// is.
	/// </summary>
	public void FixTankHeight()
	{
		if (groundChecker.IsColliding())
		{
			Vector3 groundHitPos = groundChecker.GetCollisionPoint();
			GD.Print("Found ground: ", groundHitPos);
			groundHitPos.Y += 1.5f;
			GlobalPosition = groundHitPos;
		}
	}

	public void Die()
	{
		currentHp = 0;
		speed = 0;
		GD.Print("Player died!");
		dead = true;
		drivingSoundPlayer.Stop();
		respawnTimer.Start(5);
		Hide();
		Random rand = new Random();
		// Each of X and Z becomes an offset in [-50, 50): NextDouble 0.3 gives -20. The tank also
		// rises 25, then FixTankHeight runs deferred.
		Vector3 newLoc = new Vector3((float)rand.NextDouble() * 100 - 50, 25, (float)rand.NextDouble() * 100 - 50);
		GD.Print("New Coords: ", newLoc);
		GlobalPosition += newLoc;
		CallDeferred("FixTankHeight");
	}

	private void ThrowMine()
	{
		if (!MineShootCooldownOn)
		{
			GD.Print("Roskat ulos!");
			// Points from the tank origin toward ForwardDir.
			Vector3 mineDirection = forwardDirNode.GlobalPosition - GlobalPosition;
			Mine mine =
				game.SpawnMine();

			game.Rpc("ShowMineCd", playerId);
			mine.velocity = mineDirection.Normalized();
			// For a forward of -Z, the sideways axis is -X and the 115° turn gives about (0, 0.91,
			// 0.42): a unit velocity up and behind the tank.
			mine.velocity = mine.velocity.Rotated(Vector3.Up.Cross(mineDirection.Normalized()).Normalized(),
				-Mathf.DegToRad(115));
			MineShootCooldownOn = true;
			// The mine starts 4.5 units behind ForwardDir and 0.5 units up.
			mine.GlobalPosition = forwardDirNode.GlobalPosition + mineDirection.Normalized() * -4.5f;
			mine.GlobalPosition += Vector3.Up * 0.5f;
			mine.SetShooter(this);
			GetTree().CreateTimer(mineCd).Timeout += ResetMineShootCooldown;

			GetViewport().SetInputAsHandled();
		}
	}
}
