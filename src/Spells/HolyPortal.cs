/*
 * Runs a portal spell that opens at the target position, sprays projectiles out of it, then
 * closes. A state timer steps from Opening (2000) to Running (duration minus 2500) to Closing
 * (500). While the state is Running or Closing and that timer is still going, disabled projectiles
 * are relaunched from the portal one at a time, paced by a 150 buffer timer. Once the Closing
 * timer has finished, the spell ends as soon as no projectile is enabled. The portal sprite is
 * drawn separately through DrawPortal.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;
using GaltaVik.Effects;

namespace GaltaVik.Spells
{
	class HolyPortal : AttackSpell
	{
		Vector2 portalPosition;
		#region Variables / Properties / Constructors

		public enum PortalState
		{ 
			Opening,
			Running,
			Closing
		}
		
		private const float projectileSpeed = 4f;

		private Projectile portal;

		private PortalState currentState = PortalState.Opening;

		private Timer stateTimer = new Timer();
		private Timer projectileBuffer = new Timer();

		public PortalState CurrentState
		{
			get { return currentState; }
		}

		public HolyPortal(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}
		#endregion

		public override void LoadContent()
		{
			base.LoadContent();
			CreateProjectiles(12);

			Texture2D portalTexture = this.FieldScreen.Content.Load<Texture2D>(@"SpellSprites//PortalSheet");

			this.portal = new Projectile(this.FieldScreen);
			this.portal.SpriteSheet = new SpriteSheet(portalTexture, 128, 128);
			this.portal.LoopAnimation = false;
			this.portal.AnimFrames = 7;
			this.portal.AnimLength = 2000;
		}

		public override void Update(GameTime gameTime)
		{
			// When the spell is not running, nothing advances, including the portal animation.
			if (!this.Running)
				return;

			stateTimer.Update(gameTime);
			projectileBuffer.Update(gameTime);

			if (stateTimer.Complete)
			{
				if (currentState == PortalState.Opening)
				{
					currentState = PortalState.Running;
					// The three phases add up to the full duration: 2000 + (duration - 2500) + 500
					// = duration.
					stateTimer.Play(this.duration - 2500f);
				}
				else if (currentState == PortalState.Running)
				{
					currentState = PortalState.Closing;
					stateTimer.Play(500f);
				}
			}

			if (currentState != PortalState.Opening)
			{
				// The other completions restart the timer, so this branch is reached once the
				// Closing timer has finished.
				if (!stateTimer.Running)
				{
					bool projectilesRemaining = false;
					for (int i = 0; i < projectiles.Count; i++)
					{
						if (projectiles[i].Enabled == true)
						{
							projectilesRemaining = true;
						}
					}

					if (!projectilesRemaining)
					{
						EndSpell();
					}
				}
				else
				{
					for (int i = 0; i < this.projectiles.Count; i++)
					{
						// Arming one projectile starts the buffer, which blocks the rest of this
						// loop, so at most one projectile launches per 150 of buffer time.
						if (this.projectiles[i].Enabled == false && !projectileBuffer.Running)
						{
							projectileBuffer.Play(150f);
							projectiles[i].Position = portalPosition + new Vector2(48, 48);
							projectiles[i].Direction = RandomVector2();
							projectiles[i].Flicker = false;
							// Scale falls between 1 and 1.25, and rotation speed between -0.1 and
							// 0.1.
							projectiles[i].Scale = 1f + (float)GaltaVikGame.Random.NextDouble() * .25f;
							projectiles[i].RotationSpeed = -.1f + (.2f * (float)GaltaVikGame.Random.NextDouble());
							projectiles[i].Arm();
						}
					}
				}
			}

			this.portal.Update(gameTime);
		}

		public override void EndSpell()
		{
			base.EndSpell();
			// Disabling every projectile also removes any that are still in flight when the spell
			// ends.
			portal.Enabled = false;
			for (int i = 0; i < this.projectiles.Count; i++)
			{
				projectiles[i].Enabled = false;
			}
		}

		public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
		{
			this.caster = caster;
			this.intelligence = intelligence;			

			for (int i = 0; i < projectiles.Count; i++)
			{
				// Projectiles start disabled so that the launch loop treats all of them as free
				// once Opening ends.
				projectiles[i].Enabled = false;
				projectiles[i].Attack = GetDefaultAttack(projectiles[i]);
			}

			stateTimer.Play(2000f);
			currentState = PortalState.Opening;

			this.portalPosition = targetPosition;
			this.FieldScreen.CurrentEffect = flashEffect;

			this.portal.Position = portalPosition;
			// Restarts the portal's non-looping 7-frame, 2000 animation for each cast.
			this.portal.ResetTimer();
			this.portal.ArmInert();
			this.portal.Flicker = true;

			base.BeginSpell(intelligence, caster, targetPosition, gameTime);
		}

		protected override Projectile CreateProjectile()
		{
			Projectile projectile = base.CreateProjectile();
			// Spray projectiles play their animation once instead of looping.
			projectile.LoopAnimation = false;
			return projectile;
		}

		protected Vector2 RandomVector2()
		{
			// X starts in [-1, 1) and is halved to [-0.5, 0.5), while Y starts in [0, 1). Raising
			// Y to at least |X| keeps the direction within 45 degrees of +Y. For example, X 0.8
			// becomes 0.4 and Y 0.1 becomes 0.4, giving a diagonal.
			Vector2 retVector2 = new Vector2(-1f + (2f * (float)GaltaVikGame.Random.NextDouble()), (float)GaltaVikGame.Random.NextDouble());
			retVector2.X *= .5f;

			if (Math.Abs(retVector2.Y) < Math.Abs(retVector2.X))
			{
				retVector2.Y = Math.Abs(retVector2.X);
			}

			retVector2.Normalize();
			// After normalizing, the speed is scaled to between 7 and 13.
			retVector2 *= (7f + (6f * (float)GaltaVikGame.Random.NextDouble()));
			return retVector2;
		}

		public override Spell CreateInstance()
		{
			HolyPortal retVal = new HolyPortal(this.FieldScreen);
			// The new instance is initialized and loads its own projectiles and portal, so it
			// shares no sprites with this one.
			Copy(this, retVal);
			retVal.Initialize();
			retVal.LoadContent();
			return retVal;
		}

		public void DrawPortal(GameTime gameTime)
		{
			// The portal is hidden for the whole Closing phase.
			if (currentState == PortalState.Closing)
				return;

			this.portal.Draw(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}
	}
}
