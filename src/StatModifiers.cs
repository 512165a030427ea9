/*
 * Holds six double-valued modifiers for attack, defense, intelligence, vitality, HP and MP, all
 * starting at zero.
 */
namespace GaltaVik
{
    public class StatModifiers
    {
        public double Attack { get; set; }
        public double Defense { get; set; }
        public double Intelligence { get; set; }
        public double Vitality { get; set; }
        public double HP { get; set; }
        public double MP { get; set; }

        public StatModifiers()
        {
        }
    }
}
