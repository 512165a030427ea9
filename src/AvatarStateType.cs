/*
 * Avatar states; Num comes last, so its value, 19, equals the count of states before it.
 */
namespace GaltaVik
{
    public enum AvatarStateType 
    {
        Default, TakingDamage, Dying, Dead, Fleeing, Harassing, Pushed, Petrified, 
		Slow, Stunned, Poisoned, Frozen, Dark, Poisoned2, Burning, AutoAttack, Idle, Casting, Initiating, Num
    }
}
