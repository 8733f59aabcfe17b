/*
 * Checks the in-game pause menu of a solo game: pausing, its own audio settings, resuming,
 * quitting and returning to a new main menu. Input is given as action events through TestGame, and
 * each check follows a Wait so the tree has processed them. A move action pressed before a pause
 * stays held, which lets the tests see the tank freeze while paused and move again once play
 * resumes.
 */
using Godot;
using Xunit;

public class PauseMenuTests
{
    [Fact]
    public void EscPausesTheSoloGameAndContinueResumesIt()
    {
        using var game = new TestGame();
        game.StartSolo();
        var tank = game.Node<SoloPlayer>("Game/SoloPlayer");
        var menu = game.Node<PauseMenu>("Game/CanvasLayer/PauseMenu");
        game.Tap("ui_cancel");
        Assert.True(menu.Visible && game.Tree.Paused);
        Assert.Equal(Input.MouseModeEnum.Visible, Input.MouseMode);
        var start = tank.GlobalPosition;
        game.Press("move_forward");
        game.Wait(1);
        // A paused tree does not process the tank, so holding forward for a second leaves it
        // exactly in place.
        Assert.Equal(start, tank.GlobalPosition);

        menu.OpenAudioMenu();
        game.Node<HSlider>("Game/CanvasLayer/PauseMenu/SettingMenu/MarginContainer/VBoxContainer/SFXHSlider").Value = 0.5;
        Assert.Equal(-6.02, AudioServer.GetBusVolumeDb(AudioServer.GetBusIndex("SFX")), 2);
        menu.CloseAudioMenu();

        menu.OnContinueButtonPressed();
        game.Wait(1);
        Assert.False(menu.Visible || game.Tree.Paused);
        Assert.Equal(Input.MouseModeEnum.Captured, Input.MouseMode);
        // move_forward is still held from before the pause, so once resumed the tank moves more
        // than 1 unit within a second.
        Assert.True(tank.GlobalPosition.Z < start.Z - 1);
        menu.OnQuitButtonPressed();
        Assert.True(game.Tree.QuitRequested);
    }

    [Fact]
    public void MainMenuLeavesTheSoloGameForANewMenu()
    {
        using var game = new TestGame();
        game.StartSolo();
        game.Node<SoloPlayer>("Game/SoloPlayer").currentFuel = 0;
        game.Wait(0.5);
        // The refuelling figure sits directly under the root, outside Game. The test checks that
        // leaving for the menu removes it too, without logging an error.
        Assert.NotNull(game.Node<TankkiUkko>("TankkiUkko"));
        game.Tap("ui_cancel");
        game.Node<PauseMenu>("Game/CanvasLayer/PauseMenu").OnMainMenuButtonPressed();
        game.Wait(0.1);
        Assert.Null(game.Node<Game>("Game"));
        Assert.Null(game.Node<TankkiUkko>("TankkiUkko"));
        Assert.DoesNotContain("ERROR", game.Output);
        Assert.Null(game.Manager.GetGameObject());
        Assert.False(game.Tree.Paused);
        // The new main menu must be wired to the network node again, shown by an address change
        // arriving there.
        game.Menu.OnIPInputTextChanged("127.0.0.3");
        Assert.Equal("127.0.0.3", (string)game.Network.Get("ipAddress"));
        game.Tap("ui_cancel");
        // With no game running, ui_cancel must not pause the tree.
        Assert.False(game.Tree.Paused);
    }
}
