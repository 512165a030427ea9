/*
 * Runs a boss that cycles through a timed ritual: it hides off screen, warps in at a tile waypoint
 * facing the player, pauses, casts, pauses, warps out and hides again. One stateTimer drives every
 * step. Update advances the state each time the timer completes and restarts it with the next
 * step's length. UpdateSpriteSheetPosition reads that same timer's progress to pick animation
 * frames. Every third cast is the held holy spell aimed above the player, and the other casts go
 * through CastRandomSpell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Spells;


namespace GaltaVik.Bosses
{
	class SupremeBeing1 : Enemy
	{
		#region State variables
		/// <summary>
		/// Where the Supreme Being is within the ritual.
		/// </summary>
		enum SupremeBeing1State
		{
			WarpIn,
			PreCastPause,
			CastingHoly,
			Casting,
			PostCastPause,
			WarpOut,
			Hiding
		}
		/// <summary>
		/// Starts in Hiding so that the constructor's 2000 ms timer is the delay before the first
		/// warp-in.
		/// </summary>
		SupremeBeing1State supremeBeing1State = SupremeBeing1State.Hiding;

		Timer stateTimer = new Timer();

		/// <summary>
		/// Sprite sheet columns for the warp animation. It plays left to right on warp-in and
		/// backwards on warp-out, and the two cast arrays are the columns for ordinary and holy
		/// casts.
		/// </summary>
		int[] warpInSequence = new int[] { 10, 9, 8, 7, 6, 5, 4, 3, 1 };
		int[] castSequenceMinor = new int[] { 0, 1 };
		int[] castSequenceMajor = new int[] { 0, 2, 3 };

		/// <summary>
		/// Counts casts across all appearances; every third one becomes the holy cast.
		/// </summary>
		int castCount;
		/// <summary>
		/// Makes the prepended event 142 fire only on the first warp-in.
		/// </summary>
		bool eventPlayed;
		/// <summary>
		/// Appearance points in tiles, scaled by the map's tile width when used.
		/// </summary>
		Vector2[] waypoints = new Vector2[] 
		{
			new Vector2(10, 28),
			new Vector2(23, 25),
			new Vector2(25, 29),
			new Vector2(10, 24),
			new Vector2(17, 26),						   
		};
		/// <summary>
		/// Rerolled at random after each use, so the first appearance is always at waypoint 0 and
		/// later ones can repeat a point.
		/// </summary>
		int nextWaypoint;
		#endregion
		#region Spell Attack
		HolySpell1 holySpell1;
		#endregion

		public override bool IsBoss
		{
			get { return true; }
		}

		public SupremeBeing1(FieldScreen fieldScreen)
			: base(fieldScreen, GaltaVikGame.EnemyTypes[105])
		{
			this.Direction = AvatarDirection.Right;
			spriteEffects = SpriteEffects.FlipHorizontally;

			holySpell1 = (HolySpell1)GaltaVikGame.SpellList[1206].CreateInstance();

			stateTimer.Play(2000);
		}

		public override void LoadContent()
		{
			base.LoadContent();

			// Registering the holy spell's projectile lets UpdateProjectiles advance it along with
			// the enemy's other projectiles.
			projectiles.Add(holySpell1.Projectile);
		}

		public override bool Invincible
		{
			get
			{
				// The getter depends only on the ritual state, so the boss cannot be hurt while
				// warping, whatever value the setter passed to the base.
				if (supremeBeing1State == SupremeBeing1State.WarpOut ||
					supremeBeing1State == SupremeBeing1State.WarpIn)
					return true;

				return false;
			}
			set
			{
				base.Invincible = value;
			}
		}
		public void CastHoly(GameTime gameTime)
		{
			Vector2 target = FieldScreen.Player.Position;
			// Centres the spell horizontally on the player: with a 64-wide spell and a 32-wide
			// player, target.X ends 16 left of the player. Y is raised by the player's height plus
			// half the spell's height.
			target.X -= (holySpell1.SpriteWidth - FieldScreen.Player.SpriteWidth) / 2f;
			target.Y -= (holySpell1.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);

			holySpell1.SetValue(400);
			holySpell1.BeginSpell(20, position, target);
		} 
		public override void Update(GameTime gameTime)
		{
			// Spells, the recovery timer and projectiles advance before the death check, so a holy
			// spell already cast keeps running after death.
			if (holySpell1.Running)
				holySpell1.Update(gameTime);
			if (damageRecoveryTimer.Running)
				damageRecoveryTimer.Update(gameTime);
			UpdateProjectiles(gameTime);

		    if (currentStateType == AvatarStateType.Dead)
				return;

			if (CurrentState != null)
			{
				CurrentState.Update(gameTime);

				// A state that forbids movement freezes the ritual timer, except while taking
				// damage.
				if (currentStateType != AvatarStateType.TakingDamage)
					if (CurrentState != null && !CurrentState.AllowMovement)
						return;
			}

			#region Update State Timer
			stateTimer.Update(gameTime);
			if (stateTimer.Complete)
			{
				if (supremeBeing1State == SupremeBeing1State.Hiding)
				{
					// Uses the waypoint rolled last time, then rolls the next one.
					position = waypoints[nextWaypoint] * FieldScreen.Map.TileWidth;
					nextWaypoint = GaltaVikGame.Random.Next() % waypoints.Length;

					if (FieldScreen.Player.Position.X < position.X)
						Direction = AvatarDirection.Left;
					else
						Direction = AvatarDirection.Right;

					supremeBeing1State = SupremeBeing1State.WarpIn;
					stateTimer.Play(1000);
					GaltaVikGame.PlaySFX("GodWarp");
				}
				else if (supremeBeing1State == SupremeBeing1State.WarpIn)
				{
					if (!eventPlayed)
					{
						FieldScreen.GaltaVikGame.PrependEvent(142);
						eventPlayed = true;
					}

					supremeBeing1State = SupremeBeing1State.PreCastPause;
					stateTimer.Play(500);
				}
				else if (supremeBeing1State == SupremeBeing1State.PreCastPause)
				{
					// The pre-increment makes casts 1 and 2 ordinary and cast 3 holy: 1 % 3 and 2
					// % 3 are nonzero, and 3 % 3 is zero.
					if ((++castCount % 3) == 0)
						supremeBeing1State = SupremeBeing1State.CastingHoly;
					else
						supremeBeing1State = SupremeBeing1State.Casting;

					stateTimer.Play(1000);
				}
				else if (supremeBeing1State == SupremeBeing1State.CastingHoly)
				{
					supremeBeing1State = SupremeBeing1State.PostCastPause;
					stateTimer.Play(1000);

					// The spell fires only after the full 1000 ms casting animation has played.
					CastHoly(gameTime);
				}
				else if (supremeBeing1State == SupremeBeing1State.Casting)
				{
					supremeBeing1State = SupremeBeing1State.PostCastPause;
					stateTimer.Play(1000);

					CastRandomSpell(gameTime);
				}
				else if (supremeBeing1State == SupremeBeing1State.PostCastPause)
				{
					stateTimer.Play(1000);
					supremeBeing1State = SupremeBeing1State.WarpOut;

					GaltaVikGame.PlaySFX("GodWarpOut");
				}
				else if (supremeBeing1State == SupremeBeing1State.WarpOut)
				{
					supremeBeing1State = SupremeBeing1State.Hiding;
					stateTimer.Play(3000);

					position = Vector2.Zero;
				}
			}
			#endregion Update State Timer
			UpdateSpriteSheetPosition(gameTime);
		}

		public override void UpdateSpriteSheetPosition(GameTime gameTime)
		{
			// Right-facing is drawn mirrored, so the unflipped frames face left.
			if (Direction == AvatarDirection.Right)
				spriteEffects = SpriteEffects.FlipHorizontally;
			else
				spriteEffects = SpriteEffects.None;

			if (supremeBeing1State == SupremeBeing1State.WarpIn ||
				supremeBeing1State == SupremeBeing1State.WarpOut)
			{
				int[] seq = warpInSequence;
				// With 9 frames, progress 0.5 gives index 4, which is column 6. The clamp catches
				// progress 1.0, which would give index 9.
				int index = (int)(stateTimer.CounterPercent * seq.Length);

				if (supremeBeing1State == SupremeBeing1State.WarpOut)
					index = (int)((1.0f - stateTimer.CounterPercent) * (seq.Length - 1));

				if (index >= seq.Length) index = seq.Length - 1;

				spriteSheetX = spriteWidth * seq[index];
			}
			else if (supremeBeing1State == SupremeBeing1State.Casting ||
				supremeBeing1State == SupremeBeing1State.CastingHoly)
			{
				int[] seq = castSequenceMinor;
				if (supremeBeing1State == SupremeBeing1State.CastingHoly)
					seq = castSequenceMajor;

				int index = (int)(stateTimer.CounterPercent * seq.Length);

				if (index >= seq.Length) index = seq.Length - 1;

				spriteSheetX = spriteWidth * seq[index];
			}
			else if (supremeBeing1State == SupremeBeing1State.PostCastPause)
			{
				// Steps the minor cast frames in reverse: progress 0 gives index 1, and progress
				// 0.5 gives index 0.
				int index = (int)((1.0f - stateTimer.CounterPercent) * castSequenceMinor.Length - 1);
				if (index >= castSequenceMinor.Length) index = castSequenceMinor.Length - 1;

				spriteSheetX = spriteWidth * castSequenceMinor[index];
			}
			else
				spriteSheetX = 0;
		}

		public override void Draw(GameTime gameTime)
		{
			// Not drawn while hiding, when the position is parked at Vector2.Zero.
			if (supremeBeing1State == SupremeBeing1State.Hiding)
				return;

			base.Draw(gameTime);
		}

		protected override void OnDeath()
		{
			// The holy spell is held in its own field, so it is ended separately.
			EndAllSpells();
			holySpell1.EndSpell();
		}
	}
}
