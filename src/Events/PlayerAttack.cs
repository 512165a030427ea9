/*
 * Runs a player attack as an event that reports itself as not asynchronous. BeginEvent starts the
 * player's attack timer. Each Update then advances that timer and refreshes the player's sprite
 * sheet, and the event ends itself once the player is no longer attacking.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    class PlayerAttack : Event
    {
        #region Properties

        public override bool Asynchronous
        {
            get { return false; }
        }

        #endregion

        #region Initialization Methods

        public PlayerAttack(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        #endregion

        #region Methods

        public override void BeginEvent()
        {
            fieldScreen.Player.StartAttackTimer();
            fieldScreen.Player.UpdateSpriteSheet();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            fieldScreen.Player.UpdateAttackTimer(gameTime);
            fieldScreen.Player.UpdateSpriteSheet();

            if (!fieldScreen.Player.IsAttacking)
            {
                EndEvent();
            }
            base.Update(gameTime);
        }

        #endregion
    }
}
