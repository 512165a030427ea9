/*
 * Runs a two-phase attack spell. BeginSpell freezes the caster, gathers the projectiles created in
 * LoadContent at one point and starts Forming; while the Forming timer runs, the projectiles
 * spread out into a line of slots along BaseDirection. When that timer completes, Running starts a
 * 5000 timer and lets the caster move again. Each frame of Running, the projectiles ease toward
 * their slots at different rates. EndSpell is called when the Running timer completes. LoadContent
 * must run before BeginSpell, because BeginSpell reads projectiles[0].
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GaltaVik.Effects;

namespace GaltaVik.Spells
{
	class AttackSpellF : AttackSpell
	{
		#region Variables / Properties / Constructors

		private enum SpellState
		{
			Forming,Running
		}

		private const float projectileSpeed = 3f;

		private SpellState spellState = SpellState.Forming;
		private float formingLength = 500;
		private float runningLength = 5000f;

		private Timer stateTimer = new Timer();
		private int projectileSpacing = 16;

		public AttackSpellF(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}
		#endregion

		public override void LoadContent()
		{
			base.LoadContent();
			CreateProjectiles(12);
		}

		public override void Update(Vector2 casterPosition, GameTime gameTime)
		{
			stateTimer.Update(gameTime);


			if (stateTimer.Complete)
			{
				if (spellState == SpellState.Forming)
				{
					spellState = SpellState.Running;
					stateTimer.Play(runningLength);
					((Player)caster).MoveEnabled = true;
				}
				else
				{
					EndSpell();
				}
			}
			else
			{
				if (spellState == SpellState.Forming)
				{
					for (int i = 0; i < this.projectiles.Count; i++)
					{
						projectiles[i].Rotation = DesiredRotation;
						// Every projectile starts from projectiles[0]'s centred position and moves
						// toward its slot as CounterPercent grows, so the line grows out of a
						// single point.
						projectiles[i].Position = Vector2.Lerp(CenterProjectileOnCaster(projectiles[0]), GetDesiredPosition(i), this.stateTimer.CounterPercent);
						projectiles[i].Update(gameTime);
					}
				}
				else
				{
					float ratio = 1f / projectiles.Count;
					for (int i = 0; i < projectiles.Count; i++)
					{
						// With 12 projectiles, ratio is 1/12. Index 0 moves 0.4 of the remaining
						// gap per frame, while index 11 moves 0.1 + (1/12)*0.3 = 0.125, so later
						// slots lag behind.
						float lerpAmount = 0.1f + ((1f - ratio * i) * .3f);
						projectiles[i].Position = Vector2.Lerp(projectiles[i].Position, GetDesiredPosition(i), lerpAmount);
						projectiles[i].Rotation = MathHelper.Lerp(projectiles[i].Rotation, DesiredRotation, lerpAmount);
						projectiles[i].Update(gameTime);
					}
				}
			}
		}

		private Vector2 GetDesiredPosition(int index)
		{
			// Slot i lies (i + 1) spacings from projectiles[0]'s centred position, so even slot 0
			// is offset one spacing from that point.
			return CenterProjectileOnCaster(projectiles[0]) + (BaseDirection * (index + 1) * projectileSpacing);
		}

		public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
		{
			this.caster = caster;
			this.intelligence = intelligence;

			// Replaces the default spacing of 16 with half the first sprite's width. This requires
			// at least one projectile.
			projectileSpacing = projectiles[0].SpriteSheet.SpriteWidth / 2;

			for (int i = 0; i < projectiles.Count; i++)
			{
				Projectile projectile = projectiles[i];
				projectile.Position = CenterProjectileOnCaster(projectile);				
				projectile.Attack = GetDefaultAttack(projectile);
				projectile.Rotation = this.DesiredRotation;
				projectile.Arm();
				
			}
			((Player)caster).MoveEnabled = false;

			stateTimer.Play(formingLength);
			spellState = SpellState.Forming;

			this.FieldScreen.CurrentEffect = flashEffect;
			base.BeginSpell(intelligence, caster, targetPosition, gameTime);
		}
	}
}
