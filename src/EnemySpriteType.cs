/*
 * Sprite layout kinds for enemies; TwoFrame is zero and so the default.
 */
namespace GaltaVik
{
    public enum EnemySpriteType { TwoFrame, Directional, Humanoid, Slime, UpDown }
}
