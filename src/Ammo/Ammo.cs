using Godot;

public partial class Ammo : Area3D
{
    const float AMMOSPEED = 2.5f;
    public Vector3 velocity = Vector3.Zero; //given by player creation
    public Vector3 startForce = Vector3.Zero;
    private Player shooter; //hit detection
    public int damage { get; private set; } //ammo damage
    [Export] Vector3 gravity = Vector3.Down * 4;
    [Export] private Explosion explosion;
    private bool targetHit = false;
    [Signal]
    public delegate void AmmoSpectatingEndedEventHandler(CameraSpringArm3D camera);


    public override void _Ready()
    {
        // The "Explosion" child node replaces any exported value.
        explosion = GetNode<Explosion>("Explosion");
    }

    public Ammo()
    {
        this.damage = 50;
    }

    public void SetShooter(Player player)
    {
        this.shooter = player;
    }

    public Player GetShooter()
    {
        return this.shooter;
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        //Stop camera following on player that created ammo and unlock mouse
        if (Input.IsActionJustPressed("shoot"))
        {
            foreach (Node node in GetChildren())
            {
                if (node is CameraSpringArm3D camera)
                {
                    //Debugging
                    GD.Print("Ammo Spec ended!");
                    //Release camera and remove it as child
                    this.RemoveChild(camera);
                    // The camera is detached before the signal is sent so the receiver can take it
                    // over. Only the first camera found is released.
                    EmitSignal(SignalName.AmmoSpectatingEnded, camera);
                    break;
                }
            }       
        }   
    }
    
    //See if ammo has hit a target
    public override void _PhysicsProcess(double delta)
    {
        //Hit detection and position calculations are done in server
            if (Multiplayer.IsServer())
            {
                // Gravity is added to velocity before the move, so each frame's step already
                // includes that frame's pull. At 60 fps the velocity drops by about 0.067 per
                // frame.
                velocity += gravity * (float)delta;
                // The ammo is turned to face its current direction of travel.
                LookAt(Transform.Origin + velocity.Normalized(), Vector3.Up);
                // AMMOSPEED scales only the distance moved, not the stored velocity. A velocity of
                // 10 moves the ammo 25 units per second.
                GlobalPosition += (velocity * (float)delta) * AMMOSPEED;
            }
    }

    //Adds explosion to Ammo and shows it
    private void AddExplosion()
    {
        GD.Print("Adding explosion to ammo: ");
        explosion.Visible = true;
    }

    //Called by target to signal that it's been hit
    public void OnHit(Node3D hitTarget)
    {
        if (!Multiplayer.IsServer())
        {
            GD.Print("PAM! serverehit: " + hitTarget.Name);
        }
        GD.Print("PAM! Hit target: " + hitTarget.Name);
        // Movement stops after the first hit, so the ammo stays where it hit.
        SetPhysicsProcess(false);
        
        //Play explosion sound
        AudioStreamPlayer3D audioStreamPlayer3D = GetNode<AudioStreamPlayer3D>("AudioStreamPlayer3D");
        if (audioStreamPlayer3D != null)
        {
            audioStreamPlayer3D.Play();
        }

        //If hit target is a rigidbody3D -> applying force to it
        if (hitTarget is RigidBody3D rigidBody3D)
        {
            // The push is four times the ammo's velocity at impact.
            rigidBody3D.ApplyForce(velocity * 4);
        }

        //Handle hit stuff
        if (hitTarget is Enemy enemy)
        {
            //Kill enemy
            enemy.Hit(this);
            this.targetHit = true;
        }
        if (hitTarget is Player player)
        {
            //This makes sure ammo only does damage once per player
            targetHit = true;
            //Try hit target with ammo (ammo will deal damage, target can defend against it), true if hit, false if defemded attack
            if (player.Hit(this) && shooter != player)
            {
                //Add score to shooter ONLY IF hit did damage
                shooter.AddScore(2);
            }
        }

        //Handle camera, go thru child nodes and find camera
        foreach (Node node in GetChildren())
        {
            if (node is CameraSpringArm3D camera)
            {
                //Release camera and remove it as child
                this.RemoveChild(camera);
                EmitSignal(SignalName.AmmoSpectatingEnded, camera);
                break;
            }
        }

        //Now explosion since other stuff is done
        AddExplosion();
    }
}
