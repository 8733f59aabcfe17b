/*
 * Runs host and client games as two separate scene trees in one process and checks that play on
 * the host reaches the spawned tanks. Nothing moves in a tree unless the test advances it, so
 * every step alternates Wait calls on each tree that has to react. Host starts the server and
 * returns the host's tank, and Join connects a second tree and returns the tank the host spawned
 * for it. Spawned nodes are found by name under the host's MultiplayerSpawner.
 */
using System.Linq;
using Godot;
using Xunit;

public class MultiplayerTests
{
    /// <summary>
    /// Spawned tanks are named by peer id, and shells and mines appear here as "Ammo" and "Mine".
    /// </summary>
    const string Spawned = "GameManager/LocalNetwork/MultiplayerSpawner/SpawnedNodes/";

    static Player Host(TestGame host)
    {
        host.Menu.OnUserNameInputTextChanged("Tester");
        host.Menu.StartMultiplayerGameAsHost();
        host.Wait(1);
        // The server's own peer id is 1 in Godot's high-level multiplayer, so the host's tank is
        // node "1".
        return host.Node<Player>(Spawned + "1");
    }

    // A client tree joins the host's server; the host's tank for it.
    static Player Join(TestGame host, TestGame client)
    {
        client.Menu.StartMultiplayerGameAsClient();
        // The client tree is stepped first so it sends its connection. The host then runs a full
        // second so it can accept the peer and spawn its tank.
        client.Wait(0.1);
        host.Wait(1);
        return host.Node<Player>(Spawned + client.Tree.Multiplayer.GetUniqueId());
    }

    [Fact]
    public void HostSpawnsItsNamedTankOnTheGround()
    {
        using var host = new TestGame();
        var tank = Host(host);
        Assert.Equal(1, tank.GetPlayerID());
        Assert.Equal(1, tank.GlobalPosition.Y, 1);
        Assert.NotNull(tank.GetNode<CameraSpringArm3D>("CameraOrigin/CameraSpringArm3D"));
        Assert.Same(tank, host.Manager.localPlayer);
        Assert.Equal("Tester - 0\n", host.Node<Label>("Game/CanvasLayer/UIManager/ScoreTable/MarginContainer/PanelContainer/PlayerScores").Text);
        Assert.False(host.Node<Control>("Game/CanvasLayer/UIManager/EnemyInfo").Visible);
        Assert.False(host.Node<Control>("Game/CanvasLayer/UIManager/SpeedRunClock").Visible);
    }

    [Fact]
    public void HostDrivesShootsThrowsAMineAndIsRefuelled()
    {
        using var host = new TestGame();
        using var client = new TestGame();
        var tank = Host(host);
        var other = Join(host, client);
        var (start, otherStart) = (tank.GlobalPosition, other.GlobalPosition);
        host.Press("move_forward");
        host.Wait(2);
        host.Release("move_forward");
        // Forward is −Z, so two seconds of driving must cover more than 5 units. The other tank's
        // unchanged Z shows input reaches only the host's own tank.
        Assert.True(tank.GlobalPosition.Z < start.Z - 5);
        Assert.True(tank.currentFuel < 125);
        Assert.Equal(otherStart.Z, other.GlobalPosition.Z, 3);

        host.Tap("shoot");
        host.Tap("throw_mine");
        Assert.NotNull(host.Node<Ammo>(Spawned + "Ammo"));
        var mine = host.Node<Mine>(Spawned + "Mine");
        // A larger Z is behind the tank, so the mine lands at least 2 units to its rear.
        Assert.True(mine.GlobalPosition.Z > tank.GlobalPosition.Z + 2);
        // Right after use, both cooldown bars read almost empty.
        Assert.True(host.Bar("Buttons/GridContainer/ShootBar") < 0.1);
        Assert.True(host.Bar("Buttons/GridContainer/MineBar") < 0.1);

        // Fuel below 1 brings the refuelling figure. It appears 68–70 units off in X, is freed
        // once it has finished, and leaves fuel at 150.
        tank.currentFuel = 0.4f;
        host.Wait(0.1);
        var ukko = tank.GetTankkiUkko();
        Assert.InRange(ukko.GlobalPosition.X - tank.GlobalPosition.X, 68, 70);
        host.Wait(15);
        Assert.Null(tank.GetTankkiUkko());
        Assert.False(GodotObject.IsInstanceValid(ukko));
        Assert.Equal(150, tank.currentFuel);
        var y = tank.GlobalPosition.Y + 10;
        tank.GlobalPosition += new Vector3(0, 10, 0);
        host.Wait(0.25);
        // After landing the tank is lifted 10 units and given 0.25 s. From rest it can only drop a
        // little, while a downward speed carried over from before would pull it below y − 3.
        Assert.True(tank.GlobalPosition.Y > y - 3, "a tank that landed falls from rest again");
    }

    [Fact]
    public void ShellAndMineHitAClientTankThatRespawns()
    {
        using var host = new TestGame();
        using var client = new TestGame();
        var shooter = Host(host);
        var target = Join(host, client);
        Assert.NotNull(target);
        var muzzle = shooter.GetNode<Node3D>("Tankki/Cannon/AmmoStart").GlobalPosition;
        // Putting the target 4 units in front of the muzzle makes the shell hit at once; one hit
        // takes it from 100 to 50 HP.
        target.GlobalPosition = muzzle + new Vector3(0, 0, -4);
        host.Tap("shoot");
        host.Wait(1);
        Assert.Equal(50, target.currentHp);

        // The 3-second wait lets the cooldown end, so the mine throw is accepted.
        host.Wait(3);
        host.Tap("throw_mine");
        host.Wait(1);
        target.GlobalPosition = host.Node<Mine>(Spawned + "Mine").GlobalPosition;
        host.Wait(0.1);
        Assert.Equal(0, target.currentHp);
        // After the shell hit and the mine kill, the shooter's score is 2. The dead tank stays
        // hidden until it respawns with full HP about 5 s later.
        Assert.Equal(2, shooter.GetPlayerScore());
        Assert.False(target.Visible);
        host.Wait(5.1);
        Assert.True(target.Visible);
        Assert.Equal(100, target.currentHp);
    }

    [Fact]
    public void Pallo3KillsATankThatTouchesIt()
    {
        using var host = new TestGame();
        var tank = Host(host);
        tank.GlobalPosition = host.Node<Node3D>("Game/Pallo3").GlobalPosition;
        host.Wait(0.1);
        Assert.Equal(0, tank.currentHp);
        // The death message is a Label added directly under the root, not under the game scene.
        Assert.Contains(host.Tree.Root.GetChildren(), n => n is Label { Text: "LOL Kuolit!" });
    }

    [Fact]
    public void ClientJoinsAndLeavesThroughThePauseMenu()
    {
        using var host = new TestGame();
        using var client = new TestGame();
        Host(host);
        var tank = Join(host, client);
        Assert.Equal(client.Tree.Multiplayer.GetUniqueId().ToString(), (string)tank.Name);
        tank.currentFuel = 0;
        host.Wait(0.1);
        // Running the client's tank dry spawns a refuelling figure. The test then checks that
        // leaving also frees that figure on the host.
        var ukko = tank.GetTankkiUkko();
        client.Tap("ui_cancel");
        client.Node<PauseMenu>("Game/CanvasLayer/PauseMenu").OnMainMenuButtonPressed();
        host.Wait(0.1);
        client.Wait(0.1);
        // Both trees are stepped so the host sees the peer leave and frees its tank and figure.
        Assert.False(GodotObject.IsInstanceValid(tank));
        Assert.False(GodotObject.IsInstanceValid(ukko));
        Assert.NotNull(client.Menu);
        Assert.Null(client.Node<Game>("Game"));
    }

    [Fact]
    public void ConnectionFailsWithoutAServerAndEndsWhenTheServerGoes()
    {
        using var host = new TestGame();
        using var client = new TestGame();
        client.Menu.StartMultiplayerGameAsClient();
        client.Wait(5);
        // A client with no server reports the failure on the console, which TestGame captures, and
        // stays in the main menu.
        Assert.Contains("Connected Failed!", client.Output);
        Assert.NotNull(client.Menu);
        Assert.Null(client.Node<Game>("Game"));

        using var second = new TestGame();
        Host(host);
        Join(host, second);
        host.Manager.DisconnectLocalPlayer();
        second.Wait(0.1);
        Assert.NotNull(second.Menu);
        Assert.Null(second.Node<Game>("Game"));
        Assert.Null(second.Manager.GetGameObject());
        // Input.MouseMode is a process-wide singleton, so this checks that the disconnect path
        // made the mouse visible again.
        Assert.Equal(Input.MouseModeEnum.Visible, Input.MouseMode);
    }
}
