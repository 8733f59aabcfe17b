/*
 * Connects players over ENet as either host or client, using the address, port and name that the
 * text-input handlers store. The host spawns a Player under spawnedNodes for itself and for each
 * connecting peer. Each Player is named by its peer id, so a disconnect can find it and free it.
 * The client only wires connection signals. On failure or server loss it rebuilds the main menu,
 * resets the game through GameManager, frees the Game node and detaches those handlers.
 */
using Godot;

public partial class LocalNetwork : Node
{
	const int MAX_CLIENTS = 4;
	private string ipAddress = "127.0.0.1";
	private string port = "8088";
	public string localUserName;
	private PackedScene playerPackedScene;
	[Export] private Node spawnedNodes;
	int PlayerCount = 0;

	GameManager gameManager;

	public override void _Ready()
	{
		gameManager = GetParent<GameManager>();
	}

	public void StartHost()
	{
		playerPackedScene = ResourceLoader.Load<PackedScene>("res://src/Player/Tankki3/Player.tscn");
		ENetMultiplayerPeer peer = new ENetMultiplayerPeer();
		// The port is stored as text from its input field and parsed here. The server accepts at
		// most MAX_CLIENTS peers.
		peer.CreateServer(port.ToInt(), MAX_CLIENTS);
		Multiplayer.MultiplayerPeer = peer;

		// The host is not reported by PeerConnected, so its own player is spawned directly. This
		// happens before subscribing, and uses id 1, which is Godot's server id.
		OnPlayerConnected(Multiplayer.GetUniqueId());

		Multiplayer.PeerConnected += OnPlayerConnected;
		Multiplayer.PeerDisconnected += OnPlayerDisconnected;

	}
	public void StartClient()
	{
		GD.Print("IP: " + ipAddress);
		ENetMultiplayerPeer peer = new ENetMultiplayerPeer();
		peer.CreateClient(ipAddress, port.ToInt());
		Multiplayer.MultiplayerPeer = peer;

		Multiplayer.ConnectedToServer += ConnectedToServer;
		Multiplayer.ConnectionFailed += ConnectionFailed;
		Multiplayer.ServerDisconnected += ServerDisconnected;
	}

	private void OnPlayerConnected(long id)
	{
		GD.Print("Player " + id.ToString() + " joined to the game.");
		Player player = playerPackedScene.Instantiate() as Player;
		player.SetPlayerID((int)id);
		// The peer id becomes the node name, and OnPlayerDisconnected matches on it.
		player.Name = id.ToString();
		spawnedNodes.AddChild(player, true);
		player.GlobalPosition = gameManager.GetRandomLocation();
		PlayerCount++;
	}

	private void OnPlayerDisconnected(long id)
	{
		GD.Print("Player " + id.ToString() + " left the game.");
		foreach (var child in spawnedNodes.GetChildren())
		{
			if (child is Player player && player.Name == id.ToString())
			{
				player.GetTankkiUkko()?.QueueFree();
				child.QueueFree();
				// Only the first player whose name matches is freed.
				return;
			}
		}
	}
	private void ConnectedToServer()
	{
		GD.Print("Connected to server.");
	}

	private void ConnectionFailed()
	{
		GD.Print("Connected Failed!");
		// A failed connection goes through the same teardown as a lost server.
		ServerDisconnected();
	}

	private void ServerDisconnected()
	{
		GD.Print("Server disconnected.");
		PackedScene mainMenu = GD.Load<PackedScene>("res://src/MainMenu/MainMenu.tscn");
		MainMenu instance = (MainMenu)mainMenu.Instantiate();
		GameManager parent = GetTree().Root.GetNode<GameManager>("GameManager");
		parent.AddChild(instance);
		parent.InitMainMenuSignals(instance);
		parent.CallDeferred("ResetGame");
		GetTree().Root.GetNode("Game").QueueFree();
		Input.MouseMode = Input.MouseModeEnum.Visible;
		// Unsubscribing keeps a later StartClient from attaching duplicate handlers.
		Multiplayer.ConnectedToServer -= ConnectedToServer;
		Multiplayer.ConnectionFailed -= ConnectionFailed;
		Multiplayer.ServerDisconnected -= ServerDisconnected;
	}

	public void OnUserNameInputTextChanged(string newText)
	{
		localUserName = newText;
	}

	public void OnIPInputTextChanged(string newText)
	{
		ipAddress = newText;
	}
	public void OnPortInputTextChanged(string newText)
	{
		port = newText;
	}
}
