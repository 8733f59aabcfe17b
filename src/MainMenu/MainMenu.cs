/*
 * Godot menu that passes map and tank choices to its parent GameManager, drives the Music and SFX
 * bus volumes from sliders, swaps the main panel for the settings or info panel, and re-emits
 * text-input changes as signals. _Ready caches the parent and panel nodes that the other methods
 * rely on, so it must run first.
 */
using Godot;

public partial class MainMenu : Control
{
    [Signal]
    public delegate void UserNameChangedEventHandler(string newName);

    [Signal]
    public delegate void IPChangedEventHandler(string newName);

    [Signal]
    public delegate void PortChangedEventHandler(string newName);

    GameManager gameManager;
    private HSlider musicScrollBar;
    private HSlider sfxScrollBar;
    VBoxContainer mainMenuContainer;
    PanelContainer settingsMenu;
    PanelContainer GameInfo;
    public override void _Ready()
    {
        // The generic GetParent casts the parent, so this menu must be placed directly under a
        // GameManager node.
        gameManager = GetParent<GameManager>();

        mainMenuContainer = GetNode<VBoxContainer>("MainMenuContainer");

        settingsMenu = GetNode<PanelContainer>("SettingMenu");
        musicScrollBar = (HSlider)GetNode("SettingMenu/MarginContainer/VBoxContainer/MusicHSlider");
        // Bus volume is stored in decibels, and DbToLinear converts it to the slider's linear
        // scale: 0 dB becomes 1.0, and about -6 dB becomes roughly 0.5.
        musicScrollBar.Value = Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("Music")));

        sfxScrollBar = (HSlider)GetNode("SettingMenu/MarginContainer/VBoxContainer/SFXHSlider");
        sfxScrollBar.Value = Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("SFX")));

        GameInfo = GetNode<PanelContainer>("PanelContainer");
    }

    public void StartSoloGame()
    {
        OptionButton mapOptionButton = GetNode<OptionButton>("MainMenuContainer/MapOptionsContainer/MapOptionButton");
        OptionButton tankOptionButton = GetNode<OptionButton>("MainMenuContainer/TankOptionsContainer/TankOptionButton");
        // Selected is zero-based, so adding one turns the first entry into 1, and an empty
        // selection of -1 into 0.
        gameManager.StartSoloGame(mapOptionButton.Selected + 1, tankOptionButton.Selected + 1);
        QueueFree();
    }
    public void StartMultiplayerGameAsHost()
    {
        OptionButton mapOptionButton = GetNode<OptionButton>("MainMenuContainer/MapOptionsContainer/MapOptionButton");
        // QueueFree only schedules deletion at the end of the frame, so the cached gameManager can
        // still be called on the next line.
        QueueFree();
        gameManager.StartMultiplayerGame(true, mapOptionButton.Selected + 1);
    }
    public void StartMultiplayerGameAsClient()
    {
        OptionButton mapOptionButton = GetNode<OptionButton>("MainMenuContainer/MapOptionsContainer/MapOptionButton");
        QueueFree();
        gameManager.StartMultiplayerGame(false, mapOptionButton.Selected + 1);
    }
    public void QuitGame()
    {
        GetTree().Quit();
    }

    public void OnMusicVolumeChanged(float newValue)
    {
        // LinearToDb reverses the conversion in _Ready, and a slider value of 0 gives negative
        // infinity dB, which silences the bus.
        AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("Music"), Mathf.LinearToDb(newValue));
    }
    public void OnSFXVolumeChanged(float newValue)
    {
        AudioServer.SetBusVolumeDb(AudioServer.GetBusIndex("SFX"), Mathf.LinearToDb(newValue));
    }

    public void OpenAudioMenu()
    {
        // Each open method hides the main container and its matching close method shows it again.
        mainMenuContainer.Hide();
        settingsMenu.Show();
    }
    public void CloseAudioMenu()
    {
        mainMenuContainer.Show();
        settingsMenu.Hide();
    }
    public void OpenGameInfo()
    {
        mainMenuContainer.Hide();
        GameInfo.Show();
    }
    public void CloseGameInfo()
    {
        mainMenuContainer.Show();
        GameInfo.Hide();
    }
    public void OnUserNameInputTextChanged(string newName)
    {
        // The text is forwarded unchanged, so any checks on it happen in whatever listens to the
        // signal.
        EmitSignal(SignalName.UserNameChanged, newName);
    }
    public void OnIPInputTextChanged(string newName)
    {
        EmitSignal(SignalName.IPChanged, newName);
    }
    public void OnPortInputTextChanged(string newName)
    {
        EmitSignal(SignalName.PortChanged, newName);
    }
}
