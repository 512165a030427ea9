/*
 * Runs a boss made of a controller enemy plus four child enemies that it spawns at its own
 * position in LoadContent. It registers the children as non-respawning spawn points, and movement
 * toggles on the group pass through to every child. When the controller and all children are dead,
 * it queues game event 13 and disables itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace GaltaVik.Bosses
{
	class WaterCaveGuardGroup : Enemy
	{
		EnemySpawnPoint[] children = new EnemySpawnPoint[4];

		public override bool MoveEnabled
		{
			get
			{
				return base.MoveEnabled;
			}
			set
			{
				base.MoveEnabled = value;
				// Needs LoadContent to have filled children first.
				for (int i = 0; i < children.Length; i++)
				{
					children[i].Enemy.MoveEnabled = value;
				}
			}
		}

		public WaterCaveGuardGroup(FieldScreen fieldScreen): base(fieldScreen, GaltaVikGame.EnemyTypes[83])
		{
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void LoadContent()
		{
			for (int i = 0; i < children.Length; i++)
			{
				Enemy child;
				// Slots 0 and 3 use enemy type 86 and slots 1 and 2 use type 84.
				if (i == 0 || i == 3)
				{
					child = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[86]);
				}
				else
				{
					child = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[84]);
				}

				// Children take IDs ID+1 to ID+4.
				child.ID = ID + (i + 1);
				child.KeepInCameraView = true;
				child.Initialize();
				child.LoadContent();
				child.Respawn();

				// Respawn runs again after Position is set to the group's own position.
				child.Position = position;
				child.Respawn();
				child.Enabled = true;
				EnemySpawnPoint spawn = new EnemySpawnPoint();
				spawn.Enemy = child;
				spawn.AutoRespawn = false;
				children[i] = spawn;

				FieldScreen.AddEnemySpawnPoint(spawn);

				child.Direction = AvatarDirection.Left;
			}

			this.Direction = AvatarDirection.Left;
			base.LoadContent();
		}

		public override bool IsBoss
		{
			get
			{
				return true;
			}
		}

		public override bool KeepInCameraView
		{
			get
			{
				// Always reports true, whatever value was set.
				return true;
			}
			set
			{
				base.KeepInCameraView = value;
			}
		}

		public override void Update(GameTime gameTime)
		{
			bool allDead = this.currentStateType == AvatarStateType.Dead;

			for (int i = 0; i < children.Length; i++)
			{
				if (children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
					allDead = false;
			}

			if (allDead)
			{
				FieldScreen.GaltaVikGame.QueueEvent(13);
				this.Enabled = false;
			}


			base.Update(gameTime);
		}

		protected override void OnDeath()
		{
		}

	}
}
