/*
 * Drives a boss enemy through a timed state machine of walking between waypoints, charging,
 * eye-beam, gun-burst and missile-salvo attacks. Update advances the animation timer and
 * stateTimer, picks the next state when a timed state finishes, and moves the boss while walking
 * or charging. UpdateSpriteSheetPosition then maps state and animTimer to a sprite frame, and
 * fires gun bullets and missiles on particular frame transitions. All projectiles are created once
 * in LoadContent and reused, so LoadContent must run before Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
	class Mechanoid : Enemy
	{
		Timer stateTimer = new Timer();
		

		const float maxBeamInterval = 2000;

		/// <summary>
		/// Pooled spell instances; six missiles form one salvo and 32 bullets cover one gun burst.
		/// </summary>
		MechanoidMissile[] missiles = new MechanoidMissile[6];
		MechanoidGunFire[] gunFire = new MechanoidGunFire[32];

		Vector2 chargeTarget = Vector2.Zero;

		int previousFrame;
		int currentBullet;
		
		int[] defaultAnimSequence = new int[] { 0, 1, 2, 3 };
		int[] idleAnimSequence = new int[] { 2, 3 };
		int[] walkAnimSequence = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
		int[] closeBatteriesSequence = new int[] { 3, 1, 0 };

		float moveSpeed = 2f;
		float animLength = 1000;
		float openBatteriesLength = 1500;
		float closeBatteriesLength = 500;
		float beamLength = 2200;

		float maxPauseLength = 750;
		float firingGunLength = 1500;

		/// <summary>
		/// Waypoints are in 16-pixel tiles and are multiplied by 16 wherever they are used as pixel
		/// positions.
		/// </summary>
		Vector2[] waypoints = new Vector2[]
		{
			new Vector2(13, 25.5f),
			new Vector2(31, 25.5f),
			new Vector2(13, 30),
			new Vector2(31,30),
		};

		int nextWaypoint = 0;

		float beamTimer = maxBeamInterval;

		MechanoidState state = MechanoidState.Idle;

		/// <summary>
		/// Number of gun bursts left before the next missile salvo, refilled to a value from 1 to
		/// 3.
		/// </summary>
		int fireMissileCountdown = 0;

		/// <summary>
		/// Length in milliseconds of one full animation cycle for the current state. For FiringGun
		/// it is 1500 / 16 = 93.75 ms. Two bullets fire per cycle, so the 16 cycles of a burst can
		/// use all 32 pooled bullets.
		/// </summary>
		protected override float AnimLength
		{
			get
			{
				if (state == MechanoidState.Walking)
					return 750;
				else if (state == MechanoidState.OpenBatteries)
					return openBatteriesLength;
				else if (state == MechanoidState.FiringGun)
					return firingGunLength / 16;
				else if (state == MechanoidState.EyeBeam)
					return beamLength / 2;
				else if (state == MechanoidState.Charging)
					return 375;
				else if (state == MechanoidState.Idle)
					return 500;
				else
					return base.AnimLength;
			}
		}

		protected Projectile EyeBeamProjectile
		{
			// The eye beam is added to projectiles before any missile or bullet, so it always sits
			// at index 0.
			get { return projectiles[0]; }
		}

		bool FacingLeft
		{
			get
			{
				// FlipHorizontally means the boss faces right, since moving with positive X sets
				// it.
				return spriteEffects == SpriteEffects.FlipHorizontally;
			}
		}

		public Mechanoid(FieldScreen fieldScreen): base(fieldScreen, GaltaVikGame.EnemyTypes[49])
		{
		}

		public override void LoadContent()
		{
			// Starts the boss Idle with a 2000 ms timer, so its first decision comes two seconds
			// after loading.
			stateTimer.Play(maxBeamInterval);
			fireMissileCountdown = GaltaVikGame.Random.Next(3) + 1;
			Texture2D eyeBeamTexture = FieldScreen.Content.Load<Texture2D> ("SpellSprites/eyeBeam");
			SpriteSheet eyeBeamSS = new SpriteSheet (eyeBeamTexture, 160, 128);
			Projectile eyeBeam = new Projectile (FieldScreen);
			eyeBeam.SpriteSheet = eyeBeamSS;
			eyeBeam.SpriteSheetX = 0;
			eyeBeam.SpriteSheetY = 0;
			eyeBeam.RotationEffect = SpriteEffects.None;
			eyeBeam.AnimFrames = 6;
			eyeBeam.AnimLength = 1000;
			eyeBeam.Attack = new Attack (250, Vector2.Zero, Element.None, DamageType.Phyicical);
			eyeBeam.LoopAnimation = true;
			eyeBeam.Flicker = true;
			eyeBeam.Direction = Vector2.Zero;
			// Added first so that EyeBeamProjectile can find it at index 0.
			projectiles.Add (eyeBeam);
			for (int i = 0; i < missiles.Length; i++) {
				missiles [i] = (MechanoidMissile)GaltaVikGame.SpellList [1204].CreateInstance ();
				projectiles.Add (missiles [i].Projectile);
			}
			for (int i = 0; i < gunFire.Length; i++) {
				gunFire [i] = (MechanoidGunFire)GaltaVikGame.SpellList [1205].CreateInstance ();
				projectiles.Add (gunFire [i].Projectile);
			}
			base.LoadContent ();
			// Sets the first sprite frame before the first Update.
			UpdateSpriteSheetPosition (null);
		}

		public override bool IsBoss
		{
			get
			{
				return true;
			}
		}

		void PlayNextState()
		{
		}

		void StartMissileAttack()
		{
			this.state = MechanoidState.OpenBatteries;
			stateTimer.Play(openBatteriesLength);
			GaltaVikGame.PlaySFX("MechBattery");
		}

		void StartGunAttack()
		{
			this.state = MechanoidState.FiringGun;
			stateTimer.Play(firingGunLength);
			currentBullet = 0;
		}


		/// <summary>
		/// Updates the missile and bullet spells themselves, then the shared projectile list
		/// through the base class.
		/// </summary>
		protected override void UpdateProjectiles(GameTime gameTime)
		{
			for (int i = 0; i < missiles.Length; i++)
			{
				missiles[i].Update(gameTime);
			}
			for (int i = 0; i < gunFire.Length; i++)
			{
				gunFire[i].Update(gameTime);
			}
			base.UpdateProjectiles(gameTime);
		}

		/// <summary>
		/// Places the beam beside the eye for the current facing: 92 px right of position when
		/// facing right, 120 px left when facing left, and 11 px up.
		/// </summary>
		void StartBeamAttack()
		{
			GaltaVikGame.PlaySFX("MechBeam");
			this.ResetAnimTimer();
			this.state = MechanoidState.EyeBeam;
			EyeBeamProjectile.Arm();
			stateTimer.Play(beamLength);
			EyeBeamProjectile.Enabled = true;
			EyeBeamProjectile.RotationEffect = this.spriteEffects;
			EyeBeamProjectile.Position = this.position;

			float YOffset = -11;
			if (spriteEffects == SpriteEffects.FlipHorizontally)
			{
				EyeBeamProjectile.Position = this.position + new Vector2(92, YOffset);
			}
			else
			{
				EyeBeamProjectile.Position = this.position + new Vector2(-120, YOffset);
			}

		}

		void StartBeamAttackTimer()
		{
			// Gives the boss 1000 to 1999 ms of walking before it fires the next eye beam.
			stateTimer.Play(1000 + GaltaVikGame.Random.Next(1000));
		}

		public override void Update(GameTime gameTime)
		{
			this.UpdateProjectiles(gameTime);

			if (damageRecoveryTimer.Running)
				damageRecoveryTimer.Update(gameTime);


			// A dying boss is forced to Idle so that it leaves every attack state.
			if (currentStateType == AvatarStateType.Dying)
				state = MechanoidState.Idle;

			// Hides the beam in any state other than EyeBeam, including right after the beam ends.
			if (state != MechanoidState.EyeBeam)
			{
				EyeBeamProjectile.Enabled = false;
			}

			if (CurrentState != null)
			{
				CurrentState.Update(gameTime);

				// Dying and dead bosses skip all movement and attack logic.
				if (currentStateType == AvatarStateType.Dying || currentStateType == AvatarStateType.Dead)
					return;
			}

			if (this.currentStateType == AvatarStateType.Dead)
				return;

			heading = Vector2.Zero;

			// animTimer wraps within the current state's cycle, so frame indices are derived from
			// a value in the range 0 to AnimLength.
			animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

			stateTimer.Update(gameTime);
			attackRateTimer.Update(gameTime);

			// Walking and Charging end by arrival or by the beam timer below, not here. Every
			// other state changes when its timer completes.
			if (state != MechanoidState.Walking && state != MechanoidState.Charging && stateTimer.Complete)
			{
				ResetAnimTimer();

				if (state == MechanoidState.Idle)
				{
					bool attackStarted = false;

					// Attacks only while above the player and facing them with more than 64 px
					// between the boss edge and the player.
					if (position.Y < FieldScreen.Player.Position.Y)
					{
						if (spriteEffects == SpriteEffects.None && FieldScreen.Player.Position.X + 64 < position.X ||
							spriteEffects == SpriteEffects.FlipHorizontally && position.X + spriteWidth + 64 < FieldScreen.Player.Position.X)
						{
							// With a countdown of 2, for example, the next two attacks are gun
							// bursts and the third is a missile salvo, which then refills the
							// countdown.
							if (fireMissileCountdown > 0)
							{
								fireMissileCountdown--;
								StartGunAttack();
							}
							else
							{
								fireMissileCountdown = GaltaVikGame.Random.Next(3) + 1;
								StartMissileAttack();
							}

							attackStarted = true;
						}
					}

					if (!attackStarted)
					{
						state = MechanoidState.Charging;

						// A far player, more than 200 px away, is charged directly. When the
						// player is to the right, the target shifts left by three quarters of the
						// sprite width. A near player makes the boss charge to the opposite top
						// waypoint instead.
						if ((FieldScreen.Player.Position - position).Length() > 200)
						{
							chargeTarget = FieldScreen.Player.Position;
							if (position.X < FieldScreen.Player.Position.X)
							{
								chargeTarget.X -= spriteWidth * 0.75f;
							}
						}
						else
						{
							// Exact equality holds only when the boss was snapped onto waypoint 0
							// on arrival.
							if (position.X == waypoints[0].X * 16)
								chargeTarget = waypoints[1] * 16;
							else
								chargeTarget = waypoints[0] * 16;
						}
					}

				}
				else if (state == MechanoidState.EyeBeam)
				{
					state = MechanoidState.Walking;
					StartBeamAttackTimer();
					this.EyeBeamProjectile.ResetTimer();
				}

				else if (state == MechanoidState.OpenBatteries)
				{
					state = MechanoidState.CloseBatteries;
					stateTimer.Play(closeBatteriesLength);
				}
				else if (state == MechanoidState.CloseBatteries)
				{
					state = MechanoidState.Walking;
					StartBeamAttackTimer();
				}
				else if (state == MechanoidState.FiringGun)
				{
					state = MechanoidState.Walking;
					StartBeamAttackTimer();
				}
				
			}

			// Charging moves at three times walking speed, 6 px per update against 2.
			if (state == MechanoidState.Walking || state == MechanoidState.Charging)
			{
				float speed = moveSpeed;
				if (state == MechanoidState.Charging)
					speed = moveSpeed * 3;

				// A completed timer while Walking means the beam interval is over. The boss turns
				// toward the player and fires, which interrupts the walk.
				if (state == MechanoidState.Walking && stateTimer.Complete)
				{
					if (FieldScreen.Player.Position.X > position.X)
					{
						spriteEffects = SpriteEffects.FlipHorizontally;
					}
					else
					{
						spriteEffects = SpriteEffects.None;
					}
					StartBeamAttack();
				}
				else
				{
					Vector2 dest = waypoints[nextWaypoint] * 16;
					if (state == MechanoidState.Charging)
					{
						dest = chargeTarget;
					}

					Vector2 delta = dest - position;

					// Treats being within one step of the target as arrival, so the boss never
					// overshoots.
					if (delta.Length() <= speed)
					{
						if (state == MechanoidState.Charging)
						{
							state = MechanoidState.Walking;
							StartBeamAttackTimer();
							EyeBeamProjectile.ResetTimer();
						}
						else
						{
							// Waypoints 1 and 3 are the right-hand ones at x = 31, so the boss
							// faces left there and right at the others.
							if (nextWaypoint == 1 || nextWaypoint == 3)
								spriteEffects = SpriteEffects.None;
							else
								spriteEffects = SpriteEffects.FlipHorizontally;
							position = dest;
							state = MechanoidState.Idle;

							// Pauses 375 to 1124 ms before the next Idle decision.
							stateTimer.Play(maxPauseLength / 2 + (float)GaltaVikGame.Random.NextDouble() * maxPauseLength);

							int currentWaypoint = nextWaypoint;
							// Redraws until a different waypoint comes up, so the boss always
							// walks somewhere new.
							while (nextWaypoint == currentWaypoint)
								nextWaypoint = GaltaVikGame.Random.Next(waypoints.Length);
						}
					}
					else
					{
						delta.Normalize();
						position += delta * speed;

						if (delta.X > 0)
						{
							spriteEffects = SpriteEffects.FlipHorizontally;
							heading.X = 1;
						}
						else if (delta.X < 0)
						{
							spriteEffects = SpriteEffects.None;
							heading.X = -1;
						}

						if (delta.Y < 0)
						{
							heading.Y = -1;
						}
						else if (delta.Y > 0)
						{
							heading.Y = 1;
						}
					}
				}
			}

			Point collisionRectOffset = new Point(20, 30);
			Rectangle shadowRect = WorldSpaceCollisionBox;
			shadowRect.X -= collisionRectOffset.X;
			shadowRect.Width += collisionRectOffset.X * 2;
			shadowRect.Y -= collisionRectOffset.Y;
			shadowRect.Height += collisionRectOffset.Y * 2;

			// Rounds the position to whole pixels after movement.
			position.X = (float)Math.Round(position.X, 0);
			position.Y = (float)Math.Round(position.Y, 0);
			
			UpdateSpriteSheetPosition(gameTime);
		}

		void ResetAnimTimer()
		{
			this.previousFrame = -1;
			animTimer = 0;
		}

		void FireGun()
		{
			// Ignores further frame triggers once all 32 bullets of this burst have been used.
			if (currentBullet < gunFire.Length)
			{
				Vector2 barrelLoc = position;
				// Bullets alternate between two barrels: even ones at (8, 65) and odd ones at (14,
				// 86), shifted 96 px when facing right.
				if (currentBullet % 2 == 0)
				{
					barrelLoc.X += 8;
					barrelLoc.Y += 65;
				}
				else
				{
					barrelLoc.X += 14;
					barrelLoc.Y += 86;
				}

				if (spriteEffects == SpriteEffects.FlipHorizontally)
					barrelLoc.X += 96;

				// Aims at least 128 px forward and 32 px down, or farther to reach the player. For
				// example, a barrel at x 300 with the player at x 250 still uses 128, negated when
				// facing left, plus 0 to 7 px of jitter on each axis.
				Vector2 deltaDest = new Vector2(128, 32);
				deltaDest.X = Math.Max(deltaDest.X, Math.Abs(barrelLoc.X - FieldScreen.Player.Position.X));
				deltaDest.Y = Math.Max(deltaDest.Y, Math.Abs(barrelLoc.Y - FieldScreen.Player.Position.Y));

				if (spriteEffects != SpriteEffects.FlipHorizontally)
					deltaDest.X *= -1;

				deltaDest.X += GaltaVikGame.Random.Next(8);
				deltaDest.Y += GaltaVikGame.Random.Next(8);

				gunFire[currentBullet].Projectile.RotationEffect = this.spriteEffects;
				gunFire[currentBullet].BeginSpell(100, barrelLoc, barrelLoc + deltaDest);
				currentBullet++;
			}
		}

		void FireMissiles()
		{
			Vector2 dest = FieldScreen.Player.Position;
			// With the player within 100 px horizontally, missiles land 150 px to one side of the
			// boss instead: to the right when it stands on waypoint 0, otherwise to the left.
			if (Math.Abs(dest.X - position.X) < 100)
			{
				if (position.X == waypoints[0].X * 16)
					dest.X = position.X + 150;
				else
					dest.X = position.X - 150;
			}

			Vector2 destOffset = new Vector2(10, 16);
			if (spriteEffects == SpriteEffects.FlipHorizontally)
				destOffset.X = 74;

			int directionModifier = 1;
			for (int i = 0; i < missiles.Length; i++)
			{
				Vector2 barrelLoc = position + destOffset;

				// Two volleys of three share the same speeds of 2.0, 1.75 and 1.5.
				if (i < 3)
					missiles[i].Speed = 1.0f + (4 - i) * 0.25f;
				else
					missiles[i].Speed = 1.0f + (4 - (i - 3)) * 0.25f;

				Vector2 missileDest = dest + destOffset;
				missileDest.Y -= 24;
				if (spriteEffects == SpriteEffects.FlipHorizontally)
				{
					directionModifier = -1;
					missileDest.X -= 64;
				}
				else
				{
					missileDest.X -= 24;
				}

				missiles[i].Projectile.RotationEffect = this.spriteEffects;

				missiles[i].BeginSpell(5, barrelLoc, missileDest);

				// Each missile starts and lands 5 px further down and along the facing direction
				// than the one before. An extra 8 px gap separates the two volleys, so the salvo
				// fans out.
				destOffset += new Vector2(5 * directionModifier, 5);
				if (i == 2)
					destOffset += new Vector2(8 * directionModifier, 8);
			}
		}

		public override void UpdateSpriteSheetPosition(GameTime gameTime)
		{
			this.spriteSheetX = 0;
			this.spriteSheetY = 0;
			int[] animSequence = defaultAnimSequence;
			
			if (state == MechanoidState.Walking || state == MechanoidState.EyeBeam || state == MechanoidState.Charging)
				animSequence = walkAnimSequence;
			else if (state == MechanoidState.CloseBatteries)
				animSequence = closeBatteriesSequence;
			else if (state == MechanoidState.Idle)
				animSequence = idleAnimSequence;

			// For example, walking with animTimer 500 of 750 gives 8 * 500 / 750 = 5.33, which is
			// frame 5.
			int currentFrame = (int)(animSequence.Length * animTimer / AnimLength);

			if (currentFrame >= animSequence.Length)
			{
				currentFrame = 0;
			}

			if (state == MechanoidState.Walking || state == MechanoidState.Charging)
			{
				// Walk frames 4 to 7 are drawn from the row below frames 0 to 3. Frame 5 becomes
				// column 1 on row 3.
				if (currentFrame >= 4)
				{
					currentFrame -= 4;
					this.spriteSheetY = spriteHeight * 3;
				}
				else
					this.spriteSheetY = spriteHeight * 2;

				// Frame 1 is reached twice per walk cycle, once on each row, so a step sound plays
				// twice per cycle.
				if (currentFrame == 1 && previousFrame != currentFrame)
					GaltaVikGame.PlaySFX("MechStep");
			}
			else if (state == MechanoidState.EyeBeam)
			{
				// The beam pose holds a single frame rather than animating.
				currentFrame = 2;
				this.spriteSheetY = spriteHeight;
			}
			else if (state == MechanoidState.OpenBatteries)
			{
				this.spriteSheetY = spriteHeight * 5;

				// The salvo fires once, when the 1500 ms battery animation passes from frame 2 to
				// 3.
				if (previousFrame == 2 && currentFrame == 3)
				{
					FireMissiles();
				}
			}
			else if (state == MechanoidState.CloseBatteries)
				this.spriteSheetY = spriteHeight * 5;
			else if (state == MechanoidState.FiringGun)
			{
				this.spriteSheetY = spriteHeight * 4;
				if ((previousFrame == 0 && currentFrame == 1) || (previousFrame == 2 && currentFrame == 3))
				{
					FireGun();
				}
			}
			else
			{
				this.spriteSheetY = spriteHeight;
			}

			// Stored so that the sound and attack triggers fire only on the frame where a
			// transition happens.
			previousFrame = currentFrame;

			this.spriteSheetX = spriteWidth * animSequence[currentFrame];
		}

		public override int TakeDamage(Attack attack)
		{
			return base.TakeDamage(attack);
		}

		/// <summary>
		/// Clears the boss status text and restores the level music when the boss dies.
		/// </summary>
		protected override void OnDeath()
		{
			statusText = string.Empty;
			FieldScreen.PlayLevelMusic();
		}

		/// <summary>
		/// Draws the missile spells after the base projectiles.
		/// </summary>
		public override void DrawProjectiles(GameTime gameTime)
		{
			base.DrawProjectiles(gameTime);

			for (int i = 0; i < missiles.Length; i++)
			{
				missiles[i].Draw(gameTime);
			}
			
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}

		/// <summary>
		/// Behaviour phases of the boss. Idle, EyeBeam, OpenBatteries, CloseBatteries and FiringGun
		/// end on stateTimer. Walking and Charging end on arrival or when the beam timer completes.
		/// </summary>
		enum MechanoidState
		{
			Idle,
			Walking,
			EyeBeam,
			OpenBatteries,
			CloseBatteries,
			FiringGun,
			Charging
		}
	}
}
