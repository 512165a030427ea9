/*
 * Runs a boss enemy that places seven escort enemies around itself when content loads. Between
 * stretches of ordinary enemy behaviour, it picks one of two special attacks at random each time
 * specialAttackTimer completes. The Spell attack plays a casting wind-up, aims at the player and
 * fires shadowSpell. The Charge attack shows a cloud of orbs for the charge time, then fires three
 * pooled projectiles along its facing direction. Update is the state machine over attackState, and
 * the shared projectiles list holds the boss's three shots at indices 0 to 2, followed by the
 * spell's projectiles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Bosses
{
    /// <summary>
    /// Represents the Darkmancer. The final boss in the game.
    /// </summary>
    class TarkanAmush : Enemy
    {

        #region Attack State Enum
        /// <summary>
        /// Default runs the base enemy behaviour; Spell and Charge each suspend it until their
        /// attack finishes and sets the state back to Default.
        /// </summary>
        private enum AttackState
        {
            Default,
            Spell,
            Charge
        }
        #endregion

        #region Properties
        public override bool MoveEnabled
        {
            get { return base.MoveEnabled; }
            set
            {
                base.MoveEnabled = value;

                // Forwards the value to every escort, so children must already be filled by
                // LoadContent; before that the loop reaches a null spawn point.
                for (int i = 0; i < children.Length; i++)
                {
                    children[i].Enemy.MoveEnabled = value;
                }
            }
        }

        public override bool IsBoss { get { return true; } }

        public override bool KeepInCameraView
        {
            // The getter reports true whatever was set, while the setter still stores the value in
            // the base class.
            get { return true; }
            set { base.KeepInCameraView = value; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Fixed pool of twelve orbs, drawn only during a charge; an orb found dead is respawned on
        /// the next charge update, so the cloud keeps twelve orbs.
        /// </summary>
        protected ChargeOrb[] chargeOrbs = new ChargeOrb[12];
        /// <summary>
        /// One spawn point per escort, in the order LoadContent fills them; the index picks both
        /// the enemy type and the offset from the boss.
        /// </summary>
        private EnemySpawnPoint[] children = new EnemySpawnPoint[7];

        #endregion

        /// <summary>
        /// Counts the gap to the next special attack while in Default, and is replayed with
        /// chargeLength when a charge starts, so the same timer also measures the charge.
        /// </summary>
        protected Timer specialAttackTimer = new Timer();

        private const float specialAttackInterval = 5000;
        private const float chargeLength = 1500;

        /// <summary>
        /// 0, 1 or 2; raised at one third and two thirds of the charge and read by RespawnOrb to
        /// pick orb distance, speed and size.
        /// </summary>
        private int chargeLevel;
        private AttackState attackState;

        private Texture2D chargeOrbTexture;
        private SpriteSheet projectileSpriteSheet;

        private Spells.AttackSpellB shadowSpell;

        /// <summary>
        /// Constructs a new Darkmancer.
        /// </summary>
        public TarkanAmush(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[100])
        {
            // Created in the constructor so LoadContent can append the spell's projectiles to the
            // boss's list.
            this.shadowSpell = (Spells.AttackSpellB)GaltaVikGame.SpellList[14].CreateInstance();
        }

        /// <summary>
        /// Called to initialize before load content.
        /// </summary>
        public override void Initialize()
        {
           
            // Orbs exist before base.Initialize runs; their texture and motion are assigned later
            // by RespawnOrb.
            for (int orbi = 0; orbi < chargeOrbs.Length; orbi++)
            {
                chargeOrbs[orbi] = new ChargeOrb(FieldScreen);
            }

            base.Initialize();

            // Starts the first gap before a special attack; the boss behaves as a normal enemy
            // until it completes.
            specialAttackTimer.Play(specialAttackInterval);
            castSpellTimer.Play(castSpellFrequency);
            castingTimerLength = 1000;
        }

        /// <summary>
        /// Called to load content.
        /// </summary>
        public override void LoadContent()
        {
            // These three are added first so they occupy indices 0 to 2, the indices
            // CreateProjectile and UpdateProjectiles use directly.
            for (int i = 0; i < 3; i++)
            {
                Projectile projectile = new Projectile(FieldScreen);
                projectile.Initialize();
                projectile.LoadContent();

                projectiles.Add(projectile);
            }

            // The spell's projectiles follow from index 3 on; they share the list but
            // UpdateProjectiles leaves them alone.
            for (int i = 0; i < shadowSpell.Projectiles.Count; i++)
            {
                projectiles.Add(shadowSpell.Projectiles[i]);
            }

            chargeOrbTexture = FieldScreen.Content.Load<Texture2D>
                (@"weapons//DarkAxeChargeOrbs");

            Texture2D sheet = FieldScreen.Content.Load<Texture2D>
                (@"weapons//DarkAxeProjectile");
            // The sheet is cut into 3 columns and 4 rows; CreateProjectile picks row 2 or 3 from
            // it.
            projectileSpriteSheet = new SpriteSheet(sheet,
                sheet.Width / 3, sheet.Height / 4);

            for (int i = 0; i < children.Length; i++)
            {
                Enemy child;
                // Type by index: 5 and 6 share one enemy type, 4 has its own, 2 and 3 share one,
                // and 0 and 1 share another.
                if (i >= 5)
                {
                    child = new Enemy(FieldScreen,
                        GaltaVikGame.EnemyTypes[96]);

                }
                else if (i == 4)
                {
                    child = new Enemy(FieldScreen,
                        GaltaVikGame.EnemyTypes[99]);

                }
                else if (i >= 2)
                {
                    child = new Enemy(FieldScreen,
                        GaltaVikGame.EnemyTypes[98]);

                }
                else
                {
                    child = new Enemy(FieldScreen,
                        GaltaVikGame.EnemyTypes[97]);

                }
                child.KeepInCameraView = true;
                child.Initialize();
                child.LoadContent();
                child.Respawn();

                // Offsets are taken from the boss's Position at load time, so Position must be set
                // before LoadContent; for example child 0 starts 64 pixels right of and 32 above
                // the boss, and child 4 sits 96 to the right on the same row.
                Vector2 childPosition = Position;
                if (i == 0)
                {
                    childPosition.X += 64;
                    childPosition.Y -= 32;
                }
                if (i == 1)
                {
                    childPosition.X += 64;
                    childPosition.Y += 32;
                } 
                else if (i == 2)
                {
                    childPosition.X += 96;
                    childPosition.Y -= 64;
                } 
                else if (i == 3)
                {
                    childPosition.X += 96;
                    childPosition.Y += 64;
                }
                else if (i == 4)
                {
                    childPosition.X += 96;
                }
                else if (i == 5)
                {
                    childPosition.X += 32;
                    childPosition.Y += 24;
                }
                else if (i == 6)
                {
                    childPosition.X += 32;
                    childPosition.Y -= 24;
                }

                child.Position = childPosition;
                child.Respawn();
                
                child.Enabled = true;

                // Each escort is registered with the field screen as its own spawn point with
                // AutoRespawn off, and kept in children for the death check in Update.
                EnemySpawnPoint spawnPoint = new EnemySpawnPoint();
                spawnPoint.Enemy = child;
                spawnPoint.AutoRespawn = false;
                children[i] = spawnPoint;

                FieldScreen.AddEnemySpawnPoint(spawnPoint);

                // Escorts and boss all face left once placed, with the sprite frame refreshed to
                // match.
                child.Direction = AvatarDirection.Left;
                child.UpdateSpriteSheetPosition(null);
            }

            Direction = AvatarDirection.Left;
            UpdateSpriteSheetPosition(null);

            base.LoadContent();
        }

        /// <summary>
        /// Gives all twelve orbs fresh random targets at the current chargeLevel; Update calls it
        /// right after resetting chargeLevel to 0, so a new charge starts with the wide, flickering
        /// orbs.
        /// </summary>
        protected void InitializeChargeOrbs()
        {
            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                RespawnOrb(chargeOrbs[i]);
            }
        }

        private void UpdateSpellAttack(GameTime gameTime)
        {
            if (IsCasting)
            {
                // While the wind-up runs the boss faces down and only the casting timer and sprite
                // advance.
                Direction = AvatarDirection.Down;
                castingTimer.Update(gameTime);
                UpdateSpriteSheetPosition(gameTime);

                // IsCasting is checked again after castingTimer advances, so the spell fires on
                // the very frame the wind-up ends.
                if (!IsCasting)
                {
                    castSpellTimer.Play(castSpellFrequency);

                    // Heading is the unit vector from boss to player at release, e.g. a player 30
                    // right and 40 below gives (0.6, 0.8).
                    Vector2 headingToPlayer =
                        FieldScreen.Player.Position - Position;
                    headingToPlayer.Normalize();
                    Heading = headingToPlayer;

                    // 6 is passed as the intelligence argument of BeginSpell.
                    shadowSpell.BeginSpell(6, this, Vector2.Zero, gameTime);
                }
            }
            else
            {
                // After the cast, the boss stays in Spell until the shadow spell reports itself
                // disabled, then restarts the gap and returns to Default.
                if (!shadowSpell.Enabled)
                {
                    specialAttackTimer.Play(specialAttackInterval);
                    attackState = AttackState.Default;
                }
            }
        }

        private void UpdateChargeAttack(GameTime gameTime)
        {
            // Heading is re-aimed at the player on every frame of the charge.
            heading = FieldScreen.Player.Position - Position;
            heading.Normalize();

            UpdateSpriteSheetPosition(gameTime);

            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                // Dead orbs are respawned before updating, so they pick up the chargeLevel current
                // at that moment and the cloud tightens as the charge grows.
                if (chargeOrbs[i].Dead)
                {
                    RespawnOrb(chargeOrbs[i]);
                }
                chargeOrbs[i].Update(gameTime);
            }


            // The timer was replayed with chargeLength when the charge began, so this branch runs
            // once, when the charge ends.
            if (specialAttackTimer.Complete)
            {
                Vector2 offset1 = Vector2.Zero;
                Vector2 offset2 = Vector2.Zero;

                // Each pair puts the flanking shots 20 pixels behind the boss and 12 to either
                // side of its facing axis, e.g. facing Left gives (20, 12) and (20, -12).
                if (Direction == AvatarDirection.Up)
                {
                    offset1 = new Vector2(-12, 20);
                    offset2 = new Vector2(12, 20);
                }
                if (Direction == AvatarDirection.Down)
                {
                    offset1 = new Vector2(-12, -20);
                    offset2 = new Vector2(12, -20);
                }
                if (Direction == AvatarDirection.Right)
                {
                    offset1 = new Vector2(-20, 12);
                    offset2 = new Vector2(-20, -12);
                }
                if (Direction == AvatarDirection.Left)
                {
                    offset1 = new Vector2(20, 12);
                    offset2 = new Vector2(20, -12);
                }

                // The slot indices match the three pooled projectiles added first in LoadContent;
                // every charge reuses the same three.
                CreateProjectile(Position, heading, Direction, 0);
                CreateProjectile(Position + offset1, heading, Direction, 1);
                CreateProjectile(Position + offset2, heading, Direction, 2);

                GaltaVikGame.PlaySFX("ChargeReleased");

                specialAttackTimer.Play(specialAttackInterval);
                attackState = AttackState.Default;
            }
            else
            {
                // Thresholds on CounterPercent raise chargeLevel from 0 to 1 and then to 2, each
                // with a sound; the else if allows only one step per frame.
                if (chargeLevel == 0 && specialAttackTimer.CounterPercent >= 0.33f)
                {
                    chargeLevel++;
                    GaltaVikGame.PlaySFX("ChargeUp");
                }
                else if (chargeLevel == 1 && specialAttackTimer.CounterPercent >= 0.66f)
                {
                    chargeLevel++;
                    GaltaVikGame.PlaySFX("ChargeUp");
                }
            }
        }

        /// <summary>
        /// Reconfigures one pooled projectile in place and arms it; sprite row, mirroring and
        /// velocity all come from the direction argument.
        /// </summary>
        public void CreateProjectile(Vector2 startPosition, Vector2 moveDirection,
            AvatarDirection direction, int projectileIndex)
        {
            Projectile projectile = projectiles[projectileIndex];
            projectile.SpriteSheet = projectileSpriteSheet;

            projectile.Position = startPosition;
            projectile.RotationEffect = SpriteEffects.None;
            projectile.AnimFrames = 3;

            projectile.SpriteSheetX = 0;
            // Row 2 of the sheet is the vertical shot; Right and Left move one row down to row 3,
            // and Up and Left are mirrored.
            projectile.SpriteSheetY = (2 * projectileSpriteSheet.SpriteHeight);
            if (direction == AvatarDirection.Up)
            {
                projectile.Direction = new Vector2(0, -.75f);
                projectile.RotationEffect = SpriteEffects.FlipVertically;
            }
            else if (direction == AvatarDirection.Down)
            {
                projectile.Direction = new Vector2(0, .75f);
            }
            else if (direction == AvatarDirection.Right)
            {
                projectile.Direction = new Vector2(1, 0);
                projectile.SpriteSheetY += projectileSpriteSheet.SpriteHeight;
            }
            else if (direction == AvatarDirection.Left)
            {
                projectile.Direction = new Vector2(-1, 0);
                projectile.RotationEffect = SpriteEffects.FlipHorizontally;
                projectile.SpriteSheetY += projectileSpriteSheet.SpriteHeight;
            }

            // Scales the velocity to length 6 horizontally and 0.75 × 6 = 4.5 vertically.
            projectile.Direction *= 6.0f;
            // Damage is 1.25 times the boss's Attack, truncated, e.g. 37 gives 46.
            projectile.Attack = new Attack((int)(this.Attack * 1.25f),
                Vector2.Zero, Element.None, DamageType.Phyicical);
            projectile.Arm();          
        }

        protected void DrawChargeOrbs()
        {
            // The anchor is the sprite centre nudged 2 pixels left; each orb draws relative to it.
            Vector2 position = Position;
            position.X += spriteWidth / 2;
            position.Y += spriteHeight / 2;
            position.X -= 2;

            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                chargeOrbs[i].Draw(position);
            }
        }

        protected void RespawnOrb(ChargeOrb orb)
        {
            // X is uniform in [-1, 1) and Y in [-1, 0.25), so most directions point upward
            // (negative Y) before normalizing.
            Vector2 randomDirection = new Vector2(-1f + 2f *
                                  (float)GaltaVikGame.Random.NextDouble(),
                                  -1f + 1.25f * (float)GaltaVikGame.Random.NextDouble());

            randomDirection.Normalize();
            Vector2 speedDirection = randomDirection;

            // Level 0 sets target offsets 200 to 249 pixels long with speed factor 0.25, small and
            // flickering; higher levels use 35 to 59 pixels and factor 0.09.
            if (chargeLevel < 1)
            {
                randomDirection *= (200f + (float)(GaltaVikGame.Random.Next() % 50));
                speedDirection *= 0.25f;
                orb.OrbSize = 1;
                orb.Flicker = true;
            }
            else
            {
                randomDirection *= (35f + (float)(GaltaVikGame.Random.Next() % 25));
                speedDirection *= 0.09f;
                orb.Flicker = false;

                if (chargeLevel >= 1)
                {
                    if (GaltaVikGame.Random.NextDouble() < 0.50)
                    {
                        orb.OrbSize = 2;
                    }
                    else
                    {
                        orb.OrbSize = 1;
                    }
                }

                // At level 2 sizes become 2 or 3 and the speed factor becomes 0.09 × 1.25 =
                // 0.1125.
                if (chargeLevel == 2)
                {
                    orb.OrbSize += 1;
                    speedDirection *= 1.25f;
                }
            }

            orb.Dead = false;
            orb.TargetOffset = randomDirection;
            orb.Direction = speedDirection;
            orb.SpriteSheet = chargeOrbTexture;
        }

        #region Draw Logic
        public override void Draw(GameTime gameTime)
        {
            // After death only projectiles are drawn, so shots already in flight keep showing.
            if (currentStateType == AvatarStateType.Dead)
            {
                DrawProjectiles(gameTime);
            }
            else
            {
                base.Draw(gameTime);

                if (currentStateType != AvatarStateType.Dying)
                {
                    // Orbs show only while charging, and not during the dying animation.
                    if (attackState == AttackState.Charge)
                    {
                        DrawChargeOrbs();
                    }
                }
            }
        }
        #endregion


        protected override void UpdateProjectiles(GameTime gameTime)
        {
            // Only the boss's own three shots at indices 0 to 2 are updated here.
            for (int i = 0; i < 3; i++)
            {
                if (projectiles[i].Enabled)
                {
                    projectiles[i].Update(gameTime);
                }
            }
        }
        
        #region Update Logic
        /// <summary>
        /// Called to update the boss.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The spell is updated every frame, whatever the attack state and even after death.
            shadowSpell.Update(Position, gameTime);

            // Starts true only if the boss itself is dead; any escort not yet dead clears it, so
            // the boss disables itself only once it and all seven escorts are dead.
            bool allChildrenDead = currentStateType == AvatarStateType.Dead;

            if (currentStateType == AvatarStateType.Dead ||
                currentStateType == AvatarStateType.Dying)
            { 
                shadowSpell.EndSpell();
            }

            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                {
                    allChildrenDead = false;
                }
            }

            if (allChildrenDead == true)
            {
                Enabled = false;
            }

            // Special attacks run only while no avatar state is active and the boss is alive;
            // otherwise base.Update handles the frame.
            if (CurrentState == null && currentStateType != AvatarStateType.Dead)
            {
                specialAttackTimer.Update(gameTime);
                if (specialAttackTimer.Complete && attackState == AttackState.Default)
                {
                    // Next(2) yields 0 or 1, so Spell (1) and Charge (2) are picked with even
                    // odds; Default is never chosen here.
                    attackState = (AttackState)(1 + GaltaVikGame.Random.Next(2));

                    if (attackState == AttackState.Charge)
                    {
                        chargeLevel = 0;
                        InitializeChargeOrbs();
                        // The attack timer is restarted, then specialAttackTimer is replayed with
                        // chargeLength, so from the next frame it measures the charge instead of
                        // the gap.
                        EndAttackTimer();
                        StartAttackTimer();
                        specialAttackTimer.Play(chargeLength);
                    }
                    else if (attackState == AttackState.Spell)
                    {
                        // specialAttackTimer stays complete, but attackState is no longer Default,
                        // so the next frame goes to UpdateSpellAttack.
                        StartCastingTimer();
                    }
                }
                else
                {
                    if (attackState == AttackState.Charge)
                    {
                        UpdateChargeAttack(gameTime);
                    }
                    else if (attackState == AttackState.Spell)
                    {
                        UpdateSpellAttack(gameTime);
                    }
                    else
                    {
                        // Ordinary enemy behaviour runs only between special attacks.
                        base.Update(gameTime);
                    }
                }
            }
            else
            {
                base.Update(gameTime);
            }
        }

        protected override void OnDeath()
        {
            // Stops the shadow spell as soon as the boss dies.
            shadowSpell.EndSpell();
        }

        
        #endregion
    }
}
