/*
 * Holds an ID together with hit point, experience, attribute point and spell ID values, all set in
 * the constructor and exposed only through getters.
 */
namespace GaltaVik
{
    public class LevelUp
    {
        protected int id;
        public int ID
        {
            get { return this.id; }
        }

        protected int attributePoints;
        public int AttributePoints
        {
            get { return this.attributePoints; }
        }

        protected int xp;
        public int XP
        {
            get { return this.xp; }
        }

        protected int hp;
        public int HP
        {
            get { return this.hp; }
        }

        protected int spellID;
        public int SpellID
        {
            get { return this.spellID; }
        }

        /// <summary>
        /// The arguments come in the order id, hp, xp, attributePoints, spellID, which differs from
        /// the order the properties are declared in, so positional callers must follow this list.
        /// </summary>
        public LevelUp(int id, int hp, int xp, int attributePoints, int spellID)
        {
            this.id = id;
            this.hp = hp;
            this.xp = xp;
            this.attributePoints = attributePoints;
            this.spellID = spellID;
        }
    }
}
