/*
 * Holds six exported face flags and integer grid coordinates as a resource; setPosition only
 * writes the coordinates.
 */
using Godot;

[Tool]
[GlobalClass]
public partial class Tile : Resource
{
    [Export] private bool _renderLeft = true, _renderRight = true, _renderTop = true, _renderBottom = true, _renderFront = true, _renderBack = true;

    [Export] private int _x, _y, _z;

    public Tile()
    {
        
    }

    public void setPosition(int x, int y, int z)
    {
        _x = x;
        _y = y;
        _z = z;
    }
}
