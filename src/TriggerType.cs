/*
 * Trigger kinds; Touch is zero and therefore the default value.
 */
namespace GaltaVik
{
    public enum TriggerType { Touch, Examine, FootTouch }
}
