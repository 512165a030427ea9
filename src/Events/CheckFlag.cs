using System;
using System.Xml.Linq;

namespace GaltaVik.Events
{
	/// <summary>
	/// Event to check is a flag is set or not
	/// </summary>
	public class CheckFlag : Event
	{
		// events corresponding to 0 or 1 (false or true)
		Event trueEvent;
		Event falseEvent;

		private int flagID = 0;
		private bool asynchronous = true;
		public override bool Asynchronous
		{
			get { return this.asynchronous; }
		}

		/// <summary>
		/// Reads the flag at query time, so the answer can differ from the branch chosen in
		/// BeginEvent if the flag changes in between.
		/// </summary>
		public override bool HasSubEvents
		{
			get {
				if(GaltaVikGame.GameLog.GetFlagState(flagID))
					return trueEvent != null && trueEvent.HasSubEvents; 
				else
					return falseEvent != null && falseEvent.HasSubEvents; 
			}
		}

		public CheckFlag(FieldScreen fieldScreen)
			: base(fieldScreen)
		{

		}

		/// <summary>
		/// base.LoadXML is not called, so ID, SkipEventID and the other common attributes on this
		/// node are ignored.
		/// </summary>
		public override void LoadXML(XElement node)
		{
			// parse element contents
			this.flagID = int.Parse(node.Attribute("FlagID").Value);
			if (node.Attribute("Asynchronous") != null)
				this.asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);

			Event testEvent;
			// iterate children - True or False
			foreach (XElement valueNode in node.Elements())
			{
				testEvent = null;
				// make sure it has sub elements
				if (valueNode.FirstNode != null)
				{
					// Event.LoadXML reads the branch's events from under the first child element
					// of the True/False node.
					testEvent = new Event(fieldScreen);
					testEvent.LoadXML(valueNode);
					testEvent.Initialize();
					testEvent.LoadContent();
				}

				// Any child not named True becomes the false branch, and a later child replaces an
				// earlier one. A branch element with no content leaves that branch null.
				if (valueNode.Name == "True")
					this.trueEvent = testEvent;
				else
					this.falseEvent = testEvent;
			}
		}

        public override void BeginEvent()
        {
			// check the value; launch the appropriate event
			if (GaltaVikGame.GameLog.GetFlagState(flagID))
			{
				if(trueEvent != null)
				{
					trueEvent.BeginEvent();
					// The branch is begun here and prepended to the screen queue, so it runs ahead
					// of what follows. This event itself ends on its next Update.
					this.fieldScreen.PrependEventToQueue(trueEvent);
				}
			}
			else
			{
				if (falseEvent != null)
				{
					falseEvent.BeginEvent();
					this.fieldScreen.PrependEventToQueue(falseEvent);
				}
			}

            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {

            EndEvent();

            base.Update(gameTime);
        }
	}
}
