/*
 * Holds a character's level, experience, HP/MP and attribute values. Its static formulas grow
 * quadratically with their input and add a truncated random bonus.
 */
using System;

namespace GaltaVik
{
    public class Stats
    {
        public int Level { get; set; }
        public int Experience { get; set; }
        public int NextLevelExperience { get; set; }

        public int HP { get; set; }
        public int MaxHP { get; set; }
        public int MP { get; set; }
        public int MaxMP { get; set; }

        public int Strength { get; set; }
        public int Toughness { get; set; }
        public int Intelligence { get; set; }
        public int Vitality { get; set; }
        public float Speed { get; set; }  


        /// <summary>
        /// Example: atk 12 gives 12 + (int)11.52 = 23, plus the integer part of up to 20% of that,
        /// so 23 to 27.
        /// </summary>
        public static int CalcPhysicalDamage(int atk)
        {
            float k = .08f;
            float percentRange = .2f;
            int damage = atk + (int)(atk*atk*k);
            damage += (int)(damage * percentRange * GaltaVikGame.Random.NextDouble()); 
            return damage;
        }

        /// <summary>
        /// Example: intelligence 12 gives 5.04, raised by up to 30% to just below 6.56.
        /// </summary>
        public static float CalcSpellIntMultiplier(int intelligence)
        {
            float k = .035f;
            float percentRange = .3f;
            float intMultiplier = intelligence * intelligence * k;
            intMultiplier += (float)(intMultiplier * percentRange * GaltaVikGame.Random.NextDouble());
            return intMultiplier;

        }

        /// <summary>
        /// Example: def 12 gives 12 + 4 = 16, randomized to 16–19, then scaled by 0.33 to 5 or 6.
        /// </summary>
        public static int CalcDefenseAmount(int def)
        {
            float k = .03f;
            float percentRange = .2f;
            int amount = def + (int)(def * def * k);
            amount += (int)(amount * percentRange * GaltaVikGame.Random.NextDouble());
            amount = (int)(amount * .33f);
            return amount;
        }
    }
}
