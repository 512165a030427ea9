/*
 * Eight stat kinds, valued zero to seven in the order listed.
 */
namespace GaltaVik
{
    public enum StatTypes
    {
        ATK, DEF, STR, TGH, VIT, INT, HP, MP
    }
}
