// Stand-in for AdvanceMath.Geometry2D (2D math library): result of a containment test.
namespace AdvanceMath.Geometry2D
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }
}
