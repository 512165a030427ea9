using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    /// <summary>
    /// Plays a song through the field screen
    /// </summary>
    class PlayGlobalMusic : Event
    {
        private string songName;

        // asynchronous mean gameplay continues
        public override bool Asynchronous
        {
            get { return true; }
        }

        public PlayGlobalMusic(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            this.fieldScreen.PlayMusic(songName);
            
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // The song keeps playing after this, so the event ends on its first update. Being
            // asynchronous, gameplay never waited on it.
            EndEvent();

            base.Update(gameTime);
        }

        /// <summary>
        /// Loads the event from an XML node
        /// </summary>
        public override void LoadXML(XElement node)
        {
            // A missing SongName attribute makes Attribute return null, so loading throws here.
            this.songName = node.Attribute("SongName").Value;
            
            base.LoadXML(node);
        }
    }
}
