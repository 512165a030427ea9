/*
 * Elemental kinds, with None as zero and All after the eight named elements.
 */
namespace GaltaVik
{
    public enum Element { None, Fire, Ice, Earth, Lightning, Water, Shadow, Holy, Chaos, All }
}
