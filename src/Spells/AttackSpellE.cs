/*
 * Casts seven projectiles that are spread across the render area, perpendicular to the caster's
 * facing. They travel in the facing direction while wobbling sideways. BeginSpell sets the shared
 * base direction from the facing, offsets each projectile along the perpendicular axis, gives each
 * one a push attack and arms it. Update then moves each projectile by the base direction plus a
 * sine term computed from its own position. CreateInstance builds a fresh copy with its own
 * projectiles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Spells
{
	/// <summary>
	/// Fires a number of projectiles in a controlled arc
	/// </summary>
	internal class AttackSpellE : AttackSpell
	{
		/// <summary>
		/// Pixels per update along the facing axis.
		/// </summary>
		private const float projectileSpeed = 4.0f;

		// the movement properties of the arc
		private Vector2 projectileBaseDirection = Vector2.Zero;

        public AttackSpellE(FieldScreen fieldScreen)
			: base(fieldScreen)
		{ }

		public override void LoadContent()
		{
			base.LoadContent();
			CreateProjectiles(7);
		}

		/// <summary>
		/// Update's position
		/// </summary>
		/// <param name="casterPosition"></param>
		/// <param name="gameTime"></param>
		public override void Update(Vector2 casterPosition, GameTime gameTime)
		{
			for (int i = 0; i < projectiles.Count; i++)
			{
				// The base direction has exactly one non-zero axis, and the sine term goes on the
				// zero axis, so horizontal shots wobble vertically and vertical shots wobble
				// horizontally. The sine is taken of the position along the travel axis, with an
				// amplitude of 16.
				Vector2 modifiedDirection = this.projectileBaseDirection;
				// modify the basic direction along an arc
				if (modifiedDirection.X == 0)
					modifiedDirection.X = 16.0f * (float)Math.Sin(projectiles[i].Position.Y);
				else
					modifiedDirection.Y = 16.0f * (float)Math.Sin(projectiles[i].Position.X);

                // apply it
                projectiles[i].Position += modifiedDirection;
				
			}

			base.Update(casterPosition, gameTime);
		}

		public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
		{
			this.caster = caster;
			this.intelligence = intelligence;
            
            // position them
			for(int i = 0; i < projectiles.Count; i++)
			{
				Projectile projectile = projectiles[i];
				// Every projectile starts from the same centred point before its spread offset is
				// added.
				projectile.Position = CenterProjectileOnCaster(projectiles[0]);
				projectile.Direction = Vector2.Zero;

                // move the way the caster is facing
                if (caster.Direction == AvatarDirection.Left)
                    this.projectileBaseDirection = new Vector2(-projectileSpeed, 0);
                else if (caster.Direction == AvatarDirection.Right)
                    this.projectileBaseDirection = new Vector2(projectileSpeed, 0);
                else if (caster.Direction == AvatarDirection.Down)
                    this.projectileBaseDirection = new Vector2(0, projectileSpeed);
                else
                    this.projectileBaseDirection = new Vector2(0, -projectileSpeed);

                if (caster.Direction == AvatarDirection.Right)
                {
                    projectile.Rotation = 0.0f;
                    projectile.RotationEffect = SpriteEffects.None;
                }
                else if (caster.Direction == AvatarDirection.Left)
                {
                    projectile.Rotation = 0.0f;
                    projectile.RotationEffect = SpriteEffects.FlipHorizontally;
                }

                // spread them across the screen
                if (caster.Direction == AvatarDirection.Left || caster.Direction == AvatarDirection.Right)
				{
				    // With seven projectiles, i/7 - 0.5 runs from -0.5 to about 0.357, so offsets
				    // cover 90% of the render height, shifted by half a sprite height. With a
				    // render height of 240, i 0 lands 108 pixels above, plus that half height. Odd
				    // indices also step one sprite width forward, which staggers the column.
				    float yOffset = 0.9f * FieldScreen.GaltaVikGame.RenderHeight * ((float)i / this.projectiles.Count - 0.5f) + projectile.SpriteSheet.SpriteHeight / 2;
				    projectile.Position = new Vector2(projectile.Position.X + projectile.SpriteSheet.SpriteWidth * (i % 2), projectile.Position.Y + yOffset);
				}
				else
				{
				    // This spreads the projectiles across 75% of the render width instead; odd
				    // indices step one sprite height down, and an upward cast lifts the row by the
				    // caster's height.
				    float xOffset = FieldScreen.GaltaVikGame.RenderWidth * 0.75f * ((float)i / this.projectiles.Count - 0.5f);
				    projectile.Position = new Vector2(projectile.Position.X + xOffset, projectile.Position.Y + (i % 2) * projectile.SpriteSheet.SpriteHeight);
				    if (caster.Direction == AvatarDirection.Up)
				        projectile.Position += new Vector2(0, -caster.SpriteHeight);
				}


				projectile.Attack = GetDefaultAttack(projectile);
				// calculate starting push direction
				Vector2 direction = this.projectileBaseDirection;
				// Normalising makes the push speed independent of projectileSpeed: the result is
				// the unit facing vector times pushTargetSpeed.
				direction.Normalize();
				direction *= this.pushTargetSpeed;
				Attack tempAttack = projectile.Attack;
				tempAttack.UpdatePushDirection(direction);
				projectile.Attack = tempAttack;

				projectile.Arm();
			}
			// The flash effect is shown once per cast, not once per projectile.
			this.FieldScreen.CurrentEffect = this.flashEffect;

			base.BeginSpell(intelligence, caster, targetPosition, gameTime);
		}

		public override Spell CreateInstance()
		{
			AttackSpellE spell = new AttackSpellE(this.FieldScreen);
            // Copy transfers settings before Initialize and LoadContent, so the new instance
            // creates its own seven projectiles.
            Copy(this, spell);
			spell.Initialize();
			spell.LoadContent();
			return spell;
		}
	}
}
