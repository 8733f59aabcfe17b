/*
 * Grows the node by 0.3 each physics tick while visible until its X scale passes 8, then shrinks
 * it by 0.5 per tick, and the server frees the parent.
 */
using Godot;

public partial class Explosion : Node3D
{
    private float maxSize = 8;
    /// <summary>
    /// Flips once from growing to shrinking and is never set back.
    /// </summary>
    private bool maxReached = false;

    public override void _PhysicsProcess(double delta)
    {
        if (Visible)
        {
            if (!maxReached)
            {
                Scale += new Vector3(0.3f, 0.3f, 0.3f);
                if (Scale.X > maxSize)
                {
                    maxReached = true;
                }
            }
            else
            {
                Scale -= new Vector3(0.5f, 0.5f, 0.5f);
                // The parent is only freed on the server, once the X scale drops below 1.
                if (Scale.X < 1 && Multiplayer.IsServer())
                {
                    GetParent().QueueFree();
                }
            }
        }
    }
}
