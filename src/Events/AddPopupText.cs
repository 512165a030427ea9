/*
 * Event that spawns one popup text described by XML attributes and ends on its first Update.
 * LoadXML must run before BeginEvent. BeginEvent builds the PopupText with id, position, message,
 * scale and colour, turns auto fade-out off and hands it to the field screen.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class AddPopupText : Event
    {
        private string message;
        private Vector2 position;
        private int textID;
        private float scale = 1.0f;
        private Color color = Color.White;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public AddPopupText(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void BeginEvent()
        {
            PopupText popupText = new PopupText(fieldScreen);

            popupText.ID = textID;
            popupText.Position = position;
            popupText.LoadText(message);
            popupText.Scale = scale;
            popupText.Initialize();
            popupText.LoadContent();
            popupText.Color = color;
            popupText.AutoFadeOut = false;
            fieldScreen.AddPopupText(popupText);

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // Message, Position and TextID are required: a missing one makes Attribute return
            // null, and reading .Value on null throws. Color and Scale are optional and keep their
            // defaults of white and 1.
            message = node.Attribute("Message").Value;
            position = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
            textID = int.Parse(node.Attribute("TextID").Value);
            if (node.Attribute("Color") != null)
            {
                color = new Color(GaltaVikGame.Vector3FromString(node.Attribute("Color").Value));
            }
            if (node.Attribute("Scale") != null)
            {
                scale = GaltaVikGame.ParseFloat(node.Attribute("Scale").Value);
            }
            base.LoadXML(node);
        }
    }
}
