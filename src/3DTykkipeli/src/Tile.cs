using Godot;

[Tool]
[GlobalClass]
public partial class Tile : Resource
{

}
