/*
 * Covers the solo game on map 1: start, driving, cannon limits, shooting, hits, refuelling, clock,
 * minimap and camera. Tank starts the game and moves Enemy1 far away, and ShootEnemy moves it back
 * into the line of fire before a shot. Timings are game seconds advanced through TestGame, so each
 * assertion rests on how long the tree was stepped. HUD values are read from the UI's Range
 * controls, and console text such as "Pew!" counts shots.
 */
using Godot;
using Xunit;

public class SoloGameTests
{
    /// <summary>
    /// UI is the HUD root, and Bars and Health are relative to it, ready for TestGame.Bar.
    /// </summary>
    const string UI = "Game/CanvasLayer/UIManager/", Bars = "EnemyInfo/PanelContainer/MarginContainer/VBoxContainer/", Health = Bars + "HBoxContainer/ProgressBar";

    // A solo game on map 1 with the enemy out of the way.
    static SoloPlayer Tank(TestGame game)
    {
        var tank = game.StartSolo().GetNode<SoloPlayer>("SoloPlayer");
        // At (200,1,200) the enemy is out of reach of the tank and of shells fired straight ahead.
        game.Node<Enemy>("Game/Enemy1").GlobalPosition = new Vector3(200, 1, 200);
        return tank;
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(expected.DistanceTo(actual) < tolerance, $"{expected} != {actual}");

    static void OnMinimap(TestGame game, Vector3 at, float tolerance = 0.01f) =>
        Near(new Vector3(at.X, 100, at.Z), game.Node<Node3D>("Game/MinimapCamera").GlobalPosition, tolerance);

    // Puts Enemy1 where the shell comes down, shoots and waits for the hit.
    static Ammo ShootEnemy(TestGame game)
    {
        // With the cannon untouched, a shot from the origin comes down near (0,1,−40), so the
        // enemy is placed there. The 1.5 s wait covers the flight.
        game.Node<Enemy>("Game/Enemy1").GlobalPosition = new Vector3(0, 1, -40);
        game.Tap("shoot");
        var shell = game.Node<Ammo>("Ammo");
        game.Wait(1.5);
        return shell;
    }

    static bool Alive(GodotObject thing) => GodotObject.IsInstanceValid(thing);

    /// <summary>
    /// n occurrences of "Pew!" split the output into n+1 pieces, so subtracting one counts the
    /// shots fired.
    /// </summary>
    static int Shots(TestGame game) => game.Output.Split("Pew!").Length - 1;

    [Fact]
    public void StartSolo()
    {
        using var game = new TestGame();
        Assert.Equal(3, game.StartSolo(1, 3).tankNumber);
        var enemy = game.Node<Enemy>("Game/Enemy1").GlobalPosition;
        var tank = game.Node<SoloPlayer>("Game/SoloPlayer");
        Near(new Vector3(0, 1, 0), tank.GlobalPosition);
        // The enemy spawns inside the square from −40 to 260 on X and Z, on the ground at y 1.
        Assert.True(enemy.X is >= -40 and <= 260 && enemy.Z is >= -40 and <= 260);
        Assert.Equal(1, enemy.Y, 2);
        Assert.Equal(100, game.Bar(Health));
        // The score table and mine bar are multiplayer-only and stay hidden in solo.
        Assert.False(game.Node<Control>(UI + "ScoreTable").Visible || game.Node<Control>(UI + "Buttons/GridContainer/MineBar").Visible);
        tank.GlobalPosition = new Vector3(9, 1, 9);
        game.Wait(0.1);
        OnMinimap(game, tank.GlobalPosition);
    }

    [Fact]
    public void Drive()
    {
        using var game = new TestGame();
        var tank = Tank(game);
        game.Press("move_forward");
        game.Wait(3.5);
        // After 3.5 s held, speed is capped at 20, and fuel has fallen to 65 when rounded to whole
        // units.
        Assert.Equal(20, tank.speed);
        Assert.Equal(65, tank.currentFuel, 0);
        Assert.Equal(20, game.Bar("Dashboard/VBoxContainer/GridContainer/SpeedBar"));
        game.Press("move_right");
        game.Wait(1);
        game.Release("move_forward");
        game.Release("move_right");
        game.Wait(3);
        Assert.Equal(0, tank.speed);
        // Coasting for 3 s after release brings speed to 0. The right turn has carried the tank
        // past 30 on X and below −30 on Z, while it stays on the ground at y≈1.
        Assert.True(tank.GlobalPosition is { X: > 30, Y: > 0.99f and < 1.01f, Z: < -30 });
        var dash = game.Node<Dashboard>(UI + "Dashboard");
        var fuel = dash.GetNode<ProgressBar>("VBoxContainer/GridContainer/FuelBar");
        Assert.Equal(tank.currentFuel, fuel.Value, 3);
        // The fuel bar's fill colour is the dashboard gradient sampled at fuel/100, so 65 fuel
        // samples at 0.65.
        Assert.Equal(((Gradient)(GodotObject)dash.Get("fuelbarFillColor")).Sample(tank.currentFuel / 100), ((StyleBoxFlat)(GodotObject)fuel.Get("theme_override_styles/fill")).BgColor);
        game.Press("move_back");
        game.Wait(1);
        Assert.True(tank.speed < -5);
        tank.GlobalPosition += new Vector3(0, 30, 0);
        game.Wait(2);
        tank.GlobalPosition += new Vector3(0, 10, 0);
        game.Wait(0.25);
        // After the 30-unit drop and landing, a 10-unit lift and 0.25 s must leave it above y 8.
        // The tank has to fall from rest, not keep its old falling speed.
        Assert.True(tank.GlobalPosition.Y > 8, "a tank that landed falls from rest again");
    }

    [Fact]
    public void Cannon()
    {
        using var game = new TestGame();
        var cannon = Tank(game).GetNode<Node3D>("Tankki/Cannon");
        game.Press("raise_cannon");
        game.Wait(0.5);
        // Raising for half a second reaches −49° on X, compared to one decimal place. One more
        // second runs into the upper limit near 0°.
        Assert.Equal(-49, cannon.RotationDegrees.X, 1);
        game.Wait(1);
        Assert.InRange(cannon.RotationDegrees.X, -0.01, 1);
        game.Release("raise_cannon");
        game.Press("lower_cannon");
        game.Wait(2);
        // Lowering for 2 s stops at the lower limit between −91° and −90°.
        Assert.InRange(cannon.RotationDegrees.X, -91, -90);
        game.Release("lower_cannon");
    }

    [Fact]
    public void Shoot()
    {
        using var game = new TestGame();
        var tank = Tank(game);
        var muzzle = tank.GetNode<Node3D>("Tankki/Cannon/AmmoStart").GlobalPosition;
        game.Tap("shoot");
        var shell = game.Node<Ammo>("Ammo");
        // Firing moves the camera arm onto the shell.
        Assert.NotNull(shell.GetNodeOrNull("CameraSpringArm3D"));
        Assert.True(game.Bar("Buttons/GridContainer/ShootBar") < 0.1);
        game.Wait(28 / 60.0);
        // After 28 frames at 60 fps the shell is 14.77 units ahead of the muzzle and 1.355 above
        // it, within 0.1. The minimap follows it less closely, within 0.6.
        Near(muzzle + new Vector3(0, 1.355f, -14.77f), shell.GlobalPosition, 0.1f);
        OnMinimap(game, shell.GlobalPosition, 0.6f);
        game.Tap("shoot");
        Assert.NotNull(tank.GetNodeOrNull("CameraOrigin/CameraSpringArm3D"));
        // The second tap comes during the cooldown, so the count stays at one shot, while the
        // camera arm is back on the tank.
        Assert.Equal(1, Shots(game));
        game.Wait(2);
        Assert.False(Alive(shell));
    }

    [Fact]
    public void HitEnemy()
    {
        using var game = new TestGame();
        Tank(game);
        var shell = ShootEnemy(game);
        Assert.Equal(50, game.Node<Enemy>("Game/Enemy1").GetHealth());
        Assert.Equal(50, game.Bar(Health));
        // OnHit is called directly with a second enemy's name to check that it fills the second
        // bar.
        game.Node<EnemyInfo>(UI + "EnemyInfo").OnHit("Enemy2", 50);
        Assert.Equal(50, game.Bar(Bars + "HBoxContainer2/ProgressBar2"));
        var boom = shell.GetNode<Node3D>("Explosion");
        float max = 0, last = 0;
        // The loop steps one frame at a time, at most 99, while the shell lives, and keeps the
        // largest and the last explosion scale. The explosion must grow past 8 and shrink below
        // 1.5 before the shell is freed.
        for (int i = 0; i < 99 && Alive(shell); i++, game.Wait(1 / 60.0)) max = System.Math.Max(max, last = boom.Scale.X);
        Assert.True(max > 8 && last < 1.5 && !Alive(shell));
        // This wait, with the 1.5 s in ShootEnemy and the loop's frames, clears the 3 s cooldown
        // before the killing shot.
        game.Wait(1.5);
        ShootEnemy(game);
        Assert.Equal(0, game.Bar(Health));
        Assert.Contains("Enemy dead!", game.Output);
    }

    [Fact]
    public void Refuel()
    {
        using var game = new TestGame();
        var tank = Tank(game);
        var label = game.Node<Label>(UI + "Dashboard/VBoxContainer/PanelContainer/RefuelComingLabel");
        tank.currentFuel = 0.4f;
        game.Wait(1 / 60.0);
        var ukko = game.Node<TankkiUkko>("TankkiUkko");
        // Fuel under 1 summons the figure at once, 70 units off on X and Z from the tank at the
        // origin and 10 units up.
        Near(new Vector3(70, 10, 70), ukko.GlobalPosition);
        game.Wait(0.1);
        Assert.True(label.Visible);
        game.Wait(10.5);
        Assert.True((bool)ukko.Get("arrivedToPlayer").Obj);
        // Fuel stays at 0.4 while the figure has arrived and the tank stands still. It becomes 100
        // two seconds later, when the figure is freed and the label hidden.
        Assert.Equal(0.4f, tank.currentFuel);
        game.Wait(2);
        Assert.Equal(100, tank.currentFuel);
        Assert.False(Alive(ukko) || label.Visible);
    }

    [Fact]
    public void SpeedrunClock()
    {
        using var game = new TestGame();
        Tank(game);
        var clock = game.Node<CheckBox>(UI + "SpeedRunClock/PanelContainer/VBoxContainer/CheckBox");
        game.Wait(61.75);
        // The clock has run 0.5 s in StartSolo plus 61.75 s here, 62.25 s in all, so its text
        // starts "01:02:2".
        Assert.StartsWith("01:02:2", clock.Text);
        ShootEnemy(game);
        game.Wait(2);
        ShootEnemy(game);
        // Killing Enemy1 alone leaves the clock running. It stops, with its checkbox set, only
        // once the rolling ball has taken the second enemy's bar to 0, and the text then stays
        // frozen.
        Assert.False(clock.ButtonPressed);
        game.Node<RigidBody3D>("Game/RandomObjektit/Pallo").LinearVelocity = new Vector3(5, 0, 0);
        game.Wait(2);
        Assert.Equal(0, game.Bar(Bars + "HBoxContainer2/ProgressBar2"));
        Assert.True(clock.ButtonPressed);
        var text = clock.Text;
        game.Wait(1);
        Assert.Equal(text, clock.Text);
    }

    [Fact]
    public void FallenEnemy()
    {
        using var game = new TestGame();
        Tank(game);
        ShootEnemy(game);
        game.Wait(2);
        ShootEnemy(game);
        var enemy = game.Node<Enemy>("Game/Enemy1");
        game.Wait(15);
        // A killed enemy is not freed at once: 15 s later it still exists below y −150, and about
        // 2.5 s after that it is gone.
        Assert.True(Alive(enemy) && enemy.GlobalPosition.Y < -150);
        game.Wait(2.5);
        Assert.Null(game.Node<Enemy>("Game/Enemy1"));
    }

    [Fact]
    public void FpsAndMinimap()
    {
        using var game = new TestGame();
        var tank = Tank(game);
        game.Press("move_forward");
        game.Press("move_left");
        game.Wait(1);
        game.Release("move_forward");
        game.Release("move_left");
        game.Wait(2);
        Assert.True(tank.GlobalPosition.X < -1);
        OnMinimap(game, tank.GlobalPosition);
        // With the tree stepped at the test's frame rate, the label shows 60 FPS.
        Assert.Equal("FPS: 60", game.Node<Label>(UI + "FpsDisplay/FpsLabel").Text);
    }

    [Fact]
    public void ShootCooldownIs3sAndAStrayShellGoesAfter20s()
    {
        using var game = new TestGame();
        Tank(game);
        game.Tap("shoot");
        var shell = game.Node<Ammo>("Ammo");
        // Zero gravity keeps the shell flying without landing, so only its lifetime can remove it.
        shell.Set("gravity", Vector3.Zero);
        game.Wait(2.85);
        game.Tap("shoot");
        // At 2.85 s the cooldown still refuses a shot. About 0.1 s later, past 3 s, the next one
        // is fired.
        Assert.Equal(1, Shots(game));
        game.Wait(0.1);
        game.Tap("shoot");
        Assert.Equal(2, Shots(game));
        game.Wait(16.5);
        // Counting the waits and the 2-frame taps, the shell is just under 20 s old here and is
        // freed within the next half second.
        Assert.True(Alive(shell));
        game.Wait(0.5);
        Assert.False(Alive(shell));
    }

    [Fact]
    public void FuelStopsAtZeroAndTheTankStops()
    {
        using var game = new TestGame();
        var tank = Tank(game);
        tank.currentFuel = 1;
        game.Press("move_forward");
        game.Wait(2);
        Assert.Equal(0, tank.currentFuel);
        Assert.Equal(0, tank.speed);
        Assert.NotNull(game.Node<TankkiUkko>("TankkiUkko"));
    }

    [Fact]
    public void CameraTurnsWithTheMouseOnlyWhileCaptured()
    {
        using var game = new TestGame();
        var arm = Tank(game).GetNode<Node3D>("CameraOrigin/CameraSpringArm3D");
        Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(100, 1000) });
        game.Wait(1 / 60.0);
        // A relative x of 100 turns the arm to −0.5 rad. The y of 1000 would tilt it far past
        // −80°, so pitch is clamped there.
        Assert.Equal(-0.5f, arm.Rotation.Y, 3);
        Assert.Equal(Mathf.DegToRad(-80), arm.Rotation.X, 3);
        Input.MouseMode = Input.MouseModeEnum.Visible;
        Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(100, 0) });
        game.Wait(1 / 60.0);
        // With the mouse visible, motion is ignored and yaw stays at −0.5.
        Assert.Equal(-0.5f, arm.Rotation.Y, 3);
    }
}
