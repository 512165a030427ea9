/*
 * Links a rectangular map area to an event ID, and BeginEvent asks the game to queue that event.
 * The constructor parses the trigger type string into TriggerType, ignoring case. Intersected is a
 * flag that callers set and read.
 */
using System;

using Microsoft.Xna.Framework;

namespace GaltaVik
{
	public class Trigger
	{
		#region Variables

		protected TriggerType triggerType;
		protected int eventID;
		protected Rectangle bounds;
		protected FieldScreen fieldScreen;

		private bool intersected = false;

		#endregion

		#region Properties

		public int EventID
		{
			get { return eventID; }
		}

		public Rectangle Bounds
		{
			get { return bounds; }
		}

		public bool Intersected
		{
			get { return intersected; }
			set { intersected = value; }
		}

		public TriggerType TriggerType
		{
			get { return triggerType; }
		}

		#endregion

		#region Constructors

		public Trigger(string triggerType, int eventID, Rectangle bounds, FieldScreen fieldScreen)
		{
			// Enum.Parse ignores case here and throws ArgumentException for a name that is not a
			// TriggerType.
			this.triggerType = (TriggerType)Enum.Parse(typeof(TriggerType), triggerType, true);
			this.eventID = eventID;
			this.bounds = bounds;
			this.fieldScreen = fieldScreen;
		}

		#endregion
		/// <summary>
		/// Add to queuedEvents list.
		/// </summary>
		public void BeginEvent()
		{
			// Only the event ID is handed to the game's queue; the event itself is not started
			// here.
			fieldScreen.GaltaVikGame.QueueEvent(eventID);
		}
	}
}
