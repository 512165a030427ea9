/*
 * Facing directions numbered from one, so the zero default matches no member.
 */
namespace GaltaVik
{
    public enum AvatarDirection
    {
        Up = 1,
        Down = 2,
        Right = 3, 
        Left = 4
    }
}
