// Stand-in for AdvanceMath (2D math library): the tolerance constant the project added to it.
namespace AdvanceMath
{
    public static class Constants
    {
        public const float EPSILON = 1e-5f;
    }
}
