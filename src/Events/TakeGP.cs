using System;
using System.Linq;
using System.Xml.Linq;

namespace GaltaVik.Events
{
	/// <summary>
	/// Event to take a number of gold pieces from the player
	/// </summary>
	public class TakeGP : Event
	{
		private int quantity;
		public int Quantity
		{
			get { return this.quantity; }
			set { this.quantity = value; }
		}
		
		public override bool Asynchronous
		{
			get {return false; }
		}

		public TakeGP(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
			// take from player gold
			this.fieldScreen.Player.Gold -= quantity;

			base.BeginEvent();
		}

		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// Gold is already taken in BeginEvent, so the event ends on its first update,
			// releasing gameplay held by this synchronous event.
			EndEvent();

			base.Update(gameTime);
		}

		/// <summary>
		/// Loads the event from an XML node
		/// </summary>
		public override void LoadXML(XElement node)
		{
			// Quantity must be present and an integer string, or loading throws here.
			this.quantity = int.Parse(node.Attribute("Quantity").Value);

			base.LoadXML(node);
		}
	}
}
