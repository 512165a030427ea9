/*
 * Event that shows the shop screen for the player when it begins and ends once the shop screen is
 * no longer on top. The shop number comes either from the constructor or from the ShopID attribute
 * of the event's XML node.
 */
using System;

using Microsoft.Xna.Framework;

using System.Xml.Linq;

namespace GaltaVik.Events
{
	public class OpenShop : Event
	{

		#region Variables / Properties / Constructors

		public int ShopID
		{
			get { return shopID; }
			set { shopID = value; }
		}
		protected int shopID = 1;

		public OpenShop(FieldScreen fieldScreen, int shopID) : base(fieldScreen)
		{
			this.shopID = shopID;
		}

		public OpenShop(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
			
		}

		#endregion

		public override void BeginEvent()
		{
			fieldScreen.GaltaVikGame.ShowShopScreen(fieldScreen.Player, shopID);
			base.BeginEvent();
		}

		public override void LoadXML(XElement node)
		{
			// A ShopID that is not an integer makes Int32.Parse throw, and a missing attribute
			// throws at .Value.
			shopID = Int32.Parse(node.Attribute("ShopID").Value);
			base.LoadXML(node);
		}

		public override void Update(GameTime gameTime)
		{
			// This is checked on every update, so the event ends on the first frame after another
			// screen replaces the shop on top.
			if (GaltaVikGame.TopScreen != GaltaVikGame.ShopScreen)
			{
				EndEvent();
			}

			base.Update(gameTime);
		}
	}
}
