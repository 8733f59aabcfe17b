/*
 * Sets up a match in the Godot scene and keeps the UI in step with it. On ready it finds the UI
 * manager and loads the ammo, mine and TankkiUkko scenes. In solo mode it then spawns a SoloPlayer
 * whose scene path is built from tankNumber and points the minimap at it, while multiplayer only
 * hides the solo UI; both modes spawn one enemy. Each frame the active player's fuel, speed and
 * health are copied to the UI. The spawn methods either add the new node here or hand it to
 * gameManager, and gameManager must be set before _Ready runs because it is read there.
 */
using Godot;
using System;

public partial class Game : Node3D
{
	public int tankNumber;
	private UIManager uIManager;
	[Export]
	private MinimapCamera minimapCamera;
	[Export]
	private RandomTerrain randomTerrain;
	/// <summary>
	/// Passed with every minimap target, so the camera stays 70 units above whatever it follows.
	/// </summary>
	private Vector3 minimapCameraOffset = new Vector3(0, 70, 0);
	private PackedScene ammoScene;
	private PackedScene mineScene;
	public GameManager gameManager;
	private PauseMenu pauseMenu;
	private SoloPlayer soloPlayer;
	private PackedScene tankkiUkkoScene;

	public override void _Ready()
	{
		GD.Print("Game Ready!");
		uIManager = GetNode<UIManager>("CanvasLayer/UIManager");
		// Ammo and Mine scene instances
		ammoScene = GD.Load<PackedScene>("res://src/Ammo/BasicAmmo.tscn");
		mineScene = GD.Load<PackedScene>("res://src/Mine/BasicMine.tscn");
		tankkiUkkoScene = GD.Load<PackedScene>("res://src/Refuel/TankkiUkko.tscn");

		Pallo pallo = GetNodeOrNull<Pallo>("RandomObjektit/Pallo");

		if (pallo != null)
		{
			// Connect the event to the respective method
			pallo.EnemyDied += uIManager.OnEnemyDied;
		}

		// A tankNumber of 0 counts as unset in solo mode, so no player or enemy spawns, but the
		// cooldown maxima and pause menu below are still set.
		if (!gameManager.IsMultiPlayer() && tankNumber == 0)
		{
			GD.PrintErr("Tank Number not set!");
		}
		else
		{
			// No MP
			if (!gameManager.IsMultiPlayer())
			{
				GD.Print("Solo player spwaned!");
				// Load tank model
				Node3D playerSpawn = GetNode<Node3D>("SpawnLocations/Player1");
				// Creates a SoloPlayer instance
				soloPlayer = GD.Load<PackedScene>("res://src/Player/Tankki" + tankNumber + "/SoloPlayer.tscn").Instantiate() as SoloPlayer;
				AddChild(soloPlayer);
				soloPlayer.GlobalPosition = playerSpawn.Position;
				soloPlayer.GlobalRotation = playerSpawn.GlobalRotation;
				soloPlayer.SetGameObject(this);

				FocusMinimapToSoloPlayer(soloPlayer);

				// hide multiplayr specific UI components
				uIManager.HideMultiplayerComponents();
			} else
			{
				// MP
				// Hide single play specific components	
				uIManager.HideSinglePlayersComponents();
			}

			SpawnEnemies();
		}

		uIManager.SetMaxShootCd(3f);
		uIManager.SetMaxMineCd(3f);
		pauseMenu = GetNode<PauseMenu>("CanvasLayer/PauseMenu");
	}

	/// <summary>
	/// In multiplayer the UI is left untouched until gameManager.localPlayer exists, while solo
	/// mode shows health as a fixed 100 of 100.
	/// </summary>
	public override void _Process(double delta)
	{
		if(gameManager.IsMultiPlayer())
		{
			if(gameManager.localPlayer == null)
			{
				return;
			}
			uIManager.SetFuelValues(gameManager.localPlayer.currentFuel, gameManager.localPlayer.maxFuel);
			uIManager.SetSpeedValues(gameManager.localPlayer.speed, gameManager.localPlayer.maxSpeed);
			uIManager.SetHealthValues(gameManager.localPlayer.currentHp, gameManager.localPlayer.maxHp);
		} else
		{
			uIManager.SetFuelValues(soloPlayer.currentFuel, soloPlayer.maxFuel);
			uIManager.SetSpeedValues(soloPlayer.speed, soloPlayer.maxSpeed);
			uIManager.SetHealthValues(100, 100);
		}
	}

	public PauseMenu GetPauseMenu()
	{
		return pauseMenu;
	}

	public void FocusMinimapToPlayer(Player player)
	{
		minimapCamera.SetTarget(player, minimapCameraOffset);
	}

	public void FocusMinimapToSoloPlayer(SoloPlayer player)
	{
		minimapCamera.SetTarget(player, minimapCameraOffset);
	}

	public void SetMinimapFocusToAmmo(Ammo ammo)
	{
		minimapCamera.SetTarget(ammo, minimapCameraOffset);
	}

	/// <summary>
	/// Returns the terrain height plus 10, or 5 with no terrain, so a terrain height of 12 gives
	/// 22.
	/// </summary>
	public float GetHeight(float x, float z)
	{
		if (randomTerrain == null)
		{
			return 5;
		}
		return randomTerrain.GetHeight(x, z) + 10;
	}

	private void SpawnEnemies()
	{
		Enemy enemy = GD.Load<PackedScene>("res://src/Enemy/Enemy.tscn").Instantiate() as Enemy;
		AddChild(enemy);
		enemy.Name = "Enemy1";

		// Making random enemy spawn
		Random random = new Random();
		double x;
		double z;
		// Random x cord from -40 to 260, random z cord from -40 to 260
		x = ((random.NextDouble() * 300) - 40);
		z = ((random.NextDouble() * 300) - 40);

		float y;

		if (randomTerrain == null)
		{
			y = 3;
		}
		else
		{
			y = randomTerrain.GetHeight((float)x, (float)z);
		}

		// Lifting by 1 puts the enemy above the ground, and without terrain it lands at y 4.
		enemy.GlobalPosition = new Vector3((float)x, y + 1, (float)z);

		// Set enemy to UIManager
		uIManager.AddEnemy(enemy);
	}

	//Method to be used to spawn Ammo
	public Ammo SpawnAmmo()
	{
		// Instantiate the Ammo scene
		Ammo ammoInstance = ammoScene.Instantiate() as Ammo;

		// If MP
		if (gameManager.IsMultiPlayer())
		{
			if (gameManager == null)
			{
				GD.PrintErr("GameManager cannot be null in Multiplayer!");
			}
			// In multiplayer the instance goes to gameManager instead of this node, and either way
			// the same instance is returned.
			gameManager.SpawnProjectile(ammoInstance);
			
		}
		else
		{
			AddChild(ammoInstance);
		}

		return ammoInstance;
	}

	//Method to be used to spawn Mine
	public Mine SpawnMine()
	{
		// Instantiate the Mine scene
		Mine mineInstance = mineScene.Instantiate() as Mine;

		
		// If MP
		if (gameManager.IsMultiPlayer())
		{
			if (gameManager == null)
			{
				GD.PrintErr("GameManager cannot be null in Multiplayer!");
			}
			gameManager.SpawnProjectile(mineInstance);
		}
		else
		{
			AddChild(mineInstance);
			// Only this solo branch resets the mine cooldown display, and SpawnAmmo resets none in
			// either mode.
			uIManager.SetCurrentMineCd(0);
		}

		return mineInstance;
	}

	/// <summary>
	/// Any peer may call this, and it also runs on the caller. An ID of 0 resets the display on
	/// every peer, otherwise only where the local player's ID matches.
	/// </summary>
	[Rpc(
	MultiplayerApi.RpcMode.AnyPeer,
	CallLocal = true,
	TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	public void ShowMineCd(int playerId)
	{
		// Show to all or only the player who spawned the mine
		if (playerId == 0 || gameManager.localPlayer.GetPlayerID() == playerId)
		{
			uIManager.SetCurrentMineCd(0);
		}
	}

	/// <summary>
	/// Uses the same peer and ID rules as ShowMineCd, but for the shoot cooldown.
	/// </summary>
	[Rpc(
	MultiplayerApi.RpcMode.AnyPeer,
	CallLocal = true,
	TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	public void ShowShootCd(int playerId)
	{
		// Show to all or only the player who spawned the ammo
		if (playerId == 0 || gameManager.localPlayer.GetPlayerID() == playerId)
		{
			uIManager.SetCurrentShootCd(0);
		}
	}

	
	/// <summary>
	/// Follows the same split as SpawnAmmo, using gameManager.SpawnTankkiUkko in multiplayer.
	/// </summary>
	public TankkiUkko SpawnTankkiUkko()
	{
		// Instantiate the Tankkiukko scene
		TankkiUkko tankkiUkko = tankkiUkkoScene.Instantiate<TankkiUkko>();
		// Add `TankkiUkko` to the 'Game'
		// If MP
		if (gameManager.IsMultiPlayer())
		{
			if (gameManager == null)
			{
				GD.PrintErr("GameManager cannot be null in Multiplayer!");
			}
			gameManager.SpawnTankkiUkko(tankkiUkko);

		}
		else
		{
			AddChild(tankkiUkko);
		}

		return tankkiUkko;
	}

	public void HideRefuelInfo()
	{
		// The null-conditional makes a call before _Ready has set uIManager do nothing.
		uIManager?.HideRefuelInfo();

	}

	public void ShowRefuelInfo()
	{
		uIManager?.ShowRefuelInfo();
	}
}
