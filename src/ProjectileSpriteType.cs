/*
 * Whether a projectile sprite varies by direction; NonDirectional is the zero default.
 */
namespace GaltaVik
{
    public enum ProjectileSpriteType
    {
        NonDirectional, Directional
    }
}
