/*
 * Item effect bonuses numbered explicitly from one, so zero matches no member.
 */
namespace GaltaVik.Items
{
    public enum EffectBonus { RegenHP = 1, RegenMP = 2, RapidCharge = 3, Invisibility = 4 }
}
