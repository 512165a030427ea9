/*
 * Four input directions valued zero to three, with Left before Right, unlike AvatarDirection.
 */
namespace GaltaVik
{
    public enum InputDirection { Up, Down, Left, Right }
}
