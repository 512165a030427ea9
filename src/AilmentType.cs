/*
 * Enumerates ailment kinds, with None as zero and the default value.
 */
namespace GaltaVik
{
    public enum AilmentType { None, Petrify, Slow, Poison, Frozen, Dark, Stun, Poison2, Burning }
}
