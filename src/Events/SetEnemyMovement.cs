/*
 * Asynchronous event that turns one enemy's movement on or off. It reads the enemy ID and flag
 * from its XML node, applies them in BeginEvent and ends on its first update.
 */
using System;

using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
	class SetEnemyMovement : Event
	{
		#region Variables

		int enemyID;
		bool moveEnabled;
		
		#endregion

		#region Properties

		public override bool Asynchronous
		{
			get { return true; }
		}


		#endregion


		#region Constructors

		public SetEnemyMovement(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		#endregion

		public override void BeginEvent()
		{
			fieldScreen.GetEnemyByEnemyID(enemyID).MoveEnabled = moveEnabled;
			base.BeginEvent();
		}

		public override void Update(GameTime gameTime)
		{
			// All of the work is done in BeginEvent, so there is nothing to wait for here.
			EndEvent();

			base.Update(gameTime);
		}

		public override void LoadXML(XElement node)
		{
			base.LoadXML(node);
			enemyID = Int32.Parse(node.Attribute("ID").Value);
			moveEnabled = Boolean.Parse(node.Attribute("MoveEnabled").Value);
		}
	}
}
