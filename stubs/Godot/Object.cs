// Stand-in for Godot's object model (own code, not Godot's): objects with members by name, signals,
// Variant, StringName, NodePath, Callable, the script attributes, collections, GD, OS and Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Godot;

public enum Error { Ok = 0, Failed = 1, AlreadyInUse = 22 }

public partial class GodotObject
{
    readonly Dictionary<string, List<Callable>> signals = new();
    internal bool freed;

    public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.freed;

    internal void Check()
    {
        if (freed) throw new ObjectDisposedException(GetType().Name, "Cannot access a disposed object.");
    }

    public virtual void Free() => freed = true;

    // Members by name: C# name, or an engine name in snake_case (set_multiplayer_authority -> SetMultiplayerAuthority).
    static string Pascal(string name) => string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p[1..]));
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    MemberInfo FindMember(string name, MemberTypes kinds)
    {
        foreach (var n in new[] { name, Pascal(name) })
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMember(n, kinds, All).FirstOrDefault();
                if (m != null) return m;
            }
        return null;
    }

    internal virtual bool TryGetBuiltin(string name, out object value) { value = null; return false; }

    public Variant Get(StringName property)
    {
        Check();
        if (TryGetBuiltin(property, out var builtin)) return Variant.From(builtin);
        return FindMember(property, MemberTypes.Field | MemberTypes.Property) switch
        {
            FieldInfo f => Variant.From(f.GetValue(this)),
            PropertyInfo p => Variant.From(p.GetValue(this)),
            _ => default,
        };
    }

    public void Set(StringName property, Variant value)
    {
        Check();
        switch (FindMember(property, MemberTypes.Field | MemberTypes.Property))
        {
            case FieldInfo f: f.SetValue(this, value.To(f.FieldType)); break;
            case PropertyInfo p: p.SetValue(this, value.To(p.PropertyType)); break;
            default: GD.PrintErr("Set: no property ", property, " on ", GetType().Name); break;
        }
    }

    internal MethodInfo FindMethod(string name, int argCount)
    {
        foreach (var n in new[] { name, Pascal(name) })
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(All).FirstOrDefault(m => m.Name == n && m.GetParameters().Length >= argCount
                    && m.GetParameters().Skip(argCount).All(p => p.IsOptional || p.GetCustomAttribute<ParamArrayAttribute>() != null));
                if (m != null) return m;
            }
        return null;
    }

    internal static object Invoke(MethodBase method, object target, Variant[] args)
    {
        var ps = method.GetParameters();
        var values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            values[i] = i < args.Length ? args[i].To(ps[i].ParameterType) : ps[i].DefaultValue;
        try
        {
            return method.Invoke(target, values);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    public Variant Call(StringName method, params Variant[] args)
    {
        Check();
        var m = FindMethod(method, args.Length);
        if (m == null)
        {
            GD.PrintErr("Call: no method ", method, " on ", GetType().Name);
            return default;
        }
        return Variant.From(Invoke(m, this, args));
    }

    public Variant CallDeferred(StringName method, params Variant[] args)
    {
        Deferred(() => Call(method, args));
        return default;
    }

    public void SetDeferred(StringName property, Variant value) => Deferred(() => Set(property, value));

    void Deferred(Action action) => ((this as Node)?.tree ?? SceneTree.Current).deferred.Enqueue(() => { if (!freed) action(); });

    public Error Connect(StringName signal, Callable callable, uint flags = 0)
    {
        // Flags are ignored, and a callable already in the list is added again, so it runs once
        // for each Connect. Godot reports an error for a duplicate connection and applies flags
        // such as deferred or one-shot.
        if (!signals.TryGetValue(signal, out var list)) signals[signal] = list = new List<Callable>();
        list.Add(callable);
        return Error.Ok;
    }

    public void Disconnect(StringName signal, Callable callable)
    {
        // Removing a callable that is not connected does nothing here, while Godot prints an
        // error.
        if (signals.TryGetValue(signal, out var list)) list.Remove(callable);
    }

    internal IEnumerable<(string Signal, Callable Callable)> Connections() =>
        signals.SelectMany(s => s.Value.Select(c => (s.Key, c)));

    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        Check();
        if (signals.TryGetValue(signal, out var list))
            foreach (var callable in list.ToArray())
                if (callable.IsValid()) callable.Call(args);
        return Error.Ok;
    }

    // Engine signals as C# events over the same table.
    internal void On(string signal, Delegate handler, bool add)
    {
        if (add) Connect(signal, new Callable(handler));
        else Disconnect(signal, new Callable(handler));
    }

    public override string ToString() => $"<{GetType().Name}>";
}

public partial class RefCounted : GodotObject { }

public partial class Resource : RefCounted { }

public sealed class StringName : IEquatable<StringName>
{
    readonly string value;
    public StringName(string name) => value = name ?? "";
    public static implicit operator StringName(string from) => new(from);
    public static implicit operator string(StringName from) => from?.value;
    public static bool operator ==(StringName left, StringName right) => left?.value == right?.value;
    public static bool operator !=(StringName left, StringName right) => !(left == right);
    public bool Equals(StringName other) => other?.value == value;
    public override bool Equals(object obj) => obj is StringName s && Equals(s);
    public override int GetHashCode() => value.GetHashCode();
    public override string ToString() => value;
    public bool IsEmpty => value.Length == 0;
}

public sealed class NodePath
{
    readonly string path;
    public NodePath(string path) => this.path = path ?? "";
    public static implicit operator NodePath(string from) => new(from);
    public static implicit operator string(NodePath from) => from?.path;
    public override string ToString() => path;
}

public readonly struct Callable : IEquatable<Callable>
{
    public GodotObject Target { get; }
    public StringName Method { get; }
    public Delegate Delegate { get; }

    public Callable(GodotObject target, StringName method) { Target = target; Method = method; Delegate = null; }
    public Callable(Delegate handler) { Target = handler.Target as GodotObject; Method = handler.Method.Name; Delegate = handler; }

    internal bool IsValid() => Target == null || GodotObject.IsInstanceValid(Target);

    public Variant Call(params Variant[] args)
    {
        if (Delegate == null) return Target.Call(Method, args);
        var invoke = Delegate.GetType().GetMethod("Invoke");
        // Arguments beyond the delegate's parameter count are dropped, so a two-argument emit
        // reaches a one-parameter handler with only the first argument. Godot reports an argument
        // count mismatch instead.
        return Variant.From(GodotObject.Invoke(invoke, Delegate, args.Take(invoke.GetParameters().Length).ToArray()));
    }

    public bool Equals(Callable other) => Delegate != null ? Equals(Delegate, other.Delegate)
        : other.Delegate == null && Target == other.Target && Method == other.Method;
    public override bool Equals(object obj) => obj is Callable c && Equals(c);
    public override int GetHashCode() => Delegate?.GetHashCode() ?? HashCode.Combine(Target, Method);
}

public readonly struct Variant
{
    public object Obj { get; }
    Variant(object obj) => Obj = obj;

    internal static Variant From(object from) => from is Variant v ? v : new Variant(from);

    internal object To(Type type)
    {
        if (type == typeof(Variant)) return this;
        if (Obj == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(Obj)) return Obj;
        if (type == typeof(string)) return Obj.ToString();
        if (type == typeof(StringName)) return new StringName(Obj.ToString());
        if (type == typeof(NodePath)) return new NodePath(Obj.ToString());
        if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(Obj, CultureInfo.InvariantCulture));
        if (Obj is string s && type.IsPrimitive) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        return Convert.ChangeType(Obj, type, CultureInfo.InvariantCulture);
    }

    public override string ToString() => Obj?.ToString() ?? "<null>";

    public static implicit operator Variant(bool from) => new(from);
    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(long from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(double from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(StringName from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);
    public static implicit operator Variant(Vector3 from) => new(from);
    public static explicit operator string(Variant from) => (string)from.To(typeof(string));
    public static explicit operator GodotObject(Variant from) => (GodotObject)from.To(typeof(GodotObject));
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class ExportAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Delegate)] public sealed class SignalAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class ToolAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class GlobalClassAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Method)]
public sealed class RpcAttribute : Attribute
{
    public MultiplayerApi.RpcMode Mode { get; }
    public bool CallLocal { get; init; }
    public MultiplayerPeer.TransferModeEnum TransferMode { get; init; } = MultiplayerPeer.TransferModeEnum.Reliable;
    public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority) => Mode = mode;
}

public static class StringExtensions
{
    // The leading integer of the text, 0 if there is none.
    public static int ToInt(this string instance)
    {
        var digits = new string(instance.Trim().TakeWhile((c, i) => char.IsDigit(c) || (i == 0 && c == '-')).ToArray());
        return int.TryParse(digits, out var value) ? value : 0;
    }
}

public static class GD
{
    static string Join(object[] what) => string.Concat(what.Select(w => w is float or double
        ? Convert.ToDouble(w).ToString(CultureInfo.InvariantCulture) : w?.ToString() ?? "<null>"));
    public static void Print(params object[] what) => Console.Out.WriteLine(Join(what));
    public static void PrintErr(params object[] what) => Console.Error.WriteLine(Join(what));
    public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
}

public static class OS
{
    internal static string[] CmdlineArgs = System.Array.Empty<string>();
    public static string[] GetCmdlineArgs() => CmdlineArgs;
}

public static class Engine
{
    internal static ulong Frames;
    internal static double Time;
    static readonly Queue<double> frameTimes = new();

    internal static void Tick(double delta)
    {
        Frames++;
        Time += delta;
        frameTimes.Enqueue(Time);
        while (frameTimes.Peek() <= Time - 1.0 + 1e-9) frameTimes.Dequeue();
    }

    /// <summary>
    /// Counts the ticks whose accumulated delta lies within the last simulated second, so sixty
    /// ticks of 1/60 give 60 whatever the wall clock shows. Godot measures frames per second of
    /// real time.
    /// </summary>
    public static double GetFramesPerSecond() => frameTimes.Count;
}
