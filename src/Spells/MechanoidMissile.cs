/*
 * Fires one projectile from the caster toward a target point, then turns it into an explosion
 * there. BeginSpell aims the projectile at 4 times Speed and arms it as inert. While arriving,
 * each Update checks whether the target is within one scaled step. On arrival it snaps the
 * projectile to the target, switches it to explosion frames, starts a separate explosion sprite
 * and starts a 500 ms timer. After that, the projectile becomes damaging once its animation leaves
 * frame 0, and both sprites are disabled when the timer completes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace GaltaVik.Spells
{
	internal class MechanoidMissile : Spell
	{
		// Graphics
		SpriteEffect spriteEffect;

        #region Properties

		// Gameplay
		protected Vector2 targetPosition;
		protected float arrivePercent = 0.66f;
		/// <summary>
		/// True from BeginSpell until the projectile reaches the target; it selects which half of
		/// Update runs.
		/// </summary>
		private bool arriving = true;

		/// <summary>
		/// Ensures the switch from inert to live happens once per cast, after the explosion's first
		/// frame.
		/// </summary>
		private bool armProjectile = true;

		// the main projectile
		protected Projectile projectile;

		/// <summary>
		/// Gets or sets the speed.
		/// </summary>
		/// <value>The speed.</value>
		public float Speed { get; set; }
		public Projectile Projectile
		{
			get { return projectile; }
		}

		// the timer to end the spell
        Timer timer = new Timer();
        #endregion

        public MechanoidMissile(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
			// One projectile is created per instance and reused for every cast.
			this.projectile = new Projectile(fieldScreen);
		}

		/// <summary>
		/// Begins the spell.
		/// </summary>
		public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
		{
			this.arriving = true;

			// calculate direction from caster to target
			Vector2 direction = targetPosition - casterPosition;
			direction.Normalize();
			// The unit vector is scaled by 4 times Speed; with Speed 1.5, the projectile moves 6
			// pixels per update.
			direction *= 4.0f * Speed;

            this.Position = casterPosition;
			// reset the projectile
			this.projectile.SpriteSheetX = 0;
			this.projectile.AnimFrames = 3;
			// The projectile is inert during flight, so it deals damage only once the explosion is
			// under way.
			this.projectile.ArmInert();
			this.projectile.LoopAnimation = true;
			this.projectile.ResetTimer();
			this.projectile.Flicker = false;
			this.projectile.Direction = direction;
			this.projectile.Position = casterPosition;
			this.armProjectile = true;

			this.targetPosition = targetPosition;

			base.BeginSpell(intelligence, casterPosition, targetPosition);
		}

		public override void Update(GameTime gameTime)
		{
			if (this.arriving)
			{
				float distanceToTarget = (this.targetPosition - this.projectile.Position).Length();
				// Remaining distance is compared with the step length scaled again by Speed; for a
				// 6-pixel step and Speed 1.5, arrival triggers within 9 pixels.
				if (distanceToTarget <= this.projectile.Direction.Length() * Speed)
				{
					// arrive - start the effect!
					this.arriving = false;
					// start up the projectile's explosion
					this.projectile.Arm();
                    this.projectile.AnimLength = 500;
                    // The timer uses the explosion animation's 500 ms, so the spell ends as that
                    // animation finishes.
                    this.timer.Play(this.projectile.AnimLength);
					
					this.projectile.Position = this.targetPosition;
					this.projectile.LoopAnimation = false;
					// Explosion frames start three sprite widths into the sheet, after the three
					// flight frames.
					this.projectile.SpriteSheetX = this.projectile.SpriteSheet.SpriteWidth * 3;
					this.projectile.AnimFrames = 3;
					this.projectile.ResetTimer();
					// The sound plays only if the projectile still had a velocity; Direction is
					// cleared just below.
					if (this.projectile.Direction != Vector2.Zero)
					{
						GaltaVikGame.PlaySFX("MechRocketExplode");
					}
					this.projectile.Direction = Vector2.Zero;

					// start up the explosion effect
					this.spriteEffect.Position = targetPosition;
					this.spriteEffect.ResetAnimation();
					this.spriteEffect.Enabled = true;
				}
			}
			else
			{
				this.timer.Update(gameTime);
				if (this.spriteEffect.Enabled)
					this.spriteEffect.Update(gameTime);
				// A frame above 0 means the explosion animation has advanced, and only then does
				// the projectile stop being inert.
				if (this.projectile.CurrentFrame > 0 && this.armProjectile)
				{
					this.armProjectile = false;
					this.projectile.Inert = false;
				}

				// The sprites are disabled rather than discarded, so the same instance and
				// projectile can be cast again.
				if (this.timer.Complete)
				{
					// end the spell
					this.projectile.Enabled = false;
					this.spriteEffect.Enabled = false;
				}
			}


			base.Update(gameTime);
		}

		public override void Initialize()
		{
			// create the small explosion effect
			this.spriteEffect = new SpriteEffect(this.FieldScreen);

			// spriteEffect is created here and configured in LoadContent, so Initialize has to run
			// first, as CreateInstance does.
			base.Initialize();
		}

		public override void LoadContent()
		{
			// Called first; the projectile setup below reads spriteTexture, spriteWidth,
			// spriteHeight and spriteSheetIndex.
			base.LoadContent();

			// setup up the main projectile
			this.projectile.SpriteSheet = new SpriteSheet(this.spriteTexture, this.spriteWidth, this.spriteHeight);
            this.projectile.RotationEffect = SpriteEffects.None;
			this.projectile.Direction = new Vector2(0, 0);
			this.projectile.SpriteSheetX = this.spriteSheetIndex.X;
			this.projectile.SpriteSheetY = this.spriteSheetIndex.Y;
			this.projectile.Attack = new Attack(this.value, Vector2.Zero, Element.None, DamageType.Phyicical);
			this.projectile.AnimFrames = 5;
			this.projectile.AnimLength = 500;
			this.projectile.Initialize();
			this.projectile.LoadContent();

			// create effect
			Texture2D explosionTexture = this.FieldScreen.Content.Load<Texture2D>(@"SpellSprites/Explosion");
			this.spriteEffect.SpriteSheet = explosionTexture;
			// 6 pieces of animation, horizontally oriented
			this.spriteEffect.SpriteWidth = explosionTexture.Width / 6;
			this.spriteEffect.SpriteHeight = this.spriteHeight;
			this.spriteEffect.SpriteSheetY = 0;
			this.spriteEffect.SpriteSheetX = 0;
			this.spriteEffect.Enabled = true;
			this.spriteEffect.Flicker = false;
			this.spriteEffect.AnimFrames = 6;
			this.spriteEffect.AnimLength = 500;
		}

		public override Spell CreateInstance()
		{
			MechanoidMissile spell = new MechanoidMissile(this.FieldScreen);
            // Settings are copied before Initialize and LoadContent, so the new instance builds
            // its own projectile and explosion sprite from them.
            Copy(this, spell);
			spell.Initialize();
			spell.LoadContent();
			return spell;
		}

		public override void Draw(GameTime gameTime)
		{
			// draw the projectile
			base.Draw(gameTime);
			// draw any effects
			this.spriteEffect.Draw(gameTime);
		}
	}
}
