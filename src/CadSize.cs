namespace CadMath2D;

/// <summary>
/// Width and height of a rectangle.
/// </summary>
public class CadSize
{
    public double Width, Height;

    public CadSize() { }

    public CadSize(double width, double height)
    {
        Width = width;
        Height = height;
    }
}
