// Stands in for the game's .tscn scenes, which are not written: one builder for each res:// path the code
// loads, plus the main scene. Each makes only the nodes the scripts look up or need, sets the exports,
// places and connections a scene would, and gives the animations the code plays a length. Art is blank.
using System;
using Godot;

public static class Scenes
{
    public static void Register()
    {
        Add("res://src/Main.tscn", MainScene);
        Add("res://src/MainMenu/MainMenu.tscn", MainMenu);
        Add("res://src/Game/Game1/Game.tscn", () => Game(1));
        Add("res://src/Game/Game2/Game.tscn", () => Game(2));
        for (int i = 1; i <= 3; i++) Add($"res://src/Player/Tankki{i}/SoloPlayer.tscn", SoloPlayer);
        Add("res://src/Player/Tankki3/Player.tscn", Player);
        Add("res://src/Enemy/Enemy.tscn", () => Tank(new Enemy { Name = "Enemy" }));
        Add("res://src/Camera/CameraSpringArm3D.tscn", Camera);
        Add("res://src/Ammo/BasicAmmo.tscn", () => Shell(new Ammo { Name = "Ammo" }));
        Add("res://src/Mine/BasicMine.tscn", () => Shell(new Mine { Name = "Mine" }));
        Add("res://src/Refuel/TankkiUkko.tscn", TankkiUkko);
    }

    static void Add(string path, Func<Node> builder) => PackedScene.Table[path] = builder;

    static T Add<T>(this Node parent, T child) where T : Node
    {
        parent.AddChild(child);
        return child;
    }

    // Each node a child of the one before; returns the last.
    static Node Chain(this Node parent, params Node[] nodes)
    {
        foreach (var node in nodes) parent = parent.Add(node);
        return parent;
    }

    static Node MainScene()
    {
        var manager = new GameManager { Name = "GameManager" };
        var network = manager.Add(new LocalNetwork { Name = "LocalNetwork" });
        network.Set("spawnedNodes", network.Chain(new MultiplayerSpawner { Name = "MultiplayerSpawner" }, new Node3D { Name = "SpawnedNodes" }));
        var menu = manager.Add(MainMenu());
        menu.Connect("UserNameChanged", new Callable(network, "OnUserNameInputTextChanged"));
        menu.Connect("IPChanged", new Callable(network, "OnIPInputTextChanged"));
        menu.Connect("PortChanged", new Callable(network, "OnPortInputTextChanged"));
        return manager;
    }

    static Node MainMenu()
    {
        var menu = new MainMenu { Name = "MainMenu" };
        var container = menu.Add(new VBoxContainer { Name = "MainMenuContainer" });
        container.Chain(new HBoxContainer { Name = "MapOptionsContainer" }, Options("MapOptionButton", "Map 1", "Map 2"));
        container.Chain(new HBoxContainer { Name = "TankOptionsContainer" }, Options("TankOptionButton", "Tank 1", "Tank 2", "Tank 3"));
        AudioSettings(menu);
        menu.Add(new PanelContainer { Name = "PanelContainer", Visible = false }).Add(new Label { Name = "InfoLabel", Text = "3DTykkipeli: drive, shoot the enemy and the ball" });
        return menu;
    }

    static OptionButton Options(string name, params string[] items)
    {
        var button = new OptionButton { Name = name };
        foreach (var item in items) button.AddItem(item);
        return button;
    }

    // SettingMenu with the Music and SFX sliders, their value_changed connected to the owner.
    static void AudioSettings(Control owner)
    {
        var box = owner.Chain(new PanelContainer { Name = "SettingMenu", Visible = false }, new MarginContainer { Name = "MarginContainer" }, new VBoxContainer { Name = "VBoxContainer" });
        box.Add(new HSlider { Name = "MusicHSlider", MaxValue = 1 }).Connect("value_changed", new Callable(owner, "OnMusicVolumeChanged"));
        box.Add(new HSlider { Name = "SFXHSlider", MaxValue = 1 }).Connect("value_changed", new Callable(owner, "OnSFXVolumeChanged"));
    }

    static StaticBody3D Box(string name, Vector3 position, Vector3 size)
    {
        var body = new StaticBody3D { Name = name, Position = position };
        body.Add(new CollisionShape3D { Name = "CollisionShape3D", Shape = new BoxShape3D { Size = size } });
        return body;
    }

    static T Ball<T>(T ball, Vector3 position) where T : RigidBody3D
    {
        ball.Position = position;
        ball.Add(new CollisionShape3D { Name = "CollisionShape3D", Shape = new SphereShape3D { Radius = 1 } });
        return ball;
    }

    static PackedScene Blank(string name, bool withGrassMesh = false) => new()
    {
        builder = () =>
        {
            var root = new Node3D { Name = name };
            if (withGrassMesh) root.Add(new MeshInstance3D { Name = "Grass", Mesh = new ArrayMesh() });
            return root;
        },
    };

    static Node Game(int map)
    {
        var game = new Game { Name = "Game" };
        if (map == 1)
        {
            game.Add(Box("Ground", new Vector3(110, -1, 110), new Vector3(1000, 2, 1000)));
            var objects = game.Add(new Node3D { Name = "RandomObjektit" });
            objects.Add(Box("Pillar", new Vector3(20, 3, -40), new Vector3(2, 6, 2)));
            objects.Add(Ball(new Pallo { Name = "Pallo" }, new Vector3(20, 7, -40)));
            var pallo3 = game.Add(Ball(new Pallo3 { Name = "Pallo3" }, new Vector3(40, 1, 40)));
            pallo3.Connect("body_entered", new Callable(pallo3, "OnBodyHitEvent"));
        }
        else
        {
            var terrain = game.Add(new RandomTerrain { Name = "RandomTerrain" });
            terrain.CollisionShape = terrain.Add(new CollisionShape3D { Name = "CollisionShape3D" });
            terrain.MeshInstance = terrain.Add(new MeshInstance3D { Name = "MeshInstance3D" });
            terrain.TreeScene = Blank("Tree");
            terrain.Tree2Scene = Blank("Tree2");
            terrain.GrassScene = Blank("GrassScene", true);
            game.Set("randomTerrain", terrain);
        }
        game.Chain(new Node3D { Name = "SpawnLocations" }, new Node3D { Name = "Player1", Position = new Vector3(0, map == 1 ? 2 : 30, 0) });
        game.Set("minimapCamera", game.Add(new MinimapCamera { Name = "MinimapCamera", Position = new Vector3(0, 100, 0) }));
        var canvas = game.Add(new CanvasLayer { Name = "CanvasLayer" });
        Hud(canvas.Add(new UIManager { Name = "UIManager" }));
        var pause = canvas.Add(new PauseMenu { Name = "PauseMenu", Visible = false });
        var buttons = pause.Add(new VBoxContainer { Name = "VBoxContainer" });
        foreach (var (name, text) in new[] { ("ContinueButton", "Continue"), ("SettingsButton", "Settings"), ("MainMenuButton", "Main menu"), ("QuitButton", "Quit") })
            buttons.Add(new Button { Name = name, Text = text });
        AudioSettings(pause);
        return game;
    }

    static void Hud(UIManager ui)
    {
        var enemy = ui.Chain(new EnemyInfo { Name = "EnemyInfo" }, new PanelContainer { Name = "PanelContainer" }, new MarginContainer { Name = "MarginContainer" }, new VBoxContainer { Name = "VBoxContainer" });
        enemy.Chain(new HBoxContainer { Name = "HBoxContainer" }, new ProgressBar { Name = "ProgressBar" });
        enemy.Chain(new HBoxContainer { Name = "HBoxContainer2" }, new ProgressBar { Name = "ProgressBar2", Value = 100 });

        var clock = ui.Chain(new SpeedRunClock { Name = "SpeedRunClock" }, new PanelContainer { Name = "PanelContainer" }, new VBoxContainer { Name = "VBoxContainer" });
        clock.Add(new CheckBox { Name = "CheckBox" });
        clock.Add(new MarginContainer { Name = "MarginContainer", Visible = false }).Add(new Label { Name = "Label", Text = "Done!" });

        var dashboard = ui.Add(new Dashboard { Name = "Dashboard" });
        dashboard.Set("fuelbarFillColor", new Gradient { Colors = new[] { new Color(1, 0, 0), new Color(0, 1, 0) } });
        dashboard.Set("speedMeterFillColor", new Gradient { Colors = new[] { new Color(0, 1, 0), new Color(1, 0, 0) } });
        var bars = dashboard.Chain(new VBoxContainer { Name = "VBoxContainer" }, new GridContainer { Name = "GridContainer" });
        foreach (var name in new[] { "FuelBar", "SpeedBar", "HealthBar" })
            bars.Add(new ProgressBar { Name = name }).AddThemeStyleboxOverride("fill", new StyleBoxFlat());
        dashboard.GetNode("VBoxContainer").Chain(new PanelContainer { Name = "PanelContainer" }, new Label { Name = "RefuelComingLabel", Text = "Refuel coming", Visible = false });

        var cooldowns = ui.Chain(new Buttons { Name = "Buttons" }, new GridContainer { Name = "GridContainer" });
        cooldowns.Add(new Label { Name = "ShootLabel", Text = "Shoot" });
        cooldowns.Add(new ProgressBar { Name = "ShootBar" });
        cooldowns.Add(new Label { Name = "MineLabel", Text = "Mine" });
        cooldowns.Add(new ProgressBar { Name = "MineBar" });

        ui.Chain(new ScoreTable { Name = "ScoreTable" }, new MarginContainer { Name = "MarginContainer" }, new PanelContainer { Name = "PanelContainer" }, new Label { Name = "PlayerScores" });
        ui.Add(new FpsDisplay { Name = "FpsDisplay" }).Add(new Label { Name = "FpsLabel" });
    }

    static AnimationPlayer Animations(string name, float length, bool loop)
    {
        var library = new AnimationLibrary();
        library.AddAnimation(name, new Animation { Length = length, LoopMode = loop ? Animation.LoopModeEnum.Linear : Animation.LoopModeEnum.None });
        var player = new AnimationPlayer { Name = "AnimationPlayer" };
        player.AddAnimationLibrary("", library);
        return player;
    }

    // The tank that SoloPlayer, Player and Enemy share: ForwardDir ahead of Tankki, the cannon raised 10
    // degrees with AmmoStart at its muzzle, outside the 3 x 2 x 4 body box.
    static T Tank<T>(T tank) where T : CharacterBody3D
    {
        var model = tank.Add(new Node3D { Name = "Tankki" });
        model.Add(new Node3D { Name = "ForwardDir", Position = new Vector3(0, 0, -1) });
        model.Add(new MeshInstance3D { Name = "Cannon", Position = new Vector3(0, 1, -1), RotationDegrees = new Vector3(-80, 0, 0) })
            .Add(new Node3D { Name = "AmmoStart", Position = new Vector3(0, 2.5f, 0) });
        model.Add(Animations("TankForward", 1, true));
        tank.Add(new CollisionShape3D { Name = "CollisionShapeBody", Shape = new BoxShape3D { Size = new Vector3(3, 2, 4) } });
        tank.Add(new RayCast3D { Name = "RayCast3D", TargetPosition = new Vector3(0, -2, 0) });
        return tank;
    }

    static T PlayerTank<T>(T tank) where T : CharacterBody3D
    {
        Tank(tank).Add(new Node3D { Name = "CameraOrigin", Position = new Vector3(0, 3, 0) });
        foreach (var name in new[] { "DrivingSoundPlayer", "StartSoundPlayer", "ShootAudio" }) tank.Add(new AudioStreamPlayer3D { Name = name });
        return tank;
    }

    static Node SoloPlayer()
    {
        var tank = PlayerTank(new SoloPlayer { Name = "SoloPlayer" });
        tank.GetNode("CameraOrigin").AddChild(Camera());
        return tank;
    }

    static Node Player()
    {
        var tank = PlayerTank(new Player { Name = "Player" });
        tank.Add(new RayCast3D { Name = "GroundChecker", TargetPosition = new Vector3(0, -100, 0) });
        tank.Add(new Timer { Name = "RespawnTimer", OneShot = true }).Connect("timeout", new Callable(tank, "Respawn"));
        tank.Add(new Timer { Name = "AudioTimer", OneShot = true });
        tank.Set("inputSynchronizer", tank.Add(new InputSynchronizer { Name = "InputSynchronizer" }));
        return tank;
    }

    static Node Camera()
    {
        var arm = new CameraSpringArm3D { Name = "CameraSpringArm3D", SpringLength = 8 };
        arm.Add(new Camera3D { Name = "Camera3D" });
        return arm;
    }

    static T Shell<T>(T shell) where T : Area3D
    {
        shell.Add(new CollisionShape3D { Name = "CollisionShape3D", Shape = new SphereShape3D { Radius = 0.5f } });
        shell.Add(new Explosion { Name = "Explosion", Visible = false });
        if (shell is Ammo) shell.Add(new AudioStreamPlayer3D { Name = "AudioStreamPlayer3D" });
        shell.Connect("body_entered", new Callable(shell, "OnHit"));
        return shell;
    }

    static Node TankkiUkko()
    {
        var ukko = new TankkiUkko { Name = "TankkiUkko" };
        ukko.Add(new CollisionShape3D { Name = "CollisionShape3D", Shape = new BoxShape3D { Size = new Vector3(1, 2, 1) } });
        ukko.Add(new Node3D { Name = "UkkoTankkaus2", Visible = false }).Add(Animations("Kaato", 2, false));
        ukko.Add(new Node3D { Name = "UkkoRunning2" }).Add(Animations("Juoksu", 1, true));
        return ukko;
    }
}
