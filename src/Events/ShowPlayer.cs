/*
 * Makes the field screen's player visible as soon as the event begins, then finishes on its first
 * update. It reports itself as asynchronous and keeps no state of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Events
{
    class ShowPlayer:Event
    {
        float opacity;

        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }
        #region Constructor
        public ShowPlayer(FieldScreen fieldScreen) : base(fieldScreen){}
        #endregion

        #region Action
        public override void BeginEvent()
        {
            this.fieldScreen.Player.Visible = true;
            
            base.BeginEvent();
        }

        #endregion

        #region Updating

        public override void Update(GameTime gameTime)
        {

            // EndEvent runs before base.Update, so the event completes during the first update
            // after BeginEvent.
            EndEvent();
            base.Update(gameTime);
        }


        #endregion
    }
}
