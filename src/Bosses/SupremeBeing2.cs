/*
 * Runs the second form of a boss as a timer-driven state machine. Each phase sets stateTimer, and
 * Update moves to the next phase when the timer completes: Stopped, then Moving, then an eye beam,
 * a ground smash, a spell cast or another stop. While Moving, the body sways sideways and bobs;
 * drifting 64 pixels from its start switches to a sword attack on that side. Two hand enemies are
 * built in LoadContent and copy the boss's avatar state on every update. Sword and smash phases
 * wait on a 99999 ms timer, so they last until SwordSlashComplete or SmashGround is called.
 */
using GaltaVik.Spells;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GaltaVik.Bosses
{
	class SupremeBeing2 : Enemy
	{
        private HolySpell1 holySpell1;
        private HolyPortal holyPortal;
        /// <summary>
        /// Counts finished Moving steps; Update picks the next attack from which numbers divide it.
        /// </summary>
        private int moveCounter = 0;

		public SupremeBeing2StateType SupremeBeing2State => supremeBeing2StateType;

		/// <summary>
		/// Both hands must report ready before this is true.
		/// </summary>
		public bool BothHandsReadyToSmash => leftHand.ReadyToSmash && rightHand.ReadyToSmash;

        public override bool IsBoss => true;

        public enum SupremeBeing2StateType
        {
            Moving,
            Stopped,
            LeftSwordAttack,
            RightSwordAttack,
            PreparingGroundSmash, // Stops in centre and moves one hand backwards and then forwards to smash the ground
            Smashing, // Just the Hand smashing into the ground. 
            Casting, // Holy or Holy Portal spell
            EyeBeam, // Eye beam attack
            PreDying,
        }

        private Texture2D head;
        private Texture2D body;
        private Vector2 drawOffset = Vector2.Zero;
        private SupremeBeing2StateType supremeBeing2StateType = SupremeBeing2StateType.Stopped;
        /// <summary>
        /// Resolves to (256, 352); the sideways sway limit and the vertical bob are both measured
        /// from this point.
        /// </summary>
        private Vector2 startPosition = new Vector2(16, 22) * 16;
        private Vector2 targetPosition;
        private SupremeBeing2Hand leftHand;
        private SupremeBeing2Hand rightHand;

        /// <summary>
        /// Holds one spawn point per hand: index 0 for the left hand, index 1 for the right.
        /// </summary>
        private EnemySpawnPoint[] handSpawnPoints = new EnemySpawnPoint[2];

        /// <summary>
        /// Drives every phase: each state sets its own duration, and Update acts only when the
        /// timer completes.
        /// </summary>
        private Timer stateTimer = new Timer();
        private float offsetTimer = 0;
        /// <summary>
        /// Flips at each 64 pixel limit, so successive Moving steps sweep back and forth across the
        /// arena.
        /// </summary>
        private bool moveLeft;

        public SupremeBeing2(FieldScreen fieldScreen) : base(fieldScreen, GaltaVikGame.EnemyTypes[106])
        {
            desiredDrawOrder = 1;
        }


        public override void LoadContent()
		{
			base.LoadContent();
            body = FieldScreen.Content.Load<Texture2D>("EnemySprites//SupremeBeingForm2_Body");


			// Pass 0 builds the left hand and pass 1 the right; both get a back reference to this
			// boss.
			for (int i=0;i<2;i++)
			{
                Enemy e;
				if (i==0)
				{
                    leftHand = new SupremeBeing2Hand(FieldScreen);
                    leftHand.SupremeBeing2 = this;
                    leftHand.RightHand = false;
                    e = leftHand;
				} else
				{
					rightHand = new SupremeBeing2Hand(FieldScreen);
                    rightHand.SupremeBeing2 = this;
                    rightHand.RightHand = true;
                    e = rightHand;
				}
                // Each hand is initialized and loaded, then registered with the field as a
                // non-respawning spawn point and respawned so it is live on the field.
                e.Initialize();
                e.LoadContent();
                EnemySpawnPoint pnt = new EnemySpawnPoint();
                pnt.Enemy = e;
                pnt.AutoRespawn = false;
                handSpawnPoints[i] = pnt;
                FieldScreen.AddEnemySpawnPoint(pnt);
                pnt.Enemy.Respawn();
                pnt.Enemy.Enabled = true;
                pnt.Position = position;
                holySpell1 = (HolySpell1)GaltaVikGame.SpellList[1206].CreateInstance();
                holyPortal = (HolyPortal)GaltaVikGame.SpellList[1209].CreateInstance();
			}

            Texture2D tex = FieldScreen.Content.Load<Texture2D>("SpellSprites//SupremeBeingForm2_EyeBeamSheet");
			// Cuts the beam texture into four equal frames across one row, matching AnimFrames
			// below.
			SpriteSheet sheet = new SpriteSheet(tex, tex.Width / 4, tex.Height);
			Projectile eyeBeam = new Projectile(FieldScreen)
			{
				SpriteSheet = sheet,
				SpriteSheetX = 0,
                SpriteSheetY = 0,
                RotationEffect = SpriteEffects.None,
				AnimFrames = 4,
                AnimLength = 1000,
				Attack = new Attack(300, Vector2.Zero, Element.Holy, DamageType.Phyicical),
                Flicker = false,
                LoopAnimation = false,
				
			};
			// The eye beam must stay at index 0: StartEyebeam, the EyeBeam branch and the flicker
			// check in Update all reach it as projectiles[0].
			projectiles.Add(eyeBeam);

            // The spell projectiles are added after the beam, so they take the indices from 1
            // onward.
            projectiles.Add(holySpell1.Projectile);

            for (int i=0;i<holyPortal.Projectiles.Count;i++)
			{
                projectiles.Add(holyPortal.Projectiles[i]);
			}
        }

		public override void Initialize()
		{
			base.Initialize();
            // The boss waits 3 seconds in Stopped before its first move.
            stateTimer.Play(3000);
            supremeBeing2StateType = SupremeBeing2StateType.Stopped;
            id = 666;
		}

        /// <summary>
        /// Starts a 500 ms Smashing phase; when it ends, Update stops shaking and rests in Stopped
        /// for 1500 ms.
        /// </summary>
        public void SmashGround()
        {
            supremeBeing2StateType = SupremeBeing2StateType.Smashing;
            FieldScreen.ShakeScreen = true;
            GaltaVikGame.PlaySFX("GroundPound");
            stateTimer.Play(500);
        }

        protected override void OnDeath()
        {
            GaltaVikGame.StopSFX("GroundPound");
            GaltaVikGame.StopSFX("GodEyeBeam");
            EndAllSpells();
            holySpell1.EndSpell();
        }

        /// <summary>
        /// Ends a sword attack by resting in Stopped for 500 ms, after which Update starts the next
        /// Moving step.
        /// </summary>
        public void SwordSlashComplete()
        {
            supremeBeing2StateType = SupremeBeing2StateType.Stopped;
            stateTimer.Play(500);
        }

        public override void Update(GameTime gameTime)
        {
            // The damage recovery timer is updated even while the boss is dead.
            if (damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            UpdateProjectiles(gameTime);

            // Both spells are updated before the death check, so an active spell keeps updating
            // until the death branch below ends it.
            holySpell1.Update(gameTime);
            holyPortal.Update(gameTime);

            // On death, both spells are ended and both hands are set to Dead, and the rest of the
            // update is skipped every frame afterwards.
            if (currentStateType == AvatarStateType.Dead)
            {
                holyPortal.EndSpell();
                holySpell1.EndSpell();
                leftHand.ChangeState(AvatarStateType.Dead);
                rightHand.ChangeState(AvatarStateType.Dead);
                return;
            }

            // If the current avatar state forbids movement, the attack cycle pauses. TakingDamage
            // is the exception: it lets the cycle keep running.
            if (CurrentState != null)
            {
                leftHand.ChangeState(currentStateType);
                rightHand.ChangeState(currentStateType);
                CurrentState.Update(gameTime);
                if (currentStateType != AvatarStateType.TakingDamage && CurrentState!=null && !CurrentState.AllowMovement)
                {
                    return;
                }
            }

            stateTimer.Update(gameTime);
            if (stateTimer.Complete)
			{
                if (supremeBeing2StateType==SupremeBeing2StateType.Stopped)
				{
                    // When stopped, move the hands to the side to give sword clearance 

                    leftHand.ResetState(250);
                    rightHand.ResetState(250);

                    supremeBeing2StateType = SupremeBeing2StateType.Moving;

                    stateTimer.Play(250);
				} else if (supremeBeing2StateType == SupremeBeing2StateType.Moving)
				{                    
                    // increment move counter, multiples of 3 are eyebeam, multiples of 5 are pound the ground, multiples of 7 are casting
                    moveCounter++;
                    // The checks run in this order, so 3, 6, 9 and 15 give the eye beam, 5 and 10
                    // give the smash, 7 and 14 give a cast, and any other count just stops.
                    if (moveCounter % 3 == 0)
					{
                        // start eyebeam
                        StartEyebeam();
				    }
                    else if (moveCounter % 5 == 0)
                    {
                        // start pound the ground                        
                        supremeBeing2StateType = SupremeBeing2StateType.PreparingGroundSmash;
                        // Nothing in Update ends this wait; the phase lasts until SmashGround is
                        // called.
                        stateTimer.Play(99999);
                    } else if (moveCounter %7 == 0)
					{                        
                        // brings hands out for casting
                        stateTimer.Play(750);
                        supremeBeing2StateType = SupremeBeing2StateType.Casting;
                        leftHand.ResetState(1000);
                        rightHand.ResetState(1000);
					} else
					{
                        // just stop at the centre
                        supremeBeing2StateType = SupremeBeing2StateType.Stopped;
                        stateTimer.Play(500);
					}
                    // Shakes the screen and plays a sound at the end of every Moving step,
                    // whatever comes next.
                    FieldScreen.ShakeScreen = true;
                    GaltaVikGame.PlaySFX("DoorOpened");
                    
                }
                else if (supremeBeing2StateType==SupremeBeing2StateType.Smashing)
				{                    
                    FieldScreen.ShakeScreen = false;
                    supremeBeing2StateType = SupremeBeing2StateType.Stopped;
                    stateTimer.Play(1500);
				} else if (supremeBeing2StateType==SupremeBeing2StateType.EyeBeam)
				{
                    supremeBeing2StateType = SupremeBeing2StateType.Stopped;
                    stateTimer.Play(750);
                    projectiles[0].Enabled = false; // remove eye beam
				} else if (supremeBeing2StateType == SupremeBeing2StateType.Casting)
				{
                    // No cast starts until both hands report ready, so the boss can sit in Casting
                    // until they do.
                    if (leftHand.ReadyToCast && rightHand.ReadyToCast)
					{
                        if (GaltaVikGame.Random.NextDouble() < 0.5f)
                        {
                            CastHolyPortal(gameTime);
                        }
                        else
                        {
                            CastHoly1(gameTime);
                        }
                    }
				}
			}


            // The beam flickers on its first and last frames.
            if (projectiles[0].CurrentFrame==3 || projectiles[0].CurrentFrame==0)
			{
                projectiles[0].Flicker = true;
			} else
			{
                projectiles[0].Flicker = false;
			}

            if (supremeBeing2StateType==SupremeBeing2StateType.Moving)
			{
                // Sways one pixel per update in the current direction.
                if (moveLeft)
				{
                    position.X -= 1;
				} else
				{
                    position.X += 1;
				}

                // Passing 64 pixels right of the start begins the right sword attack, and passing
                // 64 pixels left begins the left one. Each also reverses the sway and waits on a
                // 99999 ms timer until SwordSlashComplete is called.
                if (position.X - startPosition.X>64)
				{
                    supremeBeing2StateType = SupremeBeing2StateType.RightSwordAttack;
                    stateTimer.Play(99999);
                    moveLeft = true;
                } else if (startPosition.X-position.X>64)
				{
                    supremeBeing2StateType = SupremeBeing2StateType.LeftSwordAttack;
                    stateTimer.Play(99999);
                    moveLeft = false;
                }

                // Bobs up to 4 pixels above startPosition. The bob peaks halfway through the
                // timer, since sin(0.5·π) = 1.
                position.Y = startPosition.Y - 4 * (float)Math.Sin(stateTimer.CounterPercent * Math.PI);

            } else if (supremeBeing2StateType!=SupremeBeing2StateType.Smashing && FieldScreen.ShakeScreen &&stateTimer.Counter>250)
				{
                FieldScreen.ShakeScreen = false;
			}           
           

            // Copies the avatar state to the hands a second time, after this frame's state
            // changes.
            leftHand.ChangeState(currentStateType);
            rightHand.ChangeState(currentStateType);


            if (currentStateType==AvatarStateType.Dead || currentStateType==AvatarStateType.Dying)
			{
                return;
			}


		    // During the smash, a player who is not jumping is stunned. Setting moveCounter to 6
		    // makes the next step count 7, which is a cast.
		    if (supremeBeing2StateType==SupremeBeing2StateType.Smashing && !FieldScreen.Player.Jumping)
			{
                FieldScreen.Player.ChangeState(AvatarStateType.Stunned);
                moveCounter = 6;
			}

            UpdateSpriteSheetPosition(gameTime);         

        }

        protected void CastHolyPortal(GameTime gameTime)
		{
            // Opens the portal 16 pixels left of and 32 pixels above the boss's position. The boss
            // stays Stopped for the portal's full duration.
            holyPortal.BeginSpell(10, this, position + new Vector2(-16, -32), gameTime);
            supremeBeing2StateType = SupremeBeing2StateType.Stopped;
            stateTimer.Play(holyPortal.Duration);
        }

        protected void CastHoly1(GameTime gameTime)
		{                        
            Vector2 target = FieldScreen.Player.Position;

            // Centres the spell horizontally over the player, then lifts it by half its own height
            // plus the player's height.
            target.X -= (holySpell1.SpriteWidth - FieldScreen.Player.SpriteWidth) / 2f;
            target.Y -= (holySpell1.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);
            holySpell1.SetValue(400);
            // Casts toward the adjusted target with a value of 400, then rests for 2.5 seconds.
            holySpell1.BeginSpell(15, position, target);                        

            supremeBeing2StateType = SupremeBeing2StateType.Stopped;
            stateTimer.Play(2500);
		}

        protected void StartEyebeam()
		{
            supremeBeing2StateType = SupremeBeing2StateType.EyeBeam;
            stateTimer.Play(2100);
            // Places the beam centred horizontally under the boss and 54 pixels below its
            // position, then arms it and loops its animation at 700 ms. The 2100 ms timer ends the
            // beam in Update.
            projectiles[0].Position = position + new Vector2((spriteWidth - projectiles[0].SpriteSheet.SpriteWidth) / 2, 54);
            
            projectiles[0].Arm();
            projectiles[0].ResetTimer();
            projectiles[0].LoopAnimation = true;
            projectiles[0].AnimLength = 700;

            GaltaVikGame.PlaySFX("GodEyeBeam");
		}

        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            // Uses frame x = 96 by default and 0 while taking damage. It switches to 192 during
            // the eye beam, and also while the portal is running and the game's flicker flag is
            // on.
            spriteSheetX = 96;
            spriteSheetY = 0;
            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;

            if (currentStateType == AvatarStateType.TakingDamage)
            {
                spriteSheetX = 0;
            }
            if (supremeBeing2StateType == SupremeBeing2StateType.EyeBeam)
			{
                spriteSheetX = 192;
			}

            if (holyPortal.Running && holyPortal.CurrentState==HolyPortal.PortalState.Running
                && FieldScreen.GaltaVikGame.FlickerOn)
			{
                spriteSheetX = 192;
			}            
        }

        public override int TakeDamage(Attack attack)
        {
            // Ends both spells once HP falls to zero or below, so they do not outlast the hit that
            // kills the boss.
            int dmg = base.TakeDamage(attack);
            if (HP<=0)
			{
                holySpell1.EndSpell();
                holyPortal.EndSpell();
			}
            return dmg;
        }

        /// <summary>
        /// Draws the portal and body before the map. Dead bosses draw neither body nor hands.
        /// </summary>
        public override void PreMapDraw(GameTime gameTime)
		{
			if (holyPortal.Running)
			{
                holyPortal.DrawPortal(gameTime);
			}

            if (currentStateType!=AvatarStateType.Dead)
            {
                Vector2 drawPosition = position;
                // Centres the wider body texture under the sprite. For example, a body 160 pixels
                // wide over a 96 pixel sprite shifts 32 pixels left; the body is also drawn 16
                // pixels lower.
                drawPosition.X -= (body.Width - spriteWidth)/2;
                drawPosition.Y += 16;
                FieldScreen.SpriteBatch.Draw(body, drawPosition, new Color(new Vector4(opacity)));

                // While dying, the hands are updated and drawn here, because Draw skips them in
                // that state.
                if (currentStateType==AvatarStateType.Dying)
				{
                    leftHand.Update(gameTime);
                    rightHand.Update(gameTime);
                    leftHand.DrawHand();
                    rightHand.DrawHand();
				}
                base.Draw(gameTime);  
            }


            base.PreMapDraw(gameTime);
		}

        public override void Draw(GameTime gameTime)
        {
            // Draws the hands only while the boss is neither dead nor dying.
            if (currentStateType!=AvatarStateType.Dead && currentStateType!=AvatarStateType.Dying)
			{
                leftHand.DrawHand();
                rightHand.DrawHand();
            }
        }
    }
}
