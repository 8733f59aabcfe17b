// Stands in for what Godot's C# source generator writes for the project's classes: the names and events of
// each [Signal] delegate, and the PropertyName names that the code uses.
using Godot;

public partial class Ammo
{
    /// <summary>
    /// Godot's generated SignalName derives from the base class's SignalName and its events use a
    /// backing delegate, while this one holds only the declared name and connects a Callable.
    /// </summary>
    public class SignalName { public static readonly StringName AmmoSpectatingEnded = "AmmoSpectatingEnded"; }
    public event AmmoSpectatingEndedEventHandler AmmoSpectatingEnded
    {
        add => Connect(SignalName.AmmoSpectatingEnded, new Callable(value));
        remove => Disconnect(SignalName.AmmoSpectatingEnded, new Callable(value));
    }
}

public partial class Enemy
{
    public class SignalName
    {
        public static readonly StringName EnemyHit = "EnemyHit";
        public static readonly StringName EnemyDied = "EnemyDied";
    }
    public event EnemyHitEventHandler EnemyHit
    {
        add => Connect(SignalName.EnemyHit, new Callable(value));
        remove => Disconnect(SignalName.EnemyHit, new Callable(value));
    }
    public event EnemyDiedEventHandler EnemyDied
    {
        add => Connect(SignalName.EnemyDied, new Callable(value));
        remove => Disconnect(SignalName.EnemyDied, new Callable(value));
    }
}

public partial class Pallo
{
    public class SignalName { public static readonly StringName EnemyDied = "EnemyDied"; }
    public class PropertyName { public static readonly StringName vector3 = "vector3"; }
    public event EnemyDiedEventHandler EnemyDied
    {
        add => Connect(SignalName.EnemyDied, new Callable(value));
        remove => Disconnect(SignalName.EnemyDied, new Callable(value));
    }
}

public partial class MainMenu
{
    public class SignalName
    {
        public static readonly StringName UserNameChanged = "UserNameChanged";
        public static readonly StringName IPChanged = "IPChanged";
        public static readonly StringName PortChanged = "PortChanged";
    }
    public event UserNameChangedEventHandler UserNameChanged
    {
        add => Connect(SignalName.UserNameChanged, new Callable(value));
        remove => Disconnect(SignalName.UserNameChanged, new Callable(value));
    }
    public event IPChangedEventHandler IPChanged
    {
        add => Connect(SignalName.IPChanged, new Callable(value));
        remove => Disconnect(SignalName.IPChanged, new Callable(value));
    }
    public event PortChangedEventHandler PortChanged
    {
        add => Connect(SignalName.PortChanged, new Callable(value));
        remove => Disconnect(SignalName.PortChanged, new Callable(value));
    }
}
