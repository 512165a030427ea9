using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    /// <summary>
    /// An event that fades the FieldScreen in or out
    /// </summary>
    class FadeScreen : Event
    {
        #region Variable Declarations

        //the speed of the fade
        private float speed;

        //whether the fade is to fade in or fade out
        private bool fadeOut;

        /// <summary>
        /// Stays false, so the fade blocks, unless the XML gives an Asynchronous attribute.
        /// </summary>
        private bool asynchronous;
 
        //the timer
        private Timer timer = new Timer();

        #endregion

        #region Properties
        public override bool Asynchronous
        {
            get { return asynchronous; }
        }
        #endregion


        /// <summary>
        /// creates a new instance of a fadeScreen event
        /// </summary>
        /// <param name="fieldScreen">the fieldscreen to fade</param>
        public FadeScreen(FieldScreen fieldScreen)
            : base(fieldScreen)
        {}

        /// <summary>
        /// begins the event by starting the fade timer
        /// </summary>
        public override void BeginEvent()
        {
            // Speed is handed to the timer unchanged as the fade length.
            timer.Play(speed);

            base.BeginEvent();
        }

        /// <summary>
        /// updates the event
        /// </summary>
        /// <param name="gameTime">the current gametime</param>
        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            if (this.timer.Complete)
            {

                // Snap to the end value on completion so the fade always finishes exactly at 0 or
                // 1, whatever CounterPercent last read.
                if (fadeOut)
                    fieldScreen.Opacity = 0.0f;
                else
                    fieldScreen.Opacity = 1.0f;

                EndEvent();
            } else
            {
               
                    // Fading out inverts the progress: a quarter of the way through, opacity is
                    // 0.75.
                    if (fadeOut)
                        fieldScreen.Opacity = 1.0f - timer.CounterPercent;
                    else
                        fieldScreen.Opacity = timer.CounterPercent;
                
            }


            base.Update(gameTime);
        }

        /// <summary>
        /// load the xml representation of the event
        /// </summary>
        /// <param name="node">the xelement to load from</param>
        public override void LoadXML(XElement node)
        {
            // Any Direction other than "out" in any case means fade in. A missing Direction or
            // Speed attribute throws.
            fadeOut = node.Attribute("Direction").Value.ToUpper() == "OUT";
            this.speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            if (node.Attribute("Asynchronous") != null)
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
                
            base.LoadXML(node);
        }
    }
}
