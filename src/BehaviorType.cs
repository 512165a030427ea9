/*
 * Behavior kinds; Patrol has value zero and is therefore the default.
 */
namespace GaltaVik
{
    public enum BehaviorType { Patrol, HitAndRun, Harass, CirclePoint }
}
