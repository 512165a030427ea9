/*
 * Fires the spell's nine projectiles in three waves of three. BeginSpell locks the caster's
 * movement, captures the direction, rotation and launch point, fires the first wave and starts the
 * wave timer. Update fires another wave each time the timer completes, re-enables movement once
 * the first wave is out, and disables projectiles that leave the view after the last wave. Later
 * waves spread less to the sides. The spell ends once all waves have fired and no projectile is
 * still enabled.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Spells
{
    class AttackSpellL:AttackSpell
    {
        /// <summary>
        /// Multiplied by the unit direction to give each projectile's velocity.
        /// </summary>
        const float projectileSpeed = 3.5f;
        /// <summary>
        /// Delay passed to the wave timer between waves.
        /// </summary>
        const float projectileBuffer = 200;
        /// <summary>
        /// Base offset used when placing each wave's projectiles.
        /// </summary>
        const float waveHeight = 64;
        const float wavePeriod = .04f;

        int currentProjectile;
        float[] startTimes;
        Vector2 projectileStartPosition;

        float startRotation;
        Timer stateTimer = new Timer();
        Vector2 startDirection = Vector2.Zero;

         #region Constructor

        public AttackSpellL(FieldScreen fieldScreen):base(fieldScreen)
        {
        }
        #endregion

        #region Initialization
        public override void LoadContent()
        {
            base.LoadContent();
            // CreateWave arms projectiles in groups of three, so the count of 9 gives exactly
            // three waves, starting at indices 0, 3 and 6.
            CreateProjectiles(9);
            startTimes = new float[projectiles.Count];

        }

        #endregion

        #region Updating
        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {

            stateTimer.Update(gameTime);

            if (stateTimer.Complete)
            {
                // After the third wave currentProjectile is 9, so no further waves are fired.
                if (currentProjectile < projectiles.Count)
                {
                    CreateWave();  
                    stateTimer.Play(projectileBuffer);
                }

                // 9 / 4 is 2 in integer division, so movement is re-enabled at the first timer
                // completion after the opening wave, when currentProjectile is already 3.
                if (currentProjectile > projectiles.Count / 4)
                    caster.MoveEnabled = true;
                
            }
           
            // Stays running while currentProjectile is below 8, which with steps of 3 means until
            // the third wave has fired.
            running = false;
            if (currentProjectile < projectiles.Count - 1)
                running = true;


            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Update(gameTime);

                // Out-of-view projectiles are only disabled after the last wave, when
                // currentProjectile has reached at least 8.
                if (!projectiles[i].InView 
                    && currentProjectile >= projectiles.Count - 1)
                    projectiles[i].Enabled = false;
                    
                if (projectiles[i].Enabled)
                    running = true;
            }
            
            if (!running)
                EndSpell();

            

            #endregion

        }
        #region Action
        public override void BeginSpell(int intelligence, Avatar caster, 
            Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            currentProjectile = 0;

            caster.MoveEnabled = false;

            startDirection = BaseDirection;

            startRotation = DesiredRotation;

            // The launch point is computed once, so every wave starts from where the caster stood
            // when casting, even if the caster moves afterwards.
            projectileStartPosition = CenterProjectileOnCaster(projectiles[0]);

            CreateWave();
            stateTimer.Play(projectileBuffer);
            FieldScreen.CurrentEffect = flashEffect;
            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        /// <summary>
        /// Arms three projectiles starting at currentProjectile. The first is pushed forward along
        /// the direction by 64 * .33 (about 21). The other two are shifted by ±multiplier * 64
        /// along the direction with X and Y swapped, which is perpendicular for axis-aligned
        /// directions. The multiplier is 1 for the wave at 0 (offset 64), .66 for the wave at 3
        /// (about 42) and .33 for the wave at 6 (about 21). currentProjectile + 2 must be a valid
        /// index.
        /// </summary>
        protected void CreateWave()
        {
            float multiplier = 1;

            if (currentProjectile > 5)
                multiplier = .33f;
            else if (currentProjectile > 2)
                multiplier = .66f;

            for (int i = 0; i < 3; i++)
            {
                projectiles[currentProjectile + i].Position = projectileStartPosition;

                if (i == 1)
                {
                    projectiles[currentProjectile + i].Position +=
                            new Vector2(startDirection.Y, startDirection.X) * multiplier * waveHeight;

                }
                else if (i == 2)
                {
                    projectiles[currentProjectile + i].Position +=
                            new Vector2(startDirection.Y, startDirection.X) * -multiplier * waveHeight;
                }
                else
                {
                    projectiles[currentProjectile + i].Position +=
                            new Vector2(startDirection.X, startDirection.Y) * waveHeight * .33f;
                }

                projectiles[currentProjectile + i].Direction = startDirection * projectileSpeed;
                projectiles[currentProjectile + i].Attack = GetDefaultAttack(projectiles[currentProjectile + i]);
                projectiles[currentProjectile + i].Arm();
                projectiles[currentProjectile + i].Rotation = startRotation;
            }

            // Advances to the next group of three, which Update compares against the projectile
            // count.
            currentProjectile += 3;
        }

        /// <summary>
        /// Builds a new spell, copies this spell's fields into it with Copy, then runs Initialize
        /// and LoadContent. LoadContent creates the clone's nine projectiles.
        /// </summary>
        public override Spell CreateInstance()
        {
            AttackSpellL clone = new AttackSpellL(FieldScreen);
            
            
            Copy(this, clone);
            
            clone.Initialize();
            clone.LoadContent();
            return clone;
        }

        #endregion
        
    }
}
