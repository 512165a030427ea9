using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Bosses
{
	/// <summary>
	/// Boss made of five guards placed around it. The boss event fires only once the group itself
	/// and every guard are dead.
	/// </summary>
	class IceCaveGuardGroup : Enemy
	{
		EnemySpawnPoint[] children = new EnemySpawnPoint[5];

		public override bool MoveEnabled
		{
			get { return base.MoveEnabled; }
			// Forwards the value to every guard. children is filled only in LoadContent, so this
			// must not be set before then.
			set
			{
				base.MoveEnabled = value;
				for (int i = 0; i < this.children.Length; i++)
					this.children[i].Enemy.MoveEnabled = value;
			}
		}
		public override bool IsBoss { get { return true; } }

		public override bool KeepInCameraView
		{
			// Always reports true; the setter still updates the base value.
			get { return true; }
			set { base.KeepInCameraView = value; }
		}

		public IceCaveGuardGroup(FieldScreen fieldScreen)
			: base(fieldScreen, GaltaVikGame.EnemyTypes[80])
		{
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void LoadContent()
		{
			// set up the minions around me
			for (int i = 0; i < 5; i++)
			{
				Enemy guard;
				// first 2 are the attackers; rest are armor
				if(i < 2)
					guard = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[81]);
				else
					guard = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[82]);
				guard.KeepInCameraView = true;
				guard.Initialize();
				guard.LoadContent();
				guard.Respawn();

				// set their position around me
				Vector2 childPosition = this.position;
				// Guards 0 and 1 stand 32 px left, 32 px above and below. Guards 2 to 4 form a
				// column 48 px right, at -64, 0 and +64 vertically.
				if (i == 0)
				{
					childPosition.X -= 32;
					childPosition.Y -= 32;
				}
				if (i == 1)
				{
					childPosition.X -= 32;
					childPosition.Y += 32;
				}
				else if (i == 2)
				{
					childPosition.X += 48;
					childPosition.Y -= 64;
				}
				else if (i == 3)
					childPosition.X += 48;
				else if (i == 4)
				{
					childPosition.X += 48;
					childPosition.Y += 64;
				}
				guard.Position = childPosition;
				// respawn again in the right position
				guard.Respawn();
				guard.Enabled = true;

				// set up respawn point
				EnemySpawnPoint enemySpawnPoint = new EnemySpawnPoint();
				enemySpawnPoint.Enemy = guard;
				enemySpawnPoint.AutoRespawn = false;
				// save the reference
				this.children[i] = enemySpawnPoint;

				// tell the screen about the new minion
				this.FieldScreen.AddEnemySpawnPoint(enemySpawnPoint);
				guard.Direction = AvatarDirection.Left;
				guard.UpdateSpriteSheetPosition(null);
			}

			// load my content
			base.LoadContent();
			this.Direction = AvatarDirection.Left;
			this.UpdateSpriteSheetPosition(null);
		}

		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// determine if the guards are all dead
			bool alldead = this.currentStateType == AvatarStateType.Dead;
			// alldead starts from this enemy's own Dead state, so the guards dying is not enough
			// on its own.
			for (int i = 0; i < this.children.Length; i++)
			{
				if (this.children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
					alldead = false;
			}

			// all dead - launch boss event
			if (alldead)
			{
				this.FieldScreen.GaltaVikGame.QueueEvent(13);
				this.Enabled = false;
			}

			// The check runs before base.Update, so it sees states as of the previous frame.
			base.Update(gameTime);
		}

		/// <summary>
		/// Do nothing on death
		/// </summary>
		protected override void OnDeath()
		{

		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}
	}
}
