/*
 * Runs a boss enemy that switches between its inherited default behaviour and one of three special
 * attacks: a jump that lands on the player, a vertical lightning spell, and a charged three-spear
 * volley. Whenever the avatar is in no state and specialAttackTimer completes while attackState is
 * Default, Update picks an attack at random. It then hands each later update to that attack's
 * updater. Each updater resets specialAttackTimer to specialAttackInterval and attackState to
 * Default when it finishes. The jump phase also changes Attack, TakeDamage and Draw, and
 * CreateProjectile depends on the projectile order set up in LoadContent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using GaltaVik.Spells;
using GaltaVik.Items;
using GaltaVik.Events;

namespace GaltaVik.Bosses
{
    class Elric : Enemy
    {
        /// <summary>
        /// Default is 0, and Update casts 1 plus a random 0 to 2 into this enum, so the member
        /// order decides which values map to Jumping, Spell and Charge.
        /// </summary>
        private enum AttackState
        {
            Default,
            Jumping,
            Spell,
            Charge,
        }

        /// <summary>
        /// A jump moves through Crouching, Ascending, Descending and Landing, then returns to
        /// Waiting. Waiting is the default value, so it is also the state before any jump.
        /// </summary>
        private enum JumpState
        {
            Waiting,
            Crouching,
            Ascending,
            Descending,
            Landing,
        }

        /// <summary>
        /// Lengths passed to Timer.Play. specialAttackInterval is the pause between special
        /// attacks, and the others time the charge and each jump phase.
        /// </summary>
        private const float specialAttackInterval = 5000;
        private const float chargeLength = 1500;
        private const float jumpLength = 2000;
        private const float crouchLength = 1000;
        private const float landingLength = 750;

        /// <summary>
        /// Counts UpdateJumpAttack calls. It is reset when the ascent starts, and every third call
        /// adds a trail image.
        /// </summary>
        private int ascendingFrameCount;
        /// <summary>
        /// Ground point of the current jump. The shadow is drawn at it, and the descent ends when
        /// the boss is within 7 units above its Y.
        /// </summary>
        private Vector2 jumpStartPosition;
        /// <summary>
        /// At most five earlier positions from the ascent, newest first, drawn as a fading trail.
        /// </summary>
        private List<Vector2> jumpTrailPositions = new List<Vector2>();
        private VerticalLightning2 verticalLightning;

        /// <summary>
        /// Built in Initialize and placed by RespawnOrb. They are only updated and drawn while
        /// attackState is Charge.
        /// </summary>
        protected ChargeOrb[] chargeOrbs = new ChargeOrb[12];
        protected Timer specialAttackTimer = new Timer();
        /// <summary>
        /// Raised from 0 to 1 and then 2 as the charge timer passes a third and two thirds of its
        /// length. RespawnOrb uses it to choose orb distance, speed and size.
        /// </summary>
        private int chargeLevel = 0;

        private JumpState currentJumpState;

        private AttackState attackState = AttackState.Default;
        public override bool IsBoss { get { return true; } }

        private SoundEffectInstance elricJumpR;

        private Texture2D chargeOrbTexture;

        private SpriteSheet projectileSpriteSheet;

        public override int Attack
        {
            get
            {
                // The boss deals no contact damage while airborne and double damage on the landing
                // impact.
                if (currentJumpState == JumpState.Ascending || currentJumpState == JumpState.Descending)
                    return 0;
                else if (currentJumpState == JumpState.Landing)
                    return base.Attack * 2;
                else
                    return base.Attack;
            }
        }

        public Elric(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[48])
        {
            verticalLightning = (VerticalLightning2)GaltaVikGame.SpellList[1203].CreateInstance();
        }

        public override int TakeDamage(Attack attack)
        {
            // The boss is immune while rising or falling, so the player can only hit it on the
            // ground.
            if (currentJumpState == JumpState.Ascending || currentJumpState == JumpState.Descending)
                return 0;
            else return base.TakeDamage(attack);
        }

        public override void Initialize()
        {
            // The orbs are created before base.Initialize and before any charge can call
            // RespawnOrb on them.
            for (int i = 0; i < chargeOrbs.Length; i++)
                chargeOrbs[i] = new ChargeOrb(FieldScreen);

            base.Initialize();
            specialAttackTimer.Play(specialAttackInterval);
            castSpellTimer.Play(castSpellFrequency);
            // The spell windup is given the same length as the jump crouch.
            castingTimerLength = crouchLength;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            elricJumpR = GaltaVikGame.SoundEffectManager.GetInstance("ElricJumpr");
            // CreateProjectile fetches projectiles 1, 2 and 3 from this list, so the lightning
            // projectile is added first and the three spear projectiles after it.
            projectiles.Add(verticalLightning.Projectile);

            for (int i = 0; i < 3; i++)
            {
                Projectile p = new Projectile(FieldScreen);
                p.Initialize();
                p.LoadContent();
                projectiles.Add(p);
            }

            chargeOrbTexture = FieldScreen.Content.Load<Texture2D>("weapons//SpearChargeOrbs");
            Texture2D projectileTexture = FieldScreen.Content.Load<Texture2D>("weapons//SpearProjectile");
            // The spear sheet is split into 3 columns and 4 rows. CreateProjectile plays 3 frames
            // and picks row 0 for vertical shots and row 1 for horizontal ones.
            projectileSpriteSheet = new SpriteSheet(projectileTexture, projectileTexture.Width / 3, projectileTexture.Height / 4);
        }

        protected void InitializeChargeOrbs()
        {
            for (int i = 0; i < chargeOrbs.Length; i++)
                RespawnOrb(chargeOrbs[i]);
        }

        protected void RespawnOrb(ChargeOrb orb)
        {
            // X is random in [-1, 1) and Y in [-1, 0.25), so after normalizing, most orbs start
            // above the centre, given screen Y grows downward. The same unit vector is scaled
            // separately into an offset and a movement step.
            Vector2 direction = new Vector2(-1 + 2 * (float)GaltaVikGame.Random.NextDouble(), -1 + 1.25f * (float)GaltaVikGame.Random.NextDouble());
            direction.Normalize();
            Vector2 moveDirection = direction;

            // At level 0 the orbs sit 200 to 249 units out, move with factor 0.25, and are small
            // and flickering. From level 1 they sit 35 to 59 units out with factor 0.09 and size 1
            // or 2.
            if (chargeLevel < 1)
            {
                direction *= 200 + GaltaVikGame.Random.Next() % 50;
                moveDirection *= .25f;
                orb.OrbSize = 1;
                orb.Flicker = true;
            }
            else
            {
                direction *= 35 + GaltaVikGame.Random.Next() % 25;
                moveDirection *= .09f;
                orb.Flicker = false;

                if (chargeLevel >= 1)
                {
                    if (GaltaVikGame.Random.NextDouble() < .5)
                        orb.OrbSize = 2;
                    else orb.OrbSize = 1;
                }

                // At level 2 the size becomes 2 or 3 and the step factor becomes 0.09 × 1.25 =
                // 0.1125.
                if (chargeLevel == 2)
                {
                    orb.OrbSize += 1;
                    moveDirection *= 1.25f;
                }
            }

            orb.Dead = false;
            orb.TargetOffset = direction;
            orb.Direction = moveDirection;
            orb.SpriteSheet = chargeOrbTexture;
        }

        /// <summary>
        /// Timer completions move the jump through Crouching, Ascending and Landing. The descent
        /// does not wait for the timer: it ends when the boss reaches the ground Y.
        /// </summary>
        private void UpdateJumpAttack(GameTime gameTime)
        {
            ascendingFrameCount++;

            if (specialAttackTimer.Complete)
            {
                if (currentJumpState == JumpState.Crouching)
                {
                    jumpStartPosition = Position;
                    currentJumpState = JumpState.Ascending;
                    specialAttackTimer.Play(jumpLength);
                    jumpTrailPositions.Clear();
                    ascendingFrameCount = 0;
                    GaltaVikGame.PlaySFX("ElricJump");
                }
                else if (currentJumpState == JumpState.Ascending)
                {
                    // After jumpLength the rise turns into a fall, and the attack timer starts as
                    // the boss comes down.
                    currentJumpState = JumpState.Descending;
                    this.StartAttackTimer();

                }
                else if (currentJumpState == JumpState.Descending)
                {
                }
                else if (currentJumpState == JumpState.Landing)
                {
                    // Landing is the last phase. It restores the default attack cycle, stops the
                    // shake and clears the path so pathfinding starts fresh from the landing spot.
                    currentJumpState = JumpState.Waiting;
                    specialAttackTimer.Play(specialAttackInterval);
                    attackState = AttackState.Default;
                    FieldScreen.ShakeScreen = false;
                    this.EndAttackTimer();
                    navNodes.Clear();
                    findPathDelay.Stop();
                }
            }

            if (currentJumpState == JumpState.Crouching)
            {
                spriteSheetX = 5 * spriteWidth;
                spriteSheetY = 0;
            }
            else if (currentJumpState == JumpState.Ascending)
            {
                spriteSheetX = 6 * spriteWidth;
                spriteSheetY = spriteHeight;

                // One trail image is recorded every third update, and the oldest entry past five
                // is dropped.
                if (ascendingFrameCount % 3 == 0)
                {
                    jumpTrailPositions.Insert(0, Position);
                    if (jumpTrailPositions.Count > 5)
                        jumpTrailPositions.RemoveAt(5);
                }

                // The boss rises 6 units per update and falls 7 per update when descending.
                position.Y -= 6;
            }
            else if (currentJumpState == JumpState.Descending)
            {
                weaponSpriteSheetX = WeaponSpriteSheet.SpriteWidth;
                weaponSpriteSheetY = 0;

                // While the boss is off screen during the fall, its landing point and X follow the
                // player, so it lands on where the player is when it becomes visible.
                if (!InView)
                {
                    jumpStartPosition = FieldScreen.Player.Position;
                    jumpStartPosition.X += 1;

                    position.X = FieldScreen.Player.Position.X + 1;
                }

                spriteSheetX = 6 * spriteWidth;
                spriteSheetY = 2 * spriteHeight;

                // Example: starting 20 units above the ground Y, the boss falls to 13 and then 6
                // above it. At 6, which is 7 or less, it snaps to the ground and lands.
                if (jumpStartPosition.Y - Position.Y <= 7)
                {
                    FieldScreen.ShakeScreen = true;
                    position.Y = jumpStartPosition.Y;
                    currentJumpState = JumpState.Landing;
                    specialAttackTimer.Play(landingLength);
                    GaltaVikGame.PlaySFX("ElricLand");
                }
                else
                {
                    bool wasInView = InView;
                    position.Y += 7;

                    // The falling sound plays once, on the update where the boss moves into view.
                    if (!wasInView && InView && elricJumpR != null)
                        elricJumpR.Play();
                }
            }
        }

        /// <summary>
        /// While the casting timer runs, the boss faces down and animates. On the update when
        /// casting ends, it aims the lightning at the player. It returns to Default only after the
        /// lightning is no longer enabled.
        /// </summary>
        private void UpdateSpellAttack(GameTime gameTime)
        {
            if (IsCasting)
            {
                Direction = AvatarDirection.Down;
                castingTimer.Update(gameTime);
                UpdateSpriteSheetPosition(gameTime);

                if (!IsCasting)
                {
                    castSpellTimer.Play(castSpellFrequency);

                    Vector2 spellTopLeft = FieldScreen.Player.Position;
                    // The bolt is centred horizontally on the player. For example, a 64-wide bolt
                    // over a 32-wide player is shifted 16 units left. The bolt's top is raised by
                    // half its height plus the player's height.
                    spellTopLeft.X -= (verticalLightning.SpriteWidth - FieldScreen.Player.SpriteWidth) / 2f;
                    spellTopLeft.Y -= (verticalLightning.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);

                    verticalLightning.BeginSpell(9, Position, spellTopLeft);
                }
            }
            else if (!verticalLightning.Enabled)
            {
                specialAttackTimer.Play(specialAttackInterval);
                attackState = AttackState.Default;
            }
        }

        /// <summary>
        /// Each update turns the boss toward the player and respawns any dead orbs. When
        /// chargeLength runs out, three spears are fired and the default cycle resumes.
        /// </summary>
        private void UpdateChargeAttack(GameTime gameTime)
        {
            heading = FieldScreen.Player.Position - Position;
            heading.Normalize();

            UpdateSpriteSheetPosition(gameTime);

            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                if (chargeOrbs[i].Dead)
                    RespawnOrb(chargeOrbs[i]);

                chargeOrbs[i].Update(gameTime);
            }

            if (specialAttackTimer.Complete)
            {
                // The two side spears start 12 units to either side and 20 units behind the centre
                // spear, opposite to the travel direction. For Up, travel is negative Y, so the
                // sides sit at +20 Y.
                Vector2 p1offset = Vector2.Zero, p2offset = Vector2.Zero;

                if (Direction == AvatarDirection.Up)
                {
                    p1offset = new Vector2(-12, 20);
                    p2offset = new Vector2(12, 20);
                }
                else if (Direction == AvatarDirection.Down)
                {
                    p1offset = new Vector2(-12, -20);
                    p2offset = new Vector2(12, -20);
                }
                else if (Direction == AvatarDirection.Right)
                {
                    p1offset = new Vector2(-20, 12);
                    p2offset = new Vector2(-20, -12);
                }
                else if (Direction == AvatarDirection.Left)
                {
                    p1offset = new Vector2(20, 12);
                    p2offset = new Vector2(20, -12);
                }

                CreateProjectile(Position, heading, Direction, 1);
                CreateProjectile(Position + p1offset, heading, Direction, 2);
                CreateProjectile(Position + p2offset, heading, Direction, 3);
                GaltaVikGame.PlaySFX("ChargeReleased");

                specialAttackTimer.Play(specialAttackInterval);
                attackState = AttackState.Default;
            }
            else
            {
                // The else-if allows at most one level rise per update. Orbs respawned afterwards
                // use the new level.
                if (chargeLevel == 0 && specialAttackTimer.CounterPercent >= .33f)
                {
                    chargeLevel++;
                    GaltaVikGame.PlaySFX("ChargeUp");
                }
                else if (chargeLevel == 1 && specialAttackTimer.CounterPercent >= .66f)
                {
                    chargeLevel++;
                    GaltaVikGame.PlaySFX("ChargeUp");
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The lightning keeps updating before any state check, so a bolt already cast still
            // plays out.
            verticalLightning.Update(gameTime);

            if (currentStateType == AvatarStateType.Dead)
            {
                verticalLightning.EndSpell();
                return;
            }

            // A dying boss updates its own state here. Since CurrentState is then non-null, the
            // boss also falls through to base.Update below.
            if (currentStateType == AvatarStateType.Dying)
                CurrentState.Update(gameTime);

            if (CurrentState == null && currentStateType != AvatarStateType.Dead)
            {
                // The special timer advances only while the avatar has no state, so it pauses
                // while the boss is in any state.
                specialAttackTimer.Update(gameTime);

                if (specialAttackTimer.Complete && attackState == AttackState.Default)
                {
                    // Next(3) returns 0 to 2, so the choice is Jumping, Spell or Charge with equal
                    // chance, never Default.
                    attackState = (AttackState)(1 + GaltaVikGame.Random.Next(3));

                    if (attackState == AttackState.Jumping)
                    {
                        currentJumpState = JumpState.Crouching;
                        EndAttackTimer();
                        // The crouch lasts crouchLength. When it completes, UpdateJumpAttack
                        // starts the ascent.
                        specialAttackTimer.Play(crouchLength);
                    }
                    else if (attackState == AttackState.Spell)
                        StartCastingTimer();
                    else if (attackState == AttackState.Charge)
                    {
                        InitializeChargeOrbs();
                        chargeLevel = 0;
                        EndAttackTimer();
                        StartAttackTimer();
                        specialAttackTimer.Play(chargeLength);
                    }
                }
                else
                {
                    // On the update that picks an attack, none of these updaters run. The chosen
                    // attack starts on the following update.
                    if (attackState == AttackState.Jumping)
                        UpdateJumpAttack(gameTime);
                    else if (attackState == AttackState.Spell)
                        UpdateSpellAttack(gameTime);
                    else if (attackState == AttackState.Charge)
                        UpdateChargeAttack(gameTime);


                    else base.Update(gameTime);
                }
            }
            else base.Update(gameTime);
        }

        /// <summary>
        /// Reuses the pre-created projectile at the given index instead of allocating one. After
        /// the × 6 scale, horizontal spears move 6 units per update and vertical ones 4.5. Each
        /// spear deals twice the boss's current Attack.
        /// </summary>
        public void CreateProjectile(Vector2 startPosition, Vector2 moveDirection, AvatarDirection direction, int projectileIndex)
        {
            Projectile p = projectiles[projectileIndex];
            p.SpriteSheet = projectileSpriteSheet;
            p.Position = startPosition;
            p.RotationEffect = SpriteEffects.None;
            p.AnimFrames = 3;
            p.SpriteSheetX = 0;
            p.SpriteSheetY = 0;

            if (direction == AvatarDirection.Up)
            {
                p.Direction = new Vector2(0, -.75f);
                p.RotationEffect = SpriteEffects.FlipVertically;
            }
            else if (direction == AvatarDirection.Down)
                p.Direction = new Vector2(0, .75f);
            else if (direction == AvatarDirection.Right)
            {
                p.Direction = new Vector2(1, 0);
                p.SpriteSheetY = projectileSpriteSheet.SpriteHeight;
            }
            else if (direction == AvatarDirection.Left)
            {
                p.Direction = new Vector2(-1, 0);
                p.RotationEffect = SpriteEffects.FlipHorizontally;
                p.SpriteSheetY = projectileSpriteSheet.SpriteHeight;
            }

            p.Direction *= 6f;
            p.Attack = new Attack(Attack * 2, Vector2.Zero, Element.None, DamageType.Phyicical);
            p.Arm();
        }

        protected void DrawChargeOrbs()
        {
            // The orbs are drawn around the sprite's centre, moved 2 units left.
            Vector2 center = Position;
            center.X += spriteWidth / 2;
            center.Y += spriteHeight / 2;
            center.X -= 2;

            for (int i = 0; i < chargeOrbs.Length; i++)
                chargeOrbs[i].Draw(center);
        }

        public override void Draw(GameTime gameTime)
        {
            if (currentStateType == AvatarStateType.Dead)
                DrawProjectiles(gameTime);
            else if (CurrentState == null)
            {
                Rectangle spriteSheetSrc = new Rectangle(spriteSheetX, spriteSheetY, spriteWidth, spriteHeight);

                // While rising, the shadow stays at the ground Y under the boss's X. The trail
                // copies fade to alpha 0.8, 0.6, 0.4, 0.2 and 0.
                if (currentJumpState == JumpState.Ascending)
                {
                    if (InActiveArea)
                    {
                        FieldScreen.SpriteBatch.Draw(enemyType.Shadow, new Vector2(Position.X, jumpStartPosition.Y), this.color);

                        float trailAlpha = 1f;

                        for (int i = 0; i < jumpTrailPositions.Count; i++)
                        {
                            trailAlpha -= .2f;

                            FieldScreen.SpriteBatch.Draw(spriteSheet, jumpTrailPositions[i], spriteSheetSrc, Color.White * trailAlpha, 0, Vector2.Zero, 1, spriteEffects, 1);
                        }

                        FieldScreen.SpriteBatch.Draw(spriteSheet, Position, spriteSheetSrc, Color.White, 0, Vector2.Zero, 1, spriteEffects, 1);
                    }
                }
                else if (currentJumpState == JumpState.Descending)
                {
                    FieldScreen.SpriteBatch.Draw(enemyType.Shadow, jumpStartPosition, this.color);

                    // Six copies are drawn 24 units apart above the boss. The top one (i = 5) has
                    // alpha 0 and the bottom one at the boss's position has alpha 1.
                    for (int i = 5; i >= 0; i--)
                    {
                        FieldScreen.SpriteBatch.Draw(spriteSheet,
                            new Vector2(Position.X, Position.Y - (i * 24)),
                            spriteSheetSrc, Color.White * ((5 - i) * .2f),
                            0, Vector2.Zero, 1, spriteEffects, 1);
                    }

                    Rectangle weaponSpriteSheetSrc = new Rectangle(weaponSpriteSheetX, weaponSpriteSheetY, WeaponSpriteSheet.SpriteWidth, WeaponSpriteSheet.SpriteHeight);
                    FieldScreen.SpriteBatch.Draw(
                        WeaponSpriteSheet.Texture,
                        new Vector2(Position.X + weaponPositionOffsetX, Position.Y + weaponPositionOffsetY),
                        weaponSpriteSheetSrc,
                        Color.White,
                        0, Vector2.Zero,
                        1,
                        SpriteEffects.None, 0);
                }
                else base.Draw(gameTime);
            }
            else base.Draw(gameTime);

            // The orbs are drawn after everything else, so they appear over the boss in any state.
            if (attackState == AttackState.Charge)
                DrawChargeOrbs();
        }

        protected override void OnDeath()
        {
            // Ends any active bolt, brings back the level music, stops the landing shake and
            // clears the status text.
            verticalLightning.EndSpell();
            FieldScreen.PlayLevelMusic();
            FieldScreen.ShakeScreen = false;
            statusText = string.Empty;
        }
    }
}
