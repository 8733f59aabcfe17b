/*
 * Drives the main menu of a freshly started game and checks what each control changes. Each test
 * builds its own TestGame and calls the menu's handlers directly rather than clicking. Slider
 * values are linear gains, and the audio buses hold decibels, so the assertions convert between
 * the two. The text fields are checked on the LocalNetwork node, where the menu stores what is
 * typed.
 */
using Godot;
using Xunit;

public class MainMenuTests
{
    /// <summary>
    /// Shared prefix of the settings panel; the slider names are appended to it.
    /// </summary>
    const string Sliders = "GameManager/MainMenu/SettingMenu/MarginContainer/VBoxContainer/";

    [Fact]
    public void StartShowsTheMenuWithTheBusVolumesOnTheSliders()
    {
        using var game = new TestGame();
        Assert.NotNull(game.Menu);
        Assert.True(game.Node<Control>("GameManager/MainMenu/MainMenuContainer").IsVisibleInTree());
        // At start the sliders must mirror the bus volumes. DbToLinear turns each bus's decibels
        // back into the slider's linear scale, and the values are compared to 3 decimal places.
        Assert.Equal(Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("Music"))), game.Node<HSlider>(Sliders + "MusicHSlider").Value, 3);
        Assert.Equal(Mathf.DbToLinear(AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("SFX"))), game.Node<HSlider>(Sliders + "SFXHSlider").Value, 3);
    }

    [Fact]
    public void AudioSettingsSetTheBusVolumes()
    {
        using var game = new TestGame();
        game.Menu.OpenAudioMenu();
        Assert.True(game.Node<Control>("GameManager/MainMenu/SettingMenu").Visible);
        Assert.False(game.Node<Control>("GameManager/MainMenu/MainMenuContainer").Visible);
        game.Node<HSlider>(Sliders + "MusicHSlider").Value = 0.5;
        game.Node<HSlider>(Sliders + "SFXHSlider").Value = 0.25;
        // Each slider sets its bus to 20·log10(value) dB: 0.5 gives −6.02 and 0.25 gives −12.04,
        // checked to 2 decimals.
        Assert.Equal(-6.02, AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("Music")), 2);
        Assert.Equal(-12.04, AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("SFX")), 2);
        game.Menu.CloseAudioMenu();
        Assert.False(game.Node<Control>("GameManager/MainMenu/SettingMenu").Visible);
        Assert.True(game.Node<Control>("GameManager/MainMenu/MainMenuContainer").Visible);
    }

    [Fact]
    public void GameInfoOpensAndCloses()
    {
        using var game = new TestGame();
        game.Menu.OpenGameInfo();
        Assert.True(game.Node<Control>("GameManager/MainMenu/PanelContainer").Visible);
        game.Menu.CloseGameInfo();
        Assert.False(game.Node<Control>("GameManager/MainMenu/PanelContainer").Visible);
        Assert.True(game.Node<Control>("GameManager/MainMenu/MainMenuContainer").Visible);
    }

    [Fact]
    public void NameIpAndPortFieldsReachTheNetwork()
    {
        using var game = new TestGame();
        game.Menu.OnUserNameInputTextChanged("Tester");
        game.Menu.OnIPInputTextChanged("127.0.0.2");
        game.Menu.OnPortInputTextChanged("9099");
        Assert.Equal("Tester", game.Network.localUserName);
        // The address and port are read by property name through Get and cast from the returned
        // Variant, so they are compared as strings.
        Assert.Equal("127.0.0.2", (string)game.Network.Get("ipAddress"));
        Assert.Equal("9099", (string)game.Network.Get("port"));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        using var game = new TestGame();
        game.Menu.QuitGame();
        // QuitGame is checked through the tree's QuitRequested flag.
        Assert.True(game.Tree.QuitRequested);
    }
}
