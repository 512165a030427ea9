/*
 * Event that asks the game to show intro screen set 2, 3 or 4 at begin and ends on its first
 * update.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class ShowIntroScreens : Event
    {
        /// <summary>
        /// Any other value shows nothing, but the event still begins and ends as usual.
        /// </summary>
        private int screenSetNumber = 2;

        public override bool Asynchronous
        {
            get { return true; }
        }


        public ShowIntroScreens(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            if (screenSetNumber == 2)
            {
                fieldScreen.GaltaVikGame.ShowIntroScreen2();
            }
            else if (screenSetNumber == 3)
            {
                fieldScreen.GaltaVikGame.ShowIntroScreen3();
            }
            else if(screenSetNumber == 4)
            {
                fieldScreen.GaltaVikGame.ShowIntroScreen4();
            }
            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            // base.LoadXML runs first here. ScreenSetNumber is required, so the default of 2 only
            // holds before LoadXML.
            base.LoadXML(node);
            screenSetNumber = int.Parse(node.Attribute("ScreenSetNumber").Value);
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}
