/*
 * Declares one named value, 107, of the BasicEnemy enumeration.
 */
namespace GaltaVik
{
    public enum BasicEnemy { SupremeBeingForm2Left = 107 }
}
