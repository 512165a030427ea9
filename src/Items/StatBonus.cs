namespace GaltaVik.Items
{
    /// <summary>
    /// represents the statistical bonus to apply to an avatar when 
    /// equipping an item
    /// </summary>
    public class StatBonus
    {
        #region Variable Declarations
        /// <summary>
        /// Both fields are set only by the constructor, so a bonus never changes after creation.
        /// </summary>
        protected int value;
        protected StatTypes stat;
        #endregion

        #region Properties

        /// <summary>
        /// the value to apply
        /// </summary>
        public int Value
        {
            get { return value; }
        }

        /// <summary>
        /// the statistic to apply the bonus to
        /// </summary>
        public StatTypes Stat
        {
            get { return stat; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of a StatBonus
        /// </summary>
        /// <param name="value">the value to apply</param>
        /// <param name="stat">the statistic to apply the bonus to</param>
        public StatBonus(int value, StatTypes stat)
        {
            // No range check, so zero or negative values are stored as given.
            this.value = value;
            this.stat = stat;
        }

        #endregion
    }
}
