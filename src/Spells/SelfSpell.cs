/*
 * Spell that a caster uses on itself. BeginSpell tints the caster and either raises HP or, for the
 * Heal type, calls HealStatus on a player, then makes its flash the field's current effect. Over
 * one second, Update moves up to three streams of a six-frame sprite animation downward over the
 * caster, and the spell ends itself when the timer completes. EndSpell resets the caster's color
 * and clears the flash only if it is still the current effect. CreateInstance builds fresh copies
 * that share the visual settings.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GaltaVik.Effects;

namespace GaltaVik.Spells
{
	class SelfSpell : Spell
	{
		
		#region Variables / Propreties / Constructors

		private int intelligence;
		private Avatar caster;

		protected FlashEffect flashEffect;

		//Effect Variables
		private SpriteEffect effect;
		/// <summary>
		/// One-second timer started in BeginSpell. Its CounterPercent positions the streams and
		/// decides when streams 1 and 2 appear.
		/// </summary>
		private Timer stateTimer = new Timer();
		/// <summary>
		/// endEffectIndex is the highest stream started so far (0 to 2), and startEffectIndex is
		/// the lowest stream still drawn. Draw shows every stream from the start index to the end
		/// index.
		/// </summary>
		private int endEffectIndex;
		private int startEffectIndex;
		private Vector2[] effectPositions = new Vector2[3];

		protected virtual float FlashLength
		{
			get { return 250; }
		}

		protected bool projectileFlicker = true;
		protected float projectileOpacity = 1f;
		protected Color flashColor = Color.Blue;
		protected BlendState projectileBlendMode = BlendState.AlphaBlend;

		public SelfSpell(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}

		private Vector2 StartPosition
		{
			get
			{
				// Centers the effect horizontally on the caster, one effect height above its top.
				// For example, a 32-wide caster and a 16-wide sprite give an x offset of 8.
				return caster.Position + new Vector2((caster.SpriteWidth - spriteWidth) / 2, -spriteHeight);
			}
		}
		#endregion

		#region Load Content

		public override void LoadContent()
		{
			base.LoadContent();
			effect = new SpriteEffect(this.FieldScreen);
			effect.SpriteSheet = SpriteTexture;
			effect.SpriteWidth = spriteWidth;
			effect.SpriteHeight = spriteHeight;
			effect.SpriteSheetY = 0;
			effect.SpriteSheetX = 0;
			effect.Enabled = true;
			effect.AnimFrames = 6;
			effect.AnimLength = 500;

			flashEffect = new FlashEffect(this.FieldScreen);
			flashEffect.Initialize();
			flashEffect.Frequency = 150f;
			flashEffect.Color = flashColor;
			flashEffect.LoadContent();
		}

		#endregion

		/// <summary>
		/// Only the visual settings are copied on top of the base fields. Each instance builds its
		/// own timer, effects and caster link in LoadContent and BeginSpell. Both arguments must be
		/// SelfSpell, or the casts throw.
		/// </summary>
		protected override void Copy(Spell srcSpell, Spell targetSpell)
		{
			base.Copy(srcSpell, targetSpell);
			SelfSpell ssTarget = (SelfSpell)targetSpell;
			SelfSpell ssSrc = (SelfSpell)srcSpell;

			ssTarget.flashColor = ssSrc.flashColor;
			ssTarget.projectileFlicker = ssSrc.projectileFlicker;
			ssTarget.projectileOpacity = ssSrc.projectileOpacity;
			ssTarget.projectileBlendMode = ssSrc.projectileBlendMode;
		}

		public override void Update(Vector2 casterPosition, GameTime gameTime)
		{
			float counter = stateTimer.CounterPercent;
			stateTimer.Update(gameTime);
			// Comparing the percent before and after this update makes each threshold fire once.
			// Stream 1 starts at 30% and stream 2 at 60%.
			if (stateTimer.CounterPercent >= .3 && counter < .3f)
			{
				endEffectIndex = 1;
			}
			else if (stateTimer.CounterPercent >= .6 && counter < .6f)
			{
				endEffectIndex = 2;
			}
			
			effect.Update(gameTime);

			for (int i = 0; i <= endEffectIndex; i++)
			{
				float y = 0;
				float x = 0;
				if (i == 0)
				{
					// Each stream falls three caster heights over the full timer, so a 32-high
					// caster at 50% gives y = 48. Stream 0 stops being drawn past one caster
					// height, at about 33%, and stream 1 stops at about 63%.
					y = stateTimer.CounterPercent * caster.SpriteHeight * 3;
					if (y > caster.SpriteHeight)
					{
						startEffectIndex = 1;
					}
					// The three streams sit 8 px right of center, on center, and 8 px left of
					// center.
					x = 8;
				}
				else if (i == 1)
				{
					y = ((stateTimer.CounterPercent - .3f) * caster.SpriteHeight * 3f);
					if (y > caster.SpriteHeight)
					{
						startEffectIndex = 2;
					}
				}
				else if (i == 2)
				{
					y = (stateTimer.CounterPercent - .6f) * caster.SpriteHeight * 3;
					x = -8;
				}

				effectPositions[i] = StartPosition + new Vector2(x, y);
			}

			// While the spell runs, the Cure tint switches between yellow and white following the
			// game's FlickerOn flag.
			if (type == "Cure")
			{
				if (this.FieldScreen.GaltaVikGame.FlickerOn)
				{
					caster.Color = Color.Yellow;
				}
				else
				{
					caster.Color = Color.White;
				}
			}

			if (stateTimer.Complete)
			{
				EndSpell();
			}
		}

		public override void EndSpell()
		{
			// With the caster already cleared, a repeat EndSpell skips the color and flash reset
			// but still disables the effect.
			if (caster != null)
			{
				caster.Color = Color.White;
				caster = null;
				if (this.FieldScreen.CurrentEffect == flashEffect)
				{
					this.FieldScreen.CurrentEffect = null;
				}
			}

			effect.Enabled = false;
			base.EndSpell();
		}

		public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
		{
			this.caster = caster;
			this.intelligence = intelligence;


			if (type == "Cure")
			{
				caster.Color = Color.Yellow;
			}
			else
			{
                caster.Color = Color.PaleTurquoise;
			}
			endEffectIndex = 0;
			startEffectIndex = 0;
			stateTimer.Play(1 * 1000f);
			effect.Position = StartPosition;
			effect.Enabled = true;

			if (caster is Player)
			{
				Player player = (Player)caster;
				if (type == "Heal")
				{
					player.HealStatus();
				}
				else
				{
					// Player bonus is Value plus Value times the intelligence multiplier divided
					// by 10. For example, Value 20 with a multiplier of 5 gives 20 + 10 = 30. It
					// is then capped, so with 90 of 100 HP the bonus becomes 10.
					int bonus = Value + (int)(Value * Stats.CalcSpellIntMultiplier(intelligence) / 10f);
					if (bonus + player.HP > player.MaxHP)
					{
						bonus = player.MaxHP - player.HP;
					}

					player.HP += bonus;
					player.SetStatusText(bonus.ToString(), Color.Yellow);
				}
			}
			else if (caster is Enemy)
			{
				Enemy enemy = (Enemy)caster;
				// Enemies get the flat Value with no intelligence bonus, and Math.Min caps their
				// HP at MaxHP.
				enemy.HP = Math.Min(enemy.MaxHP, enemy.HP + this.Value);
			}

			this.FieldScreen.CurrentEffect = this.flashEffect;

			base.BeginSpell(intelligence, caster, targetPosition, gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			// The single effect object is moved to each stream's position and drawn once per
			// stream.
			for (int i = startEffectIndex; i <= endEffectIndex; i++)
			{
				effect.Enabled = true;
				effect.Position = effectPositions[i];
				effect.Draw(gameTime);
			}
		}

		/// <summary>
		/// Copy, Initialize and LoadContent run in that order, so each cast gets its own timer,
		/// sprite effect and flash built from the copied settings.
		/// </summary>
		public override Spell CreateInstance()
		{
			SelfSpell spell = new SelfSpell(this.FieldScreen);
			Copy(this, spell);
			spell.Initialize();
			spell.LoadContent();
			return spell;
		}
	}
}
