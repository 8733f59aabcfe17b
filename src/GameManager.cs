/*
 * Manages one game session as a Godot node: it loads a numbered map scene, adds it to the tree
 * root and gives it a reference back to this manager, and for multiplayer also starts hosting or
 * joining through the LocalNetwork child. The held game reference gates the pause key and supplies
 * terrain height for random spawn points. Projectiles, mines and TankkiUkko nodes are added under
 * the spawner's node. ResetGame clears the session fields.
 */
using System;
using Godot;

public partial class GameManager : Node
{
	private LocalNetwork localNetwork;
	private Game game;
	private bool isMultiplayer;
	private Node spawnedNodes;
	private bool scoreChanged;
	public Player localPlayer;
	public Godot.Collections.Array<Player> players = new();

	public override void _Ready()
	{
		localNetwork = GetNode<LocalNetwork>("LocalNetwork");
		spawnedNodes = GetNode<Node>("LocalNetwork/MultiplayerSpawner/SpawnedNodes");
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		// Cancel opens the pause menu only while a game is loaded; marking the input handled stops
		// further nodes from also receiving it.
		if (@event.IsActionPressed("ui_cancel") && game != null)
		{
			game.GetPauseMenu().OpenPauseMenu(game);
			GetTree().Root.GetViewport().SetInputAsHandled();
		}
	}

	public void InitMainMenuSignals(MainMenu mainMenu)
	{
		mainMenu.IPChanged += localNetwork.OnIPInputTextChanged;
		mainMenu.PortChanged += localNetwork.OnPortInputTextChanged;
		mainMenu.UserNameChanged += localNetwork.OnUserNameInputTextChanged;
	}

	public LocalNetwork GetLocalNetwork()
	{
		return localNetwork;
	}

	public bool IsMultiPlayer()
	{
		return isMultiplayer;
	}

	public void DisconnectLocalPlayer()
	{
		GD.Print("Player ", Multiplayer.MultiplayerPeer.GetUniqueId(), " returning to Main menu");
		Multiplayer.MultiplayerPeer.Close();
	}

	// The game is  started
	public void StartSoloGame(int map, int tank)
	{
		game = ResourceLoader.Load<PackedScene>("res://src/Game/Game" + map + "/Game.tscn").Instantiate() as Game;
		game.tankNumber = tank;
		isMultiplayer = false;
		game.gameManager = this;
		GetTree().Root.AddChild(game);
	}

	public void StartMultiplayerGame(bool host, int map)
	{
		game = ResourceLoader.Load<PackedScene>("res://src/Game/Game" + map + "/Game.tscn").Instantiate() as Game;
		isMultiplayer = true;
		game.gameManager = this;
		GetTree().Root.AddChild(game);
		if (host)
		{
			localNetwork.StartHost();
		}
		else
		{
			localNetwork.StartClient();
		}
	}

	public void ResetGame()
	{
		// Only drops references; the game node itself is not removed here.
		game = null;
		localPlayer = null;
		isMultiplayer = false;
	}

	public Vector3 GetRandomLocation()
	{
		Random random = new();
		// Gives coordinates in [-40, 260); e.g. 0.5 yields 110, and the height is lifted 5 units
		// above the terrain.
		double xCoord = (random.NextDouble() * 300) - 40;
		double zCoord = (random.NextDouble() * 300) - 40;
		return new Vector3((float)xCoord, game.GetHeight((float)xCoord, (float)zCoord) + 5, (float)zCoord);
	}

	public void SpawnProjectile(Ammo ammo)
	{
		// Passing true asks Godot for a readable node name.
		spawnedNodes.AddChild(ammo, true);
	}

	public void SpawnProjectile(Mine mine)
	{
		spawnedNodes.AddChild(mine, true);
	}

	public void SpawnTankkiUkko(TankkiUkko tankkiUkko)
	{
		spawnedNodes.AddChild(tankkiUkko, true);
	}

	public Game GetGameObject()
	{
		return game;
	}

	public Player GetPlayer(int playerID)
	{
		foreach (var p in players)
		{
			if (p == null) continue;
			// Players already queued for freeing are skipped.
			if (p.IsQueuedForDeletion()) continue;
			if (p.GetPlayerID() == playerID)
			{
				GD.Print("Player found!");
				return p;
			}
		}
		return null;
	}
}
