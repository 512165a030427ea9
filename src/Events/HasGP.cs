/*
 * Branches a scripted event sequence on whether the player holds at least a threshold amount of
 * gold. LoadXML reads the threshold and builds an optional sub-event for each True or False child.
 * BeginEvent picks the branch from the current gold, starts it and pushes it to the front of the
 * field screen's queue. Update ends this event on its first tick, so the chosen branch runs next
 * while gameplay waits.
 */
using System;
using System.Xml.Linq;

namespace GaltaVik.Events
{
	public class HasGP : Event
	{
		// events corresponding to 0 or 1 (false or true)
		Event trueEvent;
		Event falseEvent;

        int quantity;
        
		public override bool Asynchronous
		{
			get { return false; }
		}

		public HasGP(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override bool HasSubEvents
		{
			get {
				// Gold equal to the threshold counts as enough: with Quantity 50, exactly 50 gold
				// takes the True branch.
				if (this.fieldScreen.Player.Gold >= this.quantity)
					return trueEvent != null && trueEvent.HasSubEvents; 
				else
					return falseEvent != null && falseEvent.HasSubEvents; 
			}
		}

		public override void LoadXML(XElement node)
		{
			this.quantity = int.Parse(node.Attribute("Quantity").Value);
			// parse element contents
			Event testEvent;
			// iterate children - True or False
			foreach (XElement valueNode in node.Elements())
			{
				testEvent = null;
				// make sure it has sub elements
				if (valueNode.FirstNode != null)
				{
					testEvent = new Event(fieldScreen);
					testEvent.LoadXML(valueNode);
					testEvent.Initialize();
					testEvent.LoadContent();
				}

				// Any child not named True becomes the False branch, and an empty child stores
				// null, so that branch does nothing.
				if (valueNode.Name == "True")
					this.trueEvent = testEvent;
				else
					this.falseEvent = testEvent;
			}
		}

		public override void BeginEvent()
		{
			// check the value; launch the appropriate event
			if (this.fieldScreen.Player.Gold >= quantity)
			{
				if (trueEvent != null)
				{
					trueEvent.BeginEvent();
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
