/*
 * A ground unit that runs to its owning player, swaps to a second model, plays a refuel animation
 * and then holds a spot behind that player. The owner is either a networked Player or a
 * SoloPlayer, and an instance with neither counts as a client copy. A client copy still updates
 * the refuel UI and animations but skips movement and signal hookup. The exported arrivedToPlayer
 * flag picks between the running phase and the refuel phase, and nothing here clears it once set.
 */
using Godot;

public partial class TankkiUkko : CharacterBody3D
{
    const int forwardSpeed = 10;
    const int FallSpeed = 150;

    /// <summary>
    /// Reused across frames: X and Z are rewritten from the heading each frame and Y is reset to
    /// zero before gravity is applied.
    /// </summary>
    Vector3 velocity = Vector3.Zero;

    public Player owner;
    [Export]
    public int ownerID;
    public SoloPlayer soloPlayerOwner;

    [Export]
    bool arrivedToPlayer = false;

    Node3D ukkoTankkaus;
    AnimationPlayer animationPlayer;
    Node3D ukkoRunning;
    Node3D ukkoModel;

    Game game;

    public override void _Ready()
    {
        ukkoTankkaus = GetNode<Node3D>("UkkoTankkaus2");
        animationPlayer = GetNode<AnimationPlayer>("UkkoRunning2/AnimationPlayer");
        ukkoRunning = GetNode<Node3D>("UkkoRunning2");
        // Points at whichever model is visible, so the Basis rotation is applied to it; it is
        // switched to the refuel model on arrival.
        ukkoModel = ukkoRunning;

        game = GetTree().Root.GetNode<Game>("Game");
    }

    /// <summary>
    /// An instance with no owner reference of either kind returns true here and stops before moving
    /// or subscribing to animation signals.
    /// </summary>
    bool IsClient()
	{
        if (owner == null && soloPlayerOwner == null)
        {
            return true;
        }
        else
        {
            return false;
        }
	}

    public override void _PhysicsProcess(double delta)
    {
        Player localPlayer = game.gameManager.localPlayer;
        if (arrivedToPlayer)
        {
            // Only the owner's own UI is changed, or any UI when there is no local player.
            if (localPlayer == null || localPlayer.GetPlayerID() == ownerID)
            {
                game.HideRefuelInfo();
            }

            // The disabled collision shape acts as a one-time guard: the model swap, the "Kaato"
            // animation and the signal hookup run only on the first arrived frame.
            if (!GetNode<CollisionShape3D>("CollisionShape3D").Disabled)
            {
                GetNode<CollisionShape3D>("CollisionShape3D").Disabled = true;
                ukkoRunning.Hide();
                ukkoTankkaus.Show();
                ukkoModel = ukkoTankkaus;
                animationPlayer = GetNode<AnimationPlayer>("UkkoTankkaus2/AnimationPlayer");
                animationPlayer.Play("Kaato");

                if (IsClient())
                {
                    return;
                }

                // For a networked owner only the server subscribes ReFuelFinished; a solo owner is
                // subscribed without that check.
                if (owner != null)
                {
                    if (Multiplayer.IsServer())
                    {
                        animationPlayer.AnimationFinished += owner.ReFuelFinished;
                    }
                }
                else
                {
                    animationPlayer.AnimationFinished += soloPlayerOwner.ReFuelFinished;
                }
            }

            if (Multiplayer.IsServer())
            {
                Vector3 dirVec;
                if (owner != null)
                {
                    // dirVec runs from forwardDirNode's parent to forwardDirNode; the multiplier
                    // mirrors it horizontally and keeps a fifth of its height, e.g. dirVec (0,1,2)
                    // places the body at parent + (0,0.2,-2).
                    dirVec = owner.forwardDirNode.GlobalPosition - owner.forwardDirNode.GetParent<Node3D>().GlobalPosition;
                    GlobalPosition = owner.forwardDirNode.GetParent<Node3D>().GlobalPosition + dirVec * new Vector3(-1, 0.2f, -1);
                }
                else
                {
                    dirVec = soloPlayerOwner.forwardDirNode.GlobalPosition - soloPlayerOwner.forwardDirNode.GetParent<Node3D>().GlobalPosition;
                    GlobalPosition = soloPlayerOwner.forwardDirNode.GetParent<Node3D>().GlobalPosition + dirVec * new Vector3(-1, 0.2f, -1);
                }
                ukkoModel.Basis = Basis.LookingAt(-dirVec);
            }
        }
        else
        {
            if (localPlayer == null || localPlayer.GetPlayerID() == ownerID)
            {
                game.ShowRefuelInfo();
            }

            // Starts "Juoksu" only when nothing is playing, so a running loop is not restarted
            // every frame.
            if (!animationPlayer.IsPlaying())
            {
                animationPlayer.Play("Juoksu");
            }

            if (IsClient())
            {
                return;
            }

            Vector3 directionToPlayer;
            if (owner != null)
            {
                directionToPlayer = owner.GlobalPosition - GlobalPosition;
            }
            else
            {
                directionToPlayer = soloPlayerOwner.GlobalPosition - GlobalPosition;
            }
            // Zeroing Y keeps the heading and the 3-unit distance check in the horizontal plane.
            directionToPlayer.Y = 0;
            ukkoModel.Basis = Basis.LookingAt(-directionToPlayer);
            if (directionToPlayer.Length() < 3)
            {
                arrivedToPlayer = true;
                if (owner != null)
                {
                    directionToPlayer = owner.GlobalPosition - GlobalPosition;
                }
                else
                {
                    directionToPlayer = soloPlayerOwner.GlobalPosition - GlobalPosition;
                }
            }

            directionToPlayer = directionToPlayer.Normalized();
            if (directionToPlayer != Vector3.Zero)
            {
                directionToPlayer = directionToPlayer.Normalized();
            }

            // Horizontal speed is 10 units per second, e.g. heading (0.6,0,0.8) gives velocity
            // (6,0,8).
            velocity.X = directionToPlayer.X * forwardSpeed;
            velocity.Y = 0;
            velocity.Z = directionToPlayer.Z * forwardSpeed;

            // Y is reset every frame, so the fall does not build up: at delta 1/60 the Y velocity
            // is -2.5 each frame.
            if (!IsOnFloor())
            {
                velocity.Y -= FallSpeed * (float)delta;
            }
            Velocity = velocity;
            MoveAndSlide();
        }
    }
}
