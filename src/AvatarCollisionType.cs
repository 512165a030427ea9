/*
 * Names the collision modes an avatar can use; Box is the zero default.
 */
namespace GaltaVik
{
    public enum AvatarCollisionType
    {
        Box, PerPixel, None
    }
}
