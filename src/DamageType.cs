/*
 * Damage categories; the first member has value zero and is the default.
 */
namespace GaltaVik
{
    public enum DamageType { Phyicical, Magic, Ailment }
}
