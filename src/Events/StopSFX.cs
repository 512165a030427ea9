/*
 * Stops a sound effect named by the SFXName attribute when the event begins. The event is
 * asynchronous and ends on its first Update, so gameplay does not wait on it.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace GaltaVik.Events
{
	class StopSFX : Event
	{
        string sfxName;

        public override bool Asynchronous
        {
            get { return true; }
        }

		public StopSFX(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
            GaltaVikGame.StopSFX(sfxName);

			base.BeginEvent();
		}

		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			EndEvent();

			base.Update(gameTime);
		}

		#region Input
		/// <summary>
		/// Loads the event from an XML node
		/// </summary>
		public override void LoadXML(XElement node)
		{
			sfxName = node.Attribute("SFXName").Value;

			// finish loading
			base.LoadXML(node);
		}
		#endregion
	}
}
