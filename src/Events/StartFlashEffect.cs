/*
 * An asynchronous event that puts a configured flash effect on the field screen. LoadXML fills the
 * colour, frequency, lerp flag and optional opacity bounds. Initialize then builds the effect from
 * those fields, so LoadXML has to run first or the effect gets default and zero values. BeginEvent
 * makes it the screen's current effect, and the first Update ends the event while the flash keeps
 * running on the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GaltaVik;
using System.Xml.Linq;


namespace GaltaVik.Events
{
    class StartFlashEffect : Event
    {
        protected Effects.FlashEffect flashEffect;
        protected Color flashColor;
        protected bool flashLerp;
        protected float flashFrequency;
        public override bool Asynchronous { get { return true; } }

        /// <summary>
        /// Defaults kept when the XML has no MaxOpacity or MinOpacity attribute.
        /// </summary>
        protected float maxOpacity = 0.8f;
        protected float minOpacity = 0.5f;

        public StartFlashEffect(FieldScreen fieldScreen)
            : base(fieldScreen)
        { }

        public override void Initialize()
        {
            base.Initialize();

            flashEffect = new GaltaVik.Effects.FlashEffect(fieldScreen);
            flashEffect.Initialize();
            flashEffect.LoadContent();
            flashEffect.Color = flashColor;
            flashEffect.Lerp = flashLerp;
            flashEffect.Frequency = flashFrequency;
            flashEffect.MaxOpacity = maxOpacity;
            flashEffect.MinOpacity = minOpacity;
        }

        public override void BeginEvent()
        {
            fieldScreen.CurrentEffect = flashEffect;

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // FlashColor, FlashFrequency and FlashLerp are required: if one is absent, Attribute
            // returns null and reading Value throws. The two opacity attributes below are checked
            // first.
            flashColor = new Color(GaltaVikGame.Vector3FromString(node.Attribute("FlashColor").Value));
            flashFrequency = GaltaVikGame.ParseFloat(node.Attribute("FlashFrequency").Value);
            flashLerp = bool.Parse(node.Attribute("FlashLerp").Value);

            if (node.Attribute("MaxOpacity") != null)
                maxOpacity = GaltaVikGame.ParseFloat(node.Attribute("MaxOpacity").Value);
            if (node.Attribute("MinOpacity") != null)
                minOpacity = GaltaVikGame.ParseFloat(node.Attribute("MinOpacity").Value);

            base.LoadXML(node);
        }
    }
}
