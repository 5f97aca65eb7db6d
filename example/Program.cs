using CadMath2D;
using CadMath2D.Parameters;

// The crossing of two diagonals of the square (0,0)-(2,2).
var cross = CrossPointHelper.GetCrossPoint(new CadPoint(0, 0), new CadPoint(2, 2), new CadPoint(0, 2), new CadPoint(2, 0));
Console.WriteLine($"crossing: {F(cross.P)}");

// The circle through three points.
var circle = CircleHelper.CreateCircleFrom3P(new CadPoint(0, 0), new CadPoint(2, 0), new CadPoint(0, 2))!;
Console.WriteLine($"circle: centre {F(circle.P0)}, radius {circle.Radius:0.####}");

// A fillet of radius 1 between the x and y axes, on the side of (1,1).
var xAxis = new LineParameter(0, 0, 5, 0);
var yAxis = new LineParameter(0, 0, 0, 5);
var fillet = FilletHelper.CreateFillet(xAxis, yAxis, new CadPoint(1, 1), 1);
Console.WriteLine($"fillet: centre {F(fillet.P0)}, radius {fillet.Radius:0.####}");

// The area of a 4x3 rectangle.
var rect = new List<CadPoint> { new(0, 0), new(4, 0), new(4, 3), new(0, 3) };
Console.WriteLine($"area: {PolylineHelper.MeasureArea(rect):0.####}");

// The roots of x^3 - 6x^2 + 11x - 6.
var roots = Solvers.SolveEq([1, -6, 11, -6]).Select(r => r.Re).Order();
Console.WriteLine($"roots: {string.Join(", ", roots.Select(r => r.ToString("0.####")))}");

static string F(CadPoint p) => $"({p.X:0.####}, {p.Y:0.####})";
