/*
 * Runs a ring of nine projectiles around the caster in three timed phases: a flash while the ring
 * grows out to its minimum radius, a spin whose radius pulses, and a second flash. After the
 * second flash the projectiles are sent straight outward. BeginSpell places and arms the
 * projectiles and starts the first phase. Update advances stateTimer, moves the ring while a phase
 * runs and switches phase when the timer completes, and hands over to the base spell update once
 * the timer no longer runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GaltaVik.Spells
{
    /// <summary>
    /// Flash around opponent then let it go.
    /// </summary>
    class AttackSpellD : AttackSpell
    {
        #region Spell State Enum
        /// <summary>
        /// Phases run in this order; transitions happen only in Update when stateTimer completes.
        /// </summary>
        private enum SpellState
        {
            InitialFlash,
            Spinning,
            PreExpandFlash
        }
        #endregion

        #region Private Fields
        private const float spinLength = 3000;
        private const float expandSpeed = 0.25f;
        private const float spinSpeed = 0.75f;
        private const int minSpinDistance = 24;
        private const int maxSpinDistance = 104;

        /// <summary>
        /// Current ring radius, rewritten on every frame of a phase and used for the outward vector
        /// at release.
        /// </summary>
        private float spinDistance;

        private SpellState spellState;
        /// <summary>
        /// Added to each projectile's angle; it is reset in BeginSpell and changes only while
        /// spinning.
        /// </summary>
        private float rotationOffset;

        private Timer stateTimer = new Timer();

        #endregion

        /// <summary>
        /// Construct a new spell
        /// </summary>
        /// <param name="fieldScreen">The field screen</param>
        public AttackSpellD(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        #region LoadContent
        /// <summary>
        /// Called when graphics resources need to be loaded.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            // Nine matches the 9f in BeginSpell, which spaces the ring 40 degrees apart.
            CreateProjectiles(9);
        }
        #endregion

        #region Update
        /// <summary>
        /// Called when graphics resources need to be updated.
        /// </summary>
        /// <param name="casterPosition">The position of the caster</param>
        /// <param name="gameTime">The updating snapshot of time</param>
        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            if (stateTimer.Running)
            {
                stateTimer.Update(gameTime);

                if (spellState == SpellState.Spinning)
                {
                    // rotationOffset falls by 0.75 per elapsed millisecond, e.g. by 12 over a 16
                    // ms frame.
                    rotationOffset -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * spinSpeed;
                }

                if (stateTimer.Complete)
                {
                    // At the end of the last flash each projectile gets a velocity of length 0.25
                    // along its ring spoke, and its attack a push of length 3 in that direction;
                    // stateTimer is not replayed here.
                    if (spellState == SpellState.PreExpandFlash)
                    {
                        for (int i = 0; i < projectiles.Count; i++)
                        {
                            projectiles[i].Direction = Vector2.Transform(new Vector2(0, spinDistance),
                                Matrix.CreateRotationZ((MathHelper.TwoPi / projectiles.Count) * i + rotationOffset));

                            projectiles[i].Direction.Normalize();
                            projectiles[i].Direction *= expandSpeed;

                            Attack attack = projectiles[i].Attack;
                            Vector2 push = projectiles[i].Direction;
                            push.Normalize();
                            push *= 3;
                            attack.PushDirection = push;

                            this.FieldScreen.CurrentEffect = null;
                        }
                    }
                    else if (spellState == SpellState.InitialFlash)
                    {
                        stateTimer.Play(spinLength);
                        spellState = SpellState.Spinning;
                    }
                    else if (spellState == SpellState.Spinning)
                    {
                        stateTimer.Play(FlashLength);
                        spellState = SpellState.PreExpandFlash;
                        this.FieldScreen.CurrentEffect = flashEffect;
                    }
                }
                else
                {
                    Vector2 projectilePosition = CenterProjectileOnCaster(projectiles[0]);

                    if (spellState == SpellState.InitialFlash)
                    {
                        // The radius grows from 0 to 24 as CounterPercent goes from 0 to 1.
                        spinDistance = minSpinDistance * stateTimer.CounterPercent;
                    }
                    else if (spellState == SpellState.Spinning)
                    {
                        // The sine of 3πp modulo π traces three arches, so the radius swings
                        // between 24 and 104 three times: p = 1/6 gives sin(π/2) = 1 and radius
                        // 104, while p = 1/3 wraps to 0 and gives 24.
                        spinDistance = MathHelper.Lerp(minSpinDistance, maxSpinDistance,
                            (float)Math.Sin(3f * stateTimer.CounterPercent * Math.PI % Math.PI));
                    }

                    for (int i = 0; i < projectiles.Count; i++)
                    {
                        // Projectile i sits at angle 2πi/count plus rotationOffset around the
                        // caster's centre.
                        projectiles[i].Position = projectilePosition + Vector2.Transform(new Vector2(0, spinDistance),
                            Matrix.CreateRotationZ((MathHelper.TwoPi / projectiles.Count) * i + rotationOffset));
                        // The extra quarter turn sets each sprite across its spoke.
                        projectiles[i].Rotation = MathHelper.PiOver2 + 
                            ((MathHelper.TwoPi / projectiles.Count) * i) + rotationOffset;
                    }
                }
            }
            else
            {
                base.Update(casterPosition, gameTime);
            }
        }
        #endregion

        #region BeginSpell
        /// <summary>
        /// Begin the spell at a snapshot of time
        /// </summary>
        /// <param name="intelligence">The caster's intelligence</param>
        /// <param name="caster">The caster</param>
        /// <param name="targetPosition">The cast target position</param>
        /// <param name="gameTime">The snapshot of time to begin the spell</param>
        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;
            
            // Projectile 0 is used to find the centre point for the whole ring.
            Vector2 projectilePosition = CenterProjectileOnCaster(projectiles[0]);

            spellState = SpellState.InitialFlash;
            stateTimer.Play(FlashLength);

            rotationOffset = 0f;
            this.FieldScreen.CurrentEffect = flashEffect;

            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Direction = Vector2.Zero;
                // Each projectile starts on the 24-pixel ring at 40-degree steps with no velocity.
                projectiles[i].Position = projectilePosition +
                    Vector2.Transform(new Vector2(0, minSpinDistance),
                    Matrix.CreateRotationZ(MathHelper.TwoPi / 9f * i));
                projectiles[i].Arm();
                projectiles[i].Attack = GetDefaultAttack(projectiles[i]);
            }

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        #endregion
    }
}
