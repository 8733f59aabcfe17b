/*
 * Shows a pause overlay that pauses the scene tree only in single-player games. It also frees the
 * mouse while open and keeps two sliders in step with the "Music" and "SFX" audio bus volumes.
 * OpenPauseMenu stores the Game that the button handlers later read, so it must run before any of
 * them. Returning to the main menu in single-player builds a fresh main menu under GameManager,
 * resets the game and frees the "Game" node. In multiplayer, only a client disconnects.
 */
using Godot;

public partial class PauseMenu : Control
{
	private VBoxContainer pauseMenuContainer;
	private PanelContainer settingsMenu;
	private HSlider musicScrollBar;
	private HSlider sfxScrollBar;
	private Game game;

	public void input(InputEvent inputEvent)
	{
		if (inputEvent.IsActionPressed("ui_cancel"))
		{
			GD.PrintErr("Pause OFF");
			Hide();
			AcceptEvent();

		}

	}


	public override void _Ready()
	{
		pauseMenuContainer = GetNode<VBoxContainer>("VBoxContainer");
		settingsMenu = GetNode<PanelContainer>("SettingMenu");

		musicScrollBar = (HSlider)GetNode("SettingMenu/MarginContainer/VBoxContainer/MusicHSlider");
		// Sliders hold linear gain, so the bus level in dB is converted; 0 dB shows as 1.0.
		musicScrollBar.Value = Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("Music")));

		sfxScrollBar = (HSlider)GetNode("SettingMenu/MarginContainer/VBoxContainer/SFXHSlider");
		sfxScrollBar.Value = Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("SFX")));
	}

	public void OpenPauseMenu(Game game)
	{
		this.game = game;
		// In multiplayer the tree is never paused, so the game keeps running behind the menu.
		if (!game.gameManager.IsMultiPlayer())
		{
			GetTree().Paused = true;
		}

		Show();

		Input.MouseMode = Input.MouseModeEnum.Visible;
		GetNode<Button>("VBoxContainer/ContinueButton").GrabFocus();
	}

	public void OnContinueButtonPressed()
	{
		Hide();
		if (!game.gameManager.IsMultiPlayer())
		{
			GetTree().Paused = false;
		}

		// Closing the menu captures the mouse again for gameplay.
		Input.MouseMode = Input.MouseModeEnum.Captured;
	}

	public void OnMainMenuButtonPressed()
	{
		if (!game.gameManager.IsMultiPlayer())
		{
			// Paused is a tree-wide flag, so it is cleared here or it would stay set after leaving
			// the game.
			GetTree().Paused = false;
			var mainMenu = (MainMenu)GD.Load<PackedScene>("res://src/MainMenu/MainMenu.tscn").Instantiate();
			GameManager gameManager = GetTree().Root.GetNode<GameManager>("GameManager");
			gameManager.AddChild(mainMenu);
			gameManager.InitMainMenuSignals(mainMenu);
			gameManager.ResetGame();
			GetTree().Root.GetNode("Game").QueueFree();
		}
		else
		{
			// On the server this button does nothing.
			if (!Multiplayer.IsServer())
			{
				game.gameManager.DisconnectLocalPlayer();
			}
		}
	}

	public void OnQuitButtonPressed()
	{
		GetTree().Quit();
	}

	public void OnMusicVolumeChanged(float newValue)
	{
		// Converts the slider's linear value back to dB, e.g. 0.5 becomes about -6 dB.
		AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("Music"), Mathf.LinearToDb(newValue));
	}
	
	public void OnSFXVolumeChanged(float newValue)
	{
		AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("SFX"), Mathf.LinearToDb(newValue));
	}

	public void OpenAudioMenu()
	{
		pauseMenuContainer.Hide();
		settingsMenu.Show();
	}

	public void CloseAudioMenu()
	{
		pauseMenuContainer.Show();
		settingsMenu.Hide();
	}
}
