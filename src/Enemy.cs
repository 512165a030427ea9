/*
 * Drives a map enemy from its EnemyType record. Each frame Update either hands control to an
 * active state object or runs the type's behavior routine (harass, hit-and-run, patrol or circle a
 * point). It then adds the steering force to a speed-capped velocity, moves through collision
 * correction and picks the sprite frame. TakeDamage applies difficulty, elements and defense, then
 * starts either the dying sequence with drops and XP or a knockback recovery. Spells built in the
 * constructor and the optional special attack share one projectiles list. LoadContent must run
 * before Update or Draw, because it sets HP, MP and the sprite sheets they read.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Spells;
using GaltaVik.States;
using TiledLib;
#endregion

namespace GaltaVik
{
    /// <summary>
    /// Base enemy. Most stats are read live from enemyType rather than copied. HP and MP are the
    /// exceptions: they are current values, reset in LoadContent and Respawn.
    /// </summary>
    public class Enemy : Avatar
    {
        #region Fields

        protected SpriteSheet weaponSpriteSheet;
        protected EnemyType enemyType;

        /// <summary>
        /// One builder instance is reused for every damage number TakeDamage formats.
        /// </summary>
        private GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();
        /// <summary>
        /// White for damage. TakeDamage switches it to cyan when a heal element restores HP.
        /// </summary>
        private Color statusTextColor = Color.White;

        /// <summary>
        /// TakeDamage starts this after hits. While it runs, Attackable is false. Draw also uses
        /// its progress to lift the status text.
        /// </summary>
        protected Timer damageRecoveryTimer = new Timer();
        /// <summary>
        /// Cooldown between melee swings in UpdatePatrol. It starts with AttackDelayTimerLength
        /// once a swing animation ends.
        /// </summary>
        protected Timer attackRateTimer = new Timer();
        
        /// <summary>
        /// Phase timer for Harass and CirclePoint. Harass circles the player while it runs and
        /// switches to plain seeking once it completes.
        /// </summary>
        protected Timer behaviorTimer = new Timer();
        /// <summary>
        /// Delay before the next special attack. It is re-armed with FireRate plus up to 25% random
        /// extra.
        /// </summary>
        protected Timer projectileBuffer = new Timer();
        /// <summary>
        /// Wind-up before a special attack fires. While it runs, IsThrowing is true, the enemy
        /// stops and faces the player, and the throw frame comes from its counter.
        /// </summary>
        protected Timer prepareSpecialAttackTimer = new Timer();
        /// <summary>
        /// Pause after each spell cast. UpdatePatrol only starts a new cast wind-up once this stops
        /// running.
        /// </summary>
        protected Timer spellRateTimer = new Timer();
        /// <summary>
        /// Limits path searches in FindPathToPlayer to one per findPathDelayLength. Update advances
        /// it each frame in the active area.
        /// </summary>
        protected Timer findPathDelay = new Timer();
        protected Timer directionChangeTimer = new Timer();
        
        private float playerLastSeen;
        private EnemySpecialAttack specialAttack;
        /// <summary>
        /// Centre of the CirclePoint orbit. Respawn sets it to wherever the enemy currently stands.
        /// </summary>
        protected Vector2 birthPosition;
        protected bool invincible;

        /// <summary>
        /// Holds every spell's projectiles, plus the special attack's projectile when no spell
        /// supplied any. Drawing, updating, disabling and HasActiveProjectiles all walk this single
        /// list.
        /// </summary>
        protected List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Stays -1 until the ID setter assigns a value.
        /// </summary>
        protected int id = -1;

        protected List<Spell> spells = new List<Spell>();

        protected float directionDebounceLength = 500;
        protected float findPathDelayLength = 500;

        /// <summary>
        /// Player centre used for the last path search. A new search waits until the player moves
        /// more than 16 units from it.
        /// </summary>
        protected Vector2 previousTarget;

        /// <summary>
        /// Waypoints toward the player, consumed from the front. It is cleared when wandering, when
        /// a search fails and after a wall bump.
        /// </summary>
        protected List<NavGraph.NavNode> navNodes = new List<NavGraph.NavNode>();
        #endregion

        /// <summary>
        /// Shadow texture for the current facing of a directional enemy
        /// </summary>
        protected Texture2D directionalShadow;

        /// <summary>
        /// Y offset applied when showing directionalShadow
        /// </summary>
        protected float directionalShadowOffset;

        /// <summary>
        /// Is this enemy creature drawn facing north, east, south, west?  Or are there just 2 sprites, like how we draw bats.  
        /// If directionalSprite is true, then when we draw the shadow, we can possibly 
        /// make the shadow thinner side left/right rather than up down.
        /// </summary>
        protected bool directionalSprite;

        #region Properties

        /// <summary>
        /// Determines whether the current attack was successful (i.e., hit the player).
        /// </summary>
        public bool SuccessfulAttack { get; set; }

        /// <summary>
        /// Determines whether the steering behaviors should reverse their rotation.
        /// </summary>
        public bool InvertDirection { get; set; }

        /// <summary>
        /// Gets or sets the spawn point for the enemy.
        /// </summary>
        public EnemySpawnPoint SpawnPoint { get; set; }

        /// <summary>
        /// Fade to purple on death if the enemy texture does not have a frame provided for death.
        /// </summary>
        public override bool FadeToPurpleOnDeath
        {
            get
            {
                // Only a positive DeathFrame counts, the same test Draw uses before drawing the
                // corpse frame.
                if (enemyType.DeathFrame > 0)
                    return false;

                return true;
            }
        }

        public bool HasActiveProjectiles
        {
            get
            {
                // Turns true as soon as any entry is enabled, spell projectiles included.
                for(int i =0; i < projectiles.Count; i++)
                {
                    if (projectiles[i].Enabled == true)
                        return true;
                }
                return false;
            }
        }

        public virtual bool Invincible
        {
            get { return invincible; }
            set { invincible = value; }
        }

        /// <summary>
        /// Gets the enemy type.
        /// </summary>
        public EnemyType EnemyType
        {
            get { return enemyType; }
        }

        /// <summary>
        /// Determines whether the enemy is able to take damage.
        /// </summary>
        public bool Attackable
        {
            get
            {
                // Each damaging hit starts damageRecoveryTimer in TakeDamage, so the enemy cannot
                // be hit again until it stops.
                if (damageRecoveryTimer.Running) 
                    return false;

                if (currentStateType == AvatarStateType.TakingDamage ||
                    currentStateType == AvatarStateType.Dead)
                    return false;

                return !Invincible;

            }
        }

        /// <summary>
        /// Gets the spell ailment.
        /// </summary>
        public AilmentType AilmentType
        {
            get { return enemyType.AilmentType; }
        }

        /// <summary>
        /// Gets or sets the ID of the enemy.
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public bool IsThrowing
        {
            get { return prepareSpecialAttackTimer.Running; }
        }

        #region Protected
        /// <summary>
        /// Gets the weapon sprite sheet.
        /// </summary>
        protected override SpriteSheet WeaponSpriteSheet
        {
            get { return weaponSpriteSheet; }
        }

        /// <summary>
        /// Determines whether the avatar is in its attack animation.
        /// </summary>
        public override bool IsAttacking
        {
            // StartAttackTimer sets attackTimer to 1, which is enough to make this true.
            // ApplyAilment and TakeDamage clear it to 0.
            get { return attackTimer > 0; }
        }

        public virtual int Attack
        {
            get { return enemyType.Attack; }
        }

        public int Defense
        {
            get { return enemyType.Defense; }
        }

        public virtual bool IsBoss
        {
            get { return false; }
        }

        protected override int CollisionBoxPadding
        {
            get { return enemyType.CollisionBoxPadding; }
        }

        public override AvatarCollisionType CollisionType
        {
            get { return enemyType.CollisionType; }
        }

        protected override float AnimLength
        {
            get { return enemyType.AnimLength; }
        }

        public override bool FlashWhileTakingDamage
        {
            get { return true; }
        }

        /// <summary>
        /// Low, medium, and high power.  Low is below 100, medium is 100 to 199, and high is 200 and above.
        /// </summary>
        protected int PowerLevel
        {
            get
            {
                // Example: Attack 150 fails the 200 test and passes 100, giving level 2.
                // GetDropFood uses the level to upgrade food drops.
                if (EnemyType.Attack >= 200)
                    return 3;
                if (EnemyType.Attack >= 100)
                    return 2;
                return 1;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the current hit points.
        /// </summary>
        public int HP { get; set; }

        /// <summary>
        /// Gets or sets current magic points.
        /// </summary>
        public int MP { get; set; }

        /// <summary>
        /// Gets the maxium hit points.
        /// </summary>
        public int MaxHP
        {
            get { return enemyType.HP; }
        }

        /// <summary>
        /// Gets the maximum movement speed.
        /// </summary>
        public override float MaxSpeed
        {
            get 
            {
                // Example: MovementSpeed 40 caps at 80 while fleeing, 120 while harassing and 40
                // otherwise. Update clamps velocity to this value.
                if (currentStateType == AvatarStateType.Fleeing)
                    return enemyType.MovementSpeed * 2;

                if (currentStateType == AvatarStateType.Harassing)
                    return enemyType.MovementSpeed * 3;

                return enemyType.MovementSpeed;
            }
        }

        public override bool EnvironmentCollisionDisabled
        {
            get { return enemyType.EnvironmentCollisionDisabled; }
        }

        public int CoinDropAmount
        {
            get
            {
                return enemyType.CoinDropAmt;
            }
        }

        public List<Projectile> Projectiles
        {
            get { return projectiles; }
        }

        #endregion
        #region Constructor
        public Enemy(FieldScreen fieldScreen, EnemyType enemyType)
            : base(fieldScreen)
        {
            this.enemyType = enemyType;

            // The enemy works on the object Clone returns, not on the template itself.
            if (enemyType.EnemySpecialAttackTemplate != null)
                specialAttack = (EnemySpecialAttack)enemyType.EnemySpecialAttackTemplate.Clone();

            // Each spell ID is looked up in the global spell list and instantiated. Its
            // projectiles are appended to the shared list, so CreateProjectiles later adds no
            // special-attack projectile if any spell supplied one.
            for (int i = 0; i < enemyType.SpellIDs.Count; i++)
            {
                spells.Add(GaltaVikGame.SpellList[enemyType.SpellIDs[i]].CreateInstance());

                for (int j = 0; j < spells[i].Projectiles.Count; j++)
                    projectiles.Add(spells[i].Projectiles[j]);
            }

            // With 750, the humanoid swing frame thresholds in UpdateSpriteSheetPosition fall at
            // 500 and 187.5, provided AttackTimerLength reports this value.
            attackTimerLength = 750;
        }
        #endregion
        #region XNA Methods

        public override void LoadContent()
        {
            base.LoadContent();

            // HP and MP start at the type's maximums. Respawn resets them the same way.
            HP = enemyType.HP;
            MP = enemyType.MP;

            // testCollision is false here, so the first up/down sheet is applied without a terrain
            // check.
            SetSpriteSheets(enemyType.UpDownSheet.Texture, enemyType.UpDownSheet.CollisionData,
                enemyType.UpDownSheet.SpriteWidth, enemyType.UpDownSheet.SpriteHeight, false);

            if (enemyType.WeaponSheetName != null)
            {
                Texture2D weapon = FieldScreen.Content.Load<Texture2D>("weapons//" + enemyType.WeaponSheetName);
                // The weapon sheet is cut into 3 columns of swing frames and 4 rows of facings.
                // These match the weapon columns 0–2 and rows 0–3 chosen in
                // UpdateSpriteSheetPosition.
                weaponSpriteSheet = new SpriteSheet(weapon, weapon.Width / 3, weapon.Height / 4);

                // Shifts the weapon frame up and left of the enemy by one sprite width and height.
                weaponPositionOffsetX = -spriteWidth;
                weaponPositionOffsetY = -spriteHeight;
            }

            // Runs after the constructor collected spell projectiles, so the special-attack
            // projectile is only added when that list is still empty.
            CreateProjectiles();
        }

        /// <summary>
        /// Switches to a new sheet unless it is already current. With testCollision and a size
        /// change, it first checks the area the new frame would cover against unwalkable tiles,
        /// treasure chests and closed doors, and keeps the old sheet if any overlap. For
        /// directional enemies it also picks the shadow for the current facing.
        /// </summary>
        protected virtual void SetSpriteSheets(Texture2D spriteSheet, Color[] collisionSheet,
            int spriteWidth, int spriteHeight, bool testCollision)
        {
            if (this.spriteSheet == spriteSheet)
                return;   // not changed 

            // new sprite is bigger than old sprite, we need to check around the edges to ensure we don't switch textures
            if (testCollision
                && (this.spriteWidth != spriteWidth || this.spriteHeight != spriteHeight))
            {
                // either the width or the height of the new sprite is larger
                // so we want to check the perimeter of the new size.
                // if perimeter has collision problems, skip this one

                TileLayer layer = (TileLayer)FieldScreen.Map.Layers[0];

                // The box covers only the lower part of the sprite and is padded by
                // EnvironmentCollisionHalo. Example: height 32, percent 0.5 and halo 2 give a box
                // starting 14 below the top and 18 high.
                Rectangle spriteRectangle = new Rectangle(
                    (int)(position.X - EnvironmentCollisionHalo),
                    (int)(position.Y + spriteHeight * spriteHeightCollisionPercent - EnvironmentCollisionHalo),
                    spriteWidth + EnvironmentCollisionHalo,
                    (int)(spriteHeight - spriteHeight * spriteHeightCollisionPercent + EnvironmentCollisionHalo));

                int leftWorld = spriteRectangle.Left;
                int rightWorld = spriteRectangle.Right;
                int topWorld = spriteRectangle.Top;
                int bottomWorld = spriteRectangle.Bottom;

                bool retVal = false;

                // step 1 - does the new sprite intersects any collidable terrain?
                for (int i = leftWorld; i < rightWorld; i++)
                {
                    for (int j = topWorld; j < bottomWorld; j++)
                    {
                        // Every world point inside the box is tested. Any unwalkable point rejects
                        // the new sheet.
                        if (!FieldScreen.MapWalkable(i, j))
                        {
                            retVal = true;
                            break;
                        }

                    }
                }

                // step 2 - does the new sprite intersect any treasure chests?
                if (!retVal)
                {
                    for (int i = 0; i < FieldScreen.TreasureChests.Count; i++)
                    {
                        if (spriteRectangle.Intersects(FieldScreen.TreasureChests[i].WorldSpaceCollisionBox))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }

                // step 3 - does the new sprite intersect any closed doors?
                if (!retVal)
                {
                    // Open doors are ignored. Only closed ones block the switch.
                    foreach (Door door in FieldScreen.Doors.Values)
                    {
                        if (!door.Open
                            && spriteRectangle.Intersects(door.WorldSpaceCollisionBox))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }

                // On any overlap, spriteSheet and size stay unchanged. The enemy keeps the old
                // sheet and the switch is tried again on the next call.
                if (retVal)
                    return;
            }

            // we can keep going with the new texture
            this.spriteSheet = spriteSheet;
            this.spriteCollisionSheet = collisionSheet;
            this.spriteWidth = spriteWidth;
            this.spriteHeight = spriteHeight;
            // Frame offsets restart at the top-left. The caller then sets the column and row for
            // the new sheet.
            spriteSheetX = 0;
            spriteSheetY = 0;

            if (enemyType.SpriteType == EnemySpriteType.Directional)
            {
                // The shadow is cleared before choosing, so it only ever matches the current
                // facing. Sideways facings take LeftRightShadow with ShadowOffset and return;
                // vertical facings take UpDownShadow with offset 0.
                directionalShadow = null;   // reset shadow
                directionalShadowOffset = 0;

                if (enemyType.LeftRightShadow != null)
                {
                    if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
                    {
                        directionalShadow = enemyType.LeftRightShadow;
                        directionalShadowOffset = enemyType.ShadowOffset;
                        return;
                    }
                }

                if (enemyType.UpDownShadow != null)
                {
                    if (Direction == AvatarDirection.Up || Direction == AvatarDirection.Down)
                        directionalShadow = enemyType.UpDownShadow;
                }

            }
        }

        /// <summary>
        /// Either take the enemy back to the birthPoint or revive the enemy where it was originally created
        /// </summary>
        public virtual void Respawn()
        {
            // Restores full HP and MP, white colour, full opacity and the Default state. It also
            // cancels any swing or cast and disables every projectile, spell ones included.
            color = Color.White;
            opacity = 1.0f;
            HP = enemyType.HP;
            MP = enemyType.MP;
            currentStateType = AvatarStateType.Default;
            // A CirclePoint enemy will orbit the spot where it stands when respawned.
            birthPosition = position;
            attackTimer = 0;
            castingTimer.Stop();

            foreach (Projectile proj in projectiles)
                proj.Enabled = false;
        }

        /// <summary>
        /// Updates the enemy's sprite sheet position.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            // Everything is zeroed first, so the branches below only set non-zero columns, rows
            // and flips.
            spriteSheetX = 0;
            spriteSheetY = 0;
            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;
            spriteEffects = SpriteEffects.None;

            // Example: animTimer 300, AnimLength 600 and 4 AnimFrames give 0.5 × 4 = frame 2, so
            // column 2 × spriteWidth. The % 1.0f keeps the fraction below 1.
            int animFrame = (int)((animTimer / AnimLength) % 1.0f * enemyType.AnimFrames);

            spriteSheetX += spriteWidth * animFrame;

            // Directional enemies use the up/down sheet (row 1 up, row 0 down) or the left/right
            // sheet (row 1 left, row 0 right). Each sheet swap goes through the terrain check.
            if (enemyType.SpriteType == EnemySpriteType.Directional)
            {
                if (Direction == AvatarDirection.Up || Direction == AvatarDirection.Down)
                {
                    SetSpriteSheets(enemyType.UpDownSheet.Texture, enemyType.UpDownSheet.CollisionData ,
                        enemyType.UpDownSheet.SpriteWidth, enemyType.UpDownSheet.SpriteHeight, true);

                    if (Direction == AvatarDirection.Up)
                        spriteSheetY = spriteHeight;
                    else
                        spriteSheetY = 0;
                }
                else
                {
                    SetSpriteSheets(enemyType.LeftRightSheet.Texture, enemyType.LeftRightSheet.CollisionData,
                        enemyType.LeftRightSheet.SpriteWidth, enemyType.LeftRightSheet.SpriteHeight , true);

                    if (Direction == AvatarDirection.Left)
                        spriteSheetY = spriteHeight;
                    else
                        spriteSheetY = 0;
                }
            }
            else if (enemyType.SpriteType == EnemySpriteType.Humanoid)
            {
                // Humanoids index animSequence instead: the elapsed fraction of AnimLength times
                // the sequence length. Example: 4 entries at half of AnimLength pick entry 2.
                animFrame = (int)(animSequence.Length * animTimer / AnimLength);
                spriteSheetX = spriteWidth * animSequence[animFrame];

                // Body rows: 0 down, 1 up, 2 sideways. Left reuses the right-facing row, flipped
                // horizontally.
                if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
                {
                    spriteSheetY = spriteHeight * 2;

                    if (Direction == AvatarDirection.Left)
                        spriteEffects = SpriteEffects.FlipHorizontally;
                }

                if (Direction == AvatarDirection.Up)
                    spriteSheetY = spriteHeight;

                if (attackTimer > 0)
                {
                    // use attack sprites
                    if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
                    {
                        // Weapon rows are never flipped: 0 down, 1 up, 2 right, 3 left.
                        weaponSpriteSheetY = WeaponSpriteSheet.SpriteHeight * 2;

                        if (Direction == AvatarDirection.Left)
                            weaponSpriteSheetY = WeaponSpriteSheet.SpriteHeight * 3;
                    }

                    if (Direction == AvatarDirection.Up)
                        weaponSpriteSheetY = WeaponSpriteSheet.SpriteHeight;

                    // Body column during a swing: above two thirds of AttackTimerLength column 4,
                    // from a quarter to two thirds column 3, below a quarter column 5. With 750,
                    // attackTimer 600 gives 4, 300 gives 3 and 100 gives 5.
                    if (attackTimer > (2 * AttackTimerLength / 3.0f))
                        spriteSheetX = spriteWidth * 4;
                    else if (attackTimer >= (AttackTimerLength / 4.0f))
                        spriteSheetX = spriteWidth * 3;
                    else
                        spriteSheetX = spriteWidth * 5;
                }
                else if (castingTimer.Running)
                {
                    // use casting sprites
                    if (castingTimer.CounterPercent > (2 / 3.0f))
                        spriteSheetX = spriteWidth * 4;

                    else if (castingTimer.CounterPercent > (1 / 3.0f))
                        spriteSheetX = spriteWidth * 3;
                }

                // Weapon columns follow the same thresholds: 1, then 0, then 2.
                if (attackTimer > 0)
                {
                    if (attackTimer > (AttackTimerLength * (2 / 3.0f)))
                        weaponSpriteSheetX = WeaponSpriteSheet.SpriteWidth;
                    else if (attackTimer >= (AttackTimerLength / 4.0f))
                        weaponSpriteSheetX = 0;
                    else
                        weaponSpriteSheetX = WeaponSpriteSheet.SpriteWidth * 2;
                }
            }
            else if (enemyType.SpriteType == EnemySpriteType.UpDown)
            {
                // Only makes sure the up/down sheet is active. The generic column from above is
                // kept and the row stays 0.
                SetSpriteSheets(enemyType.UpDownSheet.Texture, enemyType.UpDownSheet.CollisionData,
                        enemyType.UpDownSheet.SpriteWidth, enemyType.UpDownSheet.SpriteHeight, true);
            }
            else if (enemyType.SpriteType == EnemySpriteType.Slime)
            {
                // Slimes use three columns split by thirds of AnimLength, ignoring AnimFrames. A
                // negative X velocity selects the next row down.
                if (animTimer > (2 * AnimLength / 3.0f))
                    spriteSheetX = spriteWidth * 2;
                else if (animTimer > (AnimLength / 3.0f))
                    spriteSheetX = spriteWidth;

                if (velocity.X < 0)
                    spriteSheetY = spriteSheetY + spriteHeight;
            }

            // A special-attack wind-up overrides any column chosen above. Example: a 3-entry
            // sequence, PrepareSpecialAttackLength 900 and counter 450 give entry 1.
            if (IsThrowing)
            {
                animFrame = (int)((enemyType.PrepareSpecialAttackAnimSequence.Length * prepareSpecialAttackTimer.Counter) / enemyType.PrepareSpecialAttackLength);
                spriteSheetX = spriteWidth * enemyType.PrepareSpecialAttackAnimSequence[animFrame];
            }
        }

        public virtual void DrawProjectiles(GameTime gameTime)
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                // Disabled projectiles stay in the list and are skipped.
                if (projectiles[i].Enabled)
                    projectiles[i].Draw(gameTime);
            }
        }

        public override void DrawShadow(GameTime gameTime)
        {
            // Dead or out-of-view enemies get no shadow. A fixed Shadow takes precedence over the
            // directional one. Either is centred under the sprite (a 20-wide shadow under a
            // 32-wide sprite shifts 6 right) and lowered by ShadowOffset.
            if (Enabled
                && currentStateType != AvatarStateType.Dead
                && InView)
            {
                if (enemyType.Shadow != null)
                {
                    float xShadow = (SpriteWidth - enemyType.Shadow.Width) / 2;
                    FieldScreen.SpriteBatch.Draw(enemyType.Shadow, new Vector2(position.X + xShadow,
                        position.Y + enemyType.ShadowOffset), color);
                }
                else if ((enemyType.SpriteType == EnemySpriteType.Directional) && (this.directionalShadow != null))
                {
                    float xShadow = (SpriteWidth - directionalShadow.Width) / 2;
                    FieldScreen.SpriteBatch.Draw(directionalShadow, new Vector2(position.X + xShadow,
                        position.Y + enemyType.ShadowOffset), color);
                }

            }
        }

        private void DrawWeapon()
        {
            // Drawn only during a swing, using the column and row UpdateSpriteSheetPosition chose.
            if (attackTimer > 0)
            {
                Rectangle weaponSourceRect = new Rectangle(weaponSpriteSheetX, weaponSpriteSheetY,
                    WeaponSpriteSheet.SpriteWidth, WeaponSpriteSheet.SpriteHeight);

                FieldScreen.SpriteBatch.Draw(WeaponSpriteSheet.Texture,
                    new Vector2(position.X + weaponPositionOffsetX,
                        position.Y + weaponPositionOffsetY), weaponSourceRect, Color.White);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle sourceRect = new Rectangle(spriteSheetX, spriteSheetY, SpriteWidth, SpriteHeight);

            // Out-of-view or dead enemies draw nothing else. A dead enemy with a positive
            // DeathFrame still draws that frame, using the current row and flip.
            if (!InView || currentStateType == AvatarStateType.Dead)
            {
                if (currentStateType == AvatarStateType.Dead && enemyType.DeathFrame > 0)
                {
                    sourceRect = new Rectangle(SpriteWidth * enemyType.DeathFrame, spriteSheetY, SpriteWidth, SpriteHeight);
                    FieldScreen.SpriteBatch.Draw(spriteSheet, position, sourceRect, Color.White,
                        0, Vector2.Zero, 1.0f, spriteEffects, 1.0f /* behind treasure chests */);

                }

                return;
            }

            // Facing up, the weapon is drawn before the body so the body covers it. Every other
            // facing draws it afterwards.
            if (Direction == AvatarDirection.Up)
                DrawWeapon();

            // Colorizing ends the shared batch and restarts it with the effect. The matching test
            // below ends it again and restarts it without an effect. Both conditions must stay
            // identical, or the batch is left in the wrong mode.
            if (currentStateType == AvatarStateType.Petrified || currentStateType == AvatarStateType.Frozen || color != Color.White)
            {
                FieldScreen.SpriteBatch.End();
                FieldScreen.BeginSpriteBatch(colorize, BlendState.AlphaBlend);

                colorize.Parameters["xInvert"].SetValue(false);
                colorize.Parameters["xDesaturate"].SetValue(true);

                if (currentStateType == AvatarStateType.Petrified)
                {
                    colorize.CurrentTechnique = colorize.Techniques["GrayScale"];
                    colorize.Parameters["xAlpha"].SetValue(opacity);
                }
                else if (currentStateType == AvatarStateType.Frozen)
                {
                    // Frozen enemies get a fixed tint at 75% strength with the Lightness blend
                    // mode.
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    colorize.Parameters["xColor"].SetValue(new Vector4(0.0f, 0.8f, 1.0f, 1.0f));
                    colorize.Parameters["xColorPercent"].SetValue(0.75f);
                    colorize.Parameters["xBlendMode"].SetValue((int)BlendModes.Lightness);
                    colorize.Parameters["xAlpha"].SetValue(opacity);
                }
                else
                {
                    // Any other non-white colour tints the sprite at 75% strength with the Normal
                    // blend mode.
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    colorize.Parameters["xColor"].SetValue(color.ToVector4());
                    colorize.Parameters["xColorPercent"].SetValue(0.75f);
                    colorize.Parameters["xBlendMode"].SetValue((int)BlendModes.Normal);
                    colorize.Parameters["xAlpha"].SetValue(opacity);
                }

                // The first pass is applied before the sprite is drawn, so the parameters set
                // above are in effect for it.
                colorize.CurrentTechnique.Passes[0].Apply();
            }

            FieldScreen.SpriteBatch.Draw(spriteSheet, position, sourceRect, color * opacity, 0, Vector2.Zero, 1.0f,
                spriteEffects, 1.0f /* behind treasure chests */);

            if (currentStateType == AvatarStateType.Petrified || currentStateType == AvatarStateType.Frozen || color != Color.White)
            {
                FieldScreen.SpriteBatch.End();
                FieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);
            }

            // The active state may draw extra content over the sprite.
            if (CurrentState != null)
                CurrentState.Draw(gameTime);

            // this is a formula to draw the weapon below the sprite sheet if the sprite sheet is facing down
            // and draw the weapon above the sprite sheet if not facing down
            if (Direction != AvatarDirection.Up)
                DrawWeapon();

            base.Draw(gameTime);

            // Damage numbers show while taking damage, while dying, or while a frozen enemy is in
            // recovery. The text is centred over the sprite and rises up to 8 units as
            // damageRecoveryTimer progresses, for example 4 at its halfway point.
            if (currentStateType == AvatarStateType.TakingDamage
                || currentStateType == AvatarStateType.Dying
                || (currentStateType == AvatarStateType.Frozen && damageRecoveryTimer.Running))
            {
                Vector2 pos = position;
                pos.X += (SpriteWidth - FieldScreen.GetTextWidth(statusText)) / 2;
                pos.Y -= FieldScreen.GetTextHeight(statusText);

                pos.Y += StatusTextYOffset - 8 * damageRecoveryTimer.CounterPercent;

                FieldScreen.DrawString(statusText, pos, statusTextColor);
            }
        }

        public void ApplyAilment(AilmentType type)
        {
            // Bosses and dead or dying enemies ignore ailments. Petrify and Frozen also zero
            // attackTimer to cancel a swing in progress. Slow and Poison only change state, and
            // other ailment types do nothing.
            if (IsBoss)
                return;

            if (currentStateType == AvatarStateType.Dead || currentStateType == AvatarStateType.Dying)
                return;

            if (type == AilmentType.Petrify)
            {
                ChangeState(AvatarStateType.Petrified);
                attackTimer = 0;
            }
            else if (type == AilmentType.Frozen)
            {
                ChangeState(AvatarStateType.Frozen);
                attackTimer = 0;
            }
            else if (type == AilmentType.Slow)
            {
                ChangeState(AvatarStateType.Slow);
            }
            else if (type == AilmentType.Poison)
            {
                ChangeState(AvatarStateType.Poisoned);
            }
        }

        private int CalcDefenseAmount(Attack attack)
        {
            // Magic attacks face half defense, using integer division (15 becomes 7), before Stats
            // converts defense into a reduction.
            int defense = Defense;

            if (attack.DamageType == DamageType.Magic)
                defense = defense / 2;

            return Stats.CalcDefenseAmount(defense);
        }

        /// <summary>
        /// Causes the enemy to take damage.
        /// </summary>
        /// <param name="attack"></param>
        /// <returns></returns>
        public virtual int TakeDamage(Attack attack)
        {
            // A petrified enemy takes nothing, and its status text and timers are left untouched.
            if (currentStateType == AvatarStateType.Petrified)
                return 0;

            statusTextColor = Color.White;

            int damage = attack.BaseDamage;

            if (GaltaVikGame.Settings.Difficulty == 1)
            {
                damage = (int)(damage * 1.25f);   // stronger damage in easy
            }
            else if (GaltaVikGame.Settings.Difficulty == 3)
            {
                damage = (int)(damage * 0.75f);   // weak in hard
            }

            // Only the first matching case applies: magic weakness scales by 1.25 before defense;
            // a heal element turns damage into healing; immunity, or Element.All, zeroes it unless
            // the element is Chaos; otherwise defense is subtracted. Physical hits with the
            // weakness element fall through to the later cases. Example on easy: base 40 becomes
            // 50, weakness makes 62, then defense is subtracted.
            if (attack.ElementType != Element.None && attack.ElementType == enemyType.WeaknessElement
                && attack.DamageType == DamageType.Magic)
            {
                damage = (int)(damage * 1.25f);
                damage = Math.Max(damage - CalcDefenseAmount(attack), 0);
            }
 
            else if (attack.ElementType != Element.None && attack.ElementType == enemyType.HealElement)
            {
                // Example: MaxHP 100, HP 90 and damage 40 give hpGain 10. Damage becomes -10, so
                // HP -= damage raises HP to exactly 100, and 10 shows in cyan. Healing skips
                // defense.
                int hpGain = Math.Min(MaxHP - HP, damage);
                damage = -hpGain;
                statusTextColor = Color.Cyan;
            }
            else if (attack.ElementType != Element.Chaos && ((attack.ElementType != Element.None && attack.ElementType == enemyType.ImmunityElement) || enemyType.ImmunityElement == Element.All))
            {
                // A zero result skips the TakingDamage branch below, so an immune enemy is not
                // stunned.
                damage = 0;
            }

            else
            {
                damage = Math.Max(damage - CalcDefenseAmount(attack), 0);
            }

            // Bosses take 60% of magic damage after every other step, for example 50 becomes 30.
            if (IsBoss && attack.DamageType == DamageType.Magic)
                damage = (int)(damage * .6f);

            HP -= damage;

            // Death path: the spawn point starts its respawn timer, OnDeath drops loot and ends
            // spells, XP is granted and the state becomes Dying.
            if (HP <= 0)
            {
                if (SpawnPoint != null)
                    SpawnPoint.StartRespawnTimer();

                attackTimer = 0;
                OnDeath();

                FieldScreen.GiveXP(enemyType.XPDropAmt);
                ChangeState(AvatarStateType.Dying);

                if (IsBoss)
                    DisableAllProjectiles();

                // These casts require ChangeState to have made CurrentState a DyingState.
                if (enemyType.DeathEventID > 0)
                    ((DyingState)CurrentState).DeathEventID = enemyType.DeathEventID;

                if (enemyType.DyingEventID > 0)
                    ((DyingState)CurrentState).DyingEvent = FieldScreen.GaltaVikGame.QueueEvent(enemyType.DyingEventID);

                // With a death or dying event, no number is shown and no recovery timer starts.
                if ((enemyType.DeathEventID > 0) || (enemyType.DyingEventID > 0))
                {
                    statusText = String.Empty;
                    return damage;
                }

                damageRecoveryTimer.Play(enemyType.RecoveryTime * enemyType.DamageRecoveryInvincibilityModifier);
            }
            else if (damage != 0 && enemyType.RecoveryTime > 0 && currentStateType != AvatarStateType.Frozen)
            {
                // A non-fatal hit that deals or heals something stuns the enemy if its type has a
                // recovery time, unless it is frozen. currentStateType is set directly, and
                // CurrentState is then cast to TakingDamageState, so it must resolve to that state
                // once the type changes.
                currentStateType = AvatarStateType.TakingDamage;
                // Stun length scales with the attack's modifier, and the invulnerability window
                // scales that again by the type's modifier. Example: 400 × 1.5 gives a 600 stun
                // and, with 0.5, a 300 window.
                float recoveryTime = enemyType.RecoveryTime * attack.DamageRecoveryModifier;

                TakingDamageState state = (TakingDamageState)CurrentState;

                // An explicit push direction on the attack takes precedence. Otherwise one is
                // derived from where the attack came from.
                if (attack.PushDirection != Vector2.Zero)
                    state.PushDirection = attack.PushDirection;
                else
                    state.PushDirection = GetAttackedPushDirection(attack.AttackPosition);
                
                state.MoveWhileTakingDamage = enemyType.MoveWhileTakingDamage;
                state.RecoveryTime = recoveryTime;
                state.BeginState();

                damageRecoveryTimer.Play(recoveryTime * enemyType.DamageRecoveryInvincibilityModifier);
            }

            // hitting an enemy while frozen doesn't cause anymore movement; however we want some protection
            // against the frozen status wearing off while still being able to spam magic attacks at them.
            // so if we're frozen, just play the damage recovery timer.  If the statue is "hit" again, the damageRecoveryTimer
            // will be reset and we'll use the new timer to determine how long the status will last.
            else if (currentStateType == AvatarStateType.Frozen)
            {
                damageRecoveryTimer.Play(enemyType.RecoveryTime * enemyType.DamageRecoveryInvincibilityModifier);
            }

            // The number is always written as an absolute value, so heals and damage both appear
            // positive. Colour tells them apart.
            stringBuilder.Set("");

            if (damage < 0)
                stringBuilder.Append(-damage, 0);
            else
                stringBuilder.Append(damage, 0);

            statusText = stringBuilder.ToString();

            return damage;
        }

        protected void DisableAllProjectiles()
        {
            for (int i = 0; i < projectiles.Count; i++)
                projectiles[i].Enabled = false;
        }

        protected virtual void OnDeath()
        {
            // One roll splits the drops: up to 0.03 gives an item, up to 0.06 gives food, and the
            // remaining 94% gives CoinDropAmt coins. Items and food land 8 units left of the
            // sprite centre; coins land on the centre. Spells end in every case.
            double rand = GaltaVikGame.Random.NextDouble();

            if (rand <= .03)
            {
                FieldScreen.DropItem(new Vector2(position.X - 8 + (spriteWidth / 2), position.Y + (spriteHeight / 2)),
                    GetDropItem());
            }
            else if (rand <= .06)
            {
                FieldScreen.DropItem(new Vector2(position.X - 8 + (spriteWidth / 2), position.Y + (spriteHeight / 2)),
                    GetDropFood());
            }
            else
            {
                FieldScreen.DropCoin(new Vector2(position.X + (spriteWidth / 2), position.Y + (spriteHeight / 2)),
                    enemyType.CoinDropAmt);
            }

            EndAllSpells();
        }

        protected virtual int GetDropFood()
        {
            float rand = (float)GaltaVikGame.Random.NextDouble();

            // Base odds from one roll: 3% give 704, 7% give 703, 10% give 701, 30% give 702, and
            // the remaining 50% keep 700.
            int foodID = 700; // default food id

            if (rand < .03f)
                foodID = 704;

            else if (rand < .1f)
                foodID = 703;

            else if (rand < .20f)
                foodID = 701;

            else if (rand < .50)
                foodID = 702;

            // ensures that we are making high level potions more than we're making low-level potions
            if (PowerLevel == 3)
            {
                // Level 3 lifts 700–702 to 703, so it only ever yields 703 or 704. Level 2 only
                // lifts 700 to 701.
                if (foodID < 703)  // < 703 - low or medium potion
                    foodID = 703;
            }
            else if (PowerLevel == 2)
            {
                if (foodID == 700)  // low potion
                    foodID = 701;
            }

            return foodID;
        }

        protected virtual int GetDropItem()
        {
            // 8% of item drops are the rare item; the rest are the common one.
            if (GaltaVikGame.Random.NextDouble() <= .08)
                return enemyType.RareDropItemID;

            return enemyType.CommonDropItemID;
        }

        public void Kill()
        {
            // Goes straight to Dead without TakeDamage's death path, so there are no drops, XP,
            // respawn timer or events.
            currentStateType = AvatarStateType.Dead;
        }
        #endregion
        #region sightline and scripted behavior methods

        private Vector2 GetPlayerCenter()
        {
            // Aims at the middle of the player's sprite rather than its top-left position.
            Vector2 playerTarget = FieldScreen.Player.Position;
            playerTarget.X += FieldScreen.Player.SpriteWidth / 2;
            playerTarget.Y += FieldScreen.Player.SpriteHeight / 2;

            return playerTarget;
        }

        private Vector2 GetPlayerAttackPoint()
        {
            // A spot beside the player on the enemy's side. To the left it is offset by the
            // enemy's collision width plus 2; to the right by the player's width plus padding plus
            // 4. When the X positions are equal, the player's position is returned unchanged.
            Vector2 retVal = FieldScreen.Player.Position;
            if (position.X < FieldScreen.Player.Position.X)
                retVal.X -= (CollisionWorldSpaceRectangle.Width + 2);

            else if (position.X > FieldScreen.Player.Position.X)
                retVal.X += (FieldScreen.Player.SpriteWidth + CollisionBoxPadding + 4);

            return retVal;
        }

       protected void UpdateHitAndRun(GameTime gameTime)
        {
            Vector2 playerTarget = GetPlayerCenter();

            // Fleeing lasts until the enemy is more than 150 units from the player centre. Until
            // then no other behavior runs.
            if (currentStateType == AvatarStateType.Fleeing)
            {
                if ((playerTarget - position).Length() > 150)
                    currentStateType = AvatarStateType.Default;

                return;
            }

            // Update clears SuccessfulAttack at its end, so this reacts to the hit from the frame
            // before. Reversing velocity and switching to flee also doubles MaxSpeed.
            if (SuccessfulAttack)
            {
                currentStateType = AvatarStateType.Fleeing;
                steeringBehaviors.ClearAllBehaviors();
                steeringBehaviors.EnableFlee = true;
                velocity = -velocity;
                return;
            }

            UpdatePatrol(gameTime);
        }

        protected void UpdateCirclePoint(GameTime gameTime)
        {
            if (behaviorTimer.Complete)
                behaviorTimer.Play(10000);

            behaviorTimer.Update(gameTime);
            // The orbit angle comes from total game time at one degree per 20 ms, so a full circle
            // takes 7200 ms. At 1800 ms the target sits 90 degrees round, 150 units from
            // birthPosition. InvertDirection mirrors the angle and reverses the orbit.
            float rad = MathHelper.ToRadians((float)(gameTime.TotalGameTime.TotalMilliseconds / 20) % 360);

            if (InvertDirection)
                rad = MathHelper.TwoPi - rad;

            Vector2 target = Vector2.Transform(new Vector2(150, 0), Matrix.CreateRotationZ(rad));
            target += birthPosition;

            steeringBehaviors.ClearAllBehaviors();
            steeringBehaviors.EnableSeek = true;
            steeringBehaviors.EnableWander = false;
            steeringBehaviors.Target = target;
        }

        protected void UpdateHarass(GameTime gameTime)
        {
            // Against an invisible player the harasser switches to patrol, which itself wanders.
            if (FieldScreen.Player.Invisible)
            {
                UpdatePatrol(gameTime);
                return;
            }

            Vector2 playerTarget = GetPlayerCenter();

            behaviorTimer.Update(gameTime);

            // After a hit, once the timer has finished, a new harass cycle of 10000 starts and
            // steering is left unchanged this frame.
            if (SuccessfulAttack && behaviorTimer.Complete)
            {
                behaviorTimer.Play(10000);
                return;
            }

            // Between hits, a finished timer makes the enemy seek the player directly in the
            // Default state.
            if (behaviorTimer.Complete)
            {
                currentStateType = AvatarStateType.Default;
                steeringBehaviors.ClearAllBehaviors();
                steeringBehaviors.EnableSeek = true;
                steeringBehaviors.Target = playerTarget;
                return;
            }

            currentStateType = AvatarStateType.Harassing;

            // While the timer runs, the target circles the player at radius 50. It sweeps 5π
            // radians (two and a half turns) as CounterPercent goes from 0 to 1. The Harassing
            // state triples MaxSpeed.
            float rad = behaviorTimer.CounterPercent * (5 * MathHelper.Pi);
            Vector2 target = Vector2.Transform(new Vector2(50, 0), Matrix.CreateRotationZ(rad));
            target += playerTarget;

            steeringBehaviors.ClearAllBehaviors();
            steeringBehaviors.EnableSeek = true;
            steeringBehaviors.Target = target;

        }

        public override void StartCastingTimer()
        {
            // The cast wind-up reuses the special attack's preparation length.
            castingTimer.Play(EnemyType.PrepareSpecialAttackLength);
        }

        protected void CastRandomSpell(GameTime gameTime)
        {
            // Out of view, nothing is cast, but the rate timer still restarts, so the enemy waits
            // a full SpellRate before trying again. Every entry in spells must be an AttackSpell
            // for the cast below.
            if (InView)
            {
                // turn toward the player
                Vector2 heading = FieldScreen.Player.Position - position;
                heading.Normalize();
                Heading = heading;

                // pull random spell
                AttackSpell spell = (AttackSpell)spells[GaltaVikGame.Random.Next(spells.Count)];

                // cast the spell
                spell.BeginSpell(EnemyType.Intelligence, this, Vector2.Zero, gameTime);
            }

            // reset the timer
            spellRateTimer.Play(enemyType.SpellRate);
        }

        protected void EndAllSpells()
        {
            for (int i = 0; i < spells.Count; i++)
                spells[i].EndSpell();
        }

        protected void FindPathToPlayer()
        {
            Vector2 playerTarget = GetPlayerCenter();

            // A search runs only when the limiter is idle and either no path exists or the player
            // has moved more than 16 units since the last search. A failed search clears the path
            // and falls back to wandering.
            if (!findPathDelay.Running)
            {
                if (navNodes.Count == 0 || (playerTarget - previousTarget).Length() > 16)
                {
                    findPathDelay.Play(findPathDelayLength);

                    if (!FieldScreen.FindPath(position, playerTarget, navNodes))
                    {
                        steeringBehaviors.ClearAllBehaviors();
                        steeringBehaviors.EnableWander = true;
                        navNodes.Clear();
                    }

                    previousTarget = playerTarget;
                }
            }

            if (navNodes.Count > 0)
            {
                steeringBehaviors.ClearAllBehaviors();
                steeringBehaviors.EnableSeek = true;
                Vector2 target = navNodes[0].Position;
                
                // A waypoint within 16 units counts as reached and is dropped. Steering turns to
                // the next one in the same frame.
                if ((target - position).Length() < 16)
                {
                    navNodes.RemoveAt(0);

                    if (navNodes.Count > 0)
                        target = navNodes[0].Position;
                }

                steeringBehaviors.Target = target;
            }
        }

        /// <summary>
        /// Update the avatar when they are patrolling while acting autonomously
        /// </summary>
        protected void UpdatePatrol(GameTime gameTime)
        {
            Vector2 playerTarget = GetPlayerCenter();

            float distance = (position - playerTarget).Length();

            // when wandering, we want it to be realtively easy to evade the creature.  if they get out of
            // the creature's vision and awareness, they should stop pursuing the player.  They shouldn't jump
            // back into "arrival" behavior until the player returns to the scene.
            if (distance > enemyType.Awareness || FieldScreen.Player.Invisible)
            {
                // Beyond Awareness, or against an invisible player, the path is dropped and the
                // enemy wanders.
                steeringBehaviors.ClearAllBehaviors();
                steeringBehaviors.EnableWander = true;
                navNodes.Clear();
            }
            else
            {
                FindPathToPlayer();
            }

            // Spell cycle: while spellRateTimer runs it counts down. Once it is idle, a cast
            // wind-up starts; when the wind-up ends, CastRandomSpell fires and restarts the rate
            // timer. The enemy stands still during the wind-up.
            if (spells.Count > 0)
            {
                if (spellRateTimer.Running)
                    spellRateTimer.Update(gameTime);

                else if (!castingTimer.Running)
                    StartCastingTimer();

                if (IsCasting)
                {
                    castingTimer.Update(gameTime);

                    if (!IsCasting)
                        CastRandomSpell(gameTime);

                    velocity = Vector2.Zero;
                }
            }

            // Melee only applies to humanoids with a weapon sheet. While the cooldown runs, the
            // method returns early.
            if (enemyType.SpriteType == EnemySpriteType.Humanoid
                && !FieldScreen.Player.Invisible && weaponSpriteSheet != null)
            {
                if (attackRateTimer.Running)
                {
                    attackRateTimer.Update(gameTime);
                    return;
                }

                // The collision box grows by 10 on each side horizontally and 8 vertically, so
                // 16×16 becomes 36×32. A swing starts when this overlaps the player and at most
                // one waypoint remains.
                Point attackMargin = new Point(10, 8);

                Rectangle rect = WorldSpaceCollisionBox;
                rect.X -= attackMargin.X;
                rect.Width += (attackMargin.X * 2);

                rect.Y -= attackMargin.Y;
                rect.Height += (attackMargin.Y * 2);

                if (rect.Intersects(FieldScreen.Player.WorldSpaceCollisionBox)
                    && !IsAttacking && attackRateTimer.Complete
                    && navNodes.Count < 2)
                {
                    StartAttackTimer();
                }
                else if (IsAttacking)
                {
                    UpdateAttackTimer(gameTime);

                    // The cooldown starts in the frame the swing animation finishes.
                    if (!IsAttacking)
                        attackRateTimer.Play(enemyType.AttackDelayTimerLength);
                }
            }
        }

        public override void StartAttackTimer()
        {
            // Any positive value makes IsAttacking true. UpdatePatrol then calls UpdateAttackTimer
            // each frame until it no longer is.
            attackTimer = 1;
        }
        #endregion
        private void CreateProjectiles()
        {
            // holdover from legacy game - we'll use "specialAttack" timer to launch projectiles if
            // it is available and there aren't spells attached to the enemy.
            if (specialAttack != null && projectiles.Count == 0)
            {
                // The first delay is FireRate plus up to 25% more, so FireRate 2000 gives 2000 to
                // 2500. Adding the projectile makes the list non-empty, so later calls from
                // UpdateCreateProjectile add nothing.
                projectileBuffer.Play(specialAttack.FireRate + (.25f * specialAttack.FireRate *
                   (float)(GaltaVikGame.Random.NextDouble())));
                specialAttack.CreateProjectile();
                projectiles.Add(specialAttack.Projectile);
            }
        }

        protected virtual void UpdateProjectiles(GameTime gameTime)
        {
            // While any spell runs, only the first running spell is updated and the method
            // returns, skipping the projectile loop below that frame.
            if (specialAttack != null)
                specialAttack.Update(gameTime);

            if(spells.Count > 0)
            {
                for(int i = 0; i < spells.Count; i++)
                {
                    if(spells[i].Running)
                    {
                        spells[i].Update(position, gameTime);
                        return;
                    }
                }
            }

            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Enabled)
                    projectiles[i].Update(gameTime);
            }
        }

        protected virtual void UpdateCreateProjectile(GameTime gameTime)
        {
            // The delay counts down only while no special attack is running. When it completes, an
            // enemy without a preparation sequence fires at once. Otherwise the preparation timer
            // runs (IsThrowing) and the attack fires when that timer completes.
            if (specialAttack != null)
            {
                CreateProjectiles();

                if (!specialAttack.Running)
                {
                    if (projectileBuffer.Running)
                        projectileBuffer.Update(gameTime);

                    if (projectileBuffer.Complete)
                    {
                        if (enemyType.PrepareSpecialAttackAnimSequence == null)
                        {
                            StartSpecialAttack();
                            return;
                        }

                        if (prepareSpecialAttackTimer.Running)
                        {
                            prepareSpecialAttackTimer.Update(gameTime);

                            if (prepareSpecialAttackTimer.Complete)
                                StartSpecialAttack();
                        }
                        else
                            prepareSpecialAttackTimer.Play(enemyType.PrepareSpecialAttackLength);
                    }
                }
            }
        }

        private void StartSpecialAttack()
        {
            // projectileBuffer is re-armed first, so the next wind-up waits a fresh
            // FireRate-plus-jitter delay.
            projectileBuffer.Play(specialAttack.FireRate + (.25f * specialAttack.FireRate *
                (float)(GaltaVikGame.Random.NextDouble())));

            specialAttack.StartAttack(this);
            GaltaVikGame.PlaySFX(this.EnemyType.SoundEffectName);
        }

        public void UpdateAnimationTimer(GameTime gameTime)
        {
            // The same wrap-around advance Update performs, for callers that animate the enemy
            // outside Update.
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
        }

        public void ResetAnimationTimer()
        {
            // Example: AnimLength 600 puts animTimer at 200, one third into the cycle.
            animTimer = AnimLength / 3.0f;
        }

        public override void  Update(GameTime gameTime)
        {
            // Projectiles keep moving even while a state object controls the enemy or it is dead.
            UpdateProjectiles(gameTime);

            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

            if (damageRecoveryTimer.Running)
                damageRecoveryTimer.Update(gameTime);

            // An active state object controls the enemy this frame. After it updates, dying or
            // dead enemies end their special attack. Only enemies stunned in place or
            // auto-attacking still get projectile or frame updates here before the method returns.
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);

                // cancel any active projectiles if they are dying.
                if (currentStateType == AvatarStateType.Dying ||
                    currentStateType == AvatarStateType.Dead)
                {
                    if (specialAttack != null)
                        specialAttack.EndAttack();

                }

                // if in "TakingDamage" state, and we don't want to do any additional projectiles or move while taking damage,
                // just update the spritesheet position with the currentStateType.Update method
                if (currentStateType == AvatarStateType.TakingDamage && enemyType.MoveWhileTakingDamage == false)
                {
                    UpdateCreateProjectile(gameTime);  
                    UpdateSpriteSheetPosition(gameTime);
                }
                else if (currentStateType == AvatarStateType.AutoAttack)
                {
                    UpdateSpriteSheetPosition(gameTime);
                }

                return;
            }
            else if (specialAttack is EnemyBreath && specialAttack.Running)
            {
                // While a breath attack runs, the enemy holds the last frame of its preparation
                // sequence and does nothing else.
                spriteSheetX = spriteWidth * enemyType.PrepareSpecialAttackAnimSequence[enemyType.PrepareSpecialAttackAnimSequence.Length - 1];
                return;
            }
            else if (currentStateType == AvatarStateType.Dead)
            {
                // don't run any activity or behavior against a dead target...
                return;
            }


            // Behavior and movement run only while the enemy is in the active area and enabled.
            // Wall avoidance is off for types that ignore environment collision.
            if (InActiveArea && Enabled)
            {
                steeringBehaviors.EnableWallAvoid = !enemyType.EnvironmentCollisionDisabled;
                steeringBehaviors.EnableEnemyAvoid = true;

                if (enemyType.BehaviorType == BehaviorType.Harass)
                    UpdateHarass(gameTime);

                else if (enemyType.BehaviorType == BehaviorType.HitAndRun)
                    UpdateHitAndRun(gameTime);

                else if (enemyType.BehaviorType == BehaviorType.Patrol)
                    UpdatePatrol(gameTime);

                else if (enemyType.BehaviorType == BehaviorType.CirclePoint)
                    UpdateCirclePoint(gameTime);

                // Swinging or winding up zeroes velocity, though steering adds force again below.
                // A wind-up also turns the enemy along the larger axis toward the player; an
                // offset of (30, -50) faces Up.
                if (IsAttacking || IsThrowing)
                {
                    velocity = Vector2.Zero;
                    if (IsThrowing)
                    {
                        Vector2 heading = FieldScreen.Player.Position - position;

                        // point at most prevalent direction
                        if (Math.Abs(heading.X) > Math.Abs(heading.Y))
                            heading.Y = 0;
                        else
                            heading.X = 0;

                        if (heading.X > 0)
                            Direction = AvatarDirection.Right;
                        else if (heading.X < 0)
                            Direction = AvatarDirection.Left;
                        else if (heading.Y > 0)
                            Direction = AvatarDirection.Down;
                        else if (heading.Y < 0)
                            Direction = AvatarDirection.Up;
                    }
                }

                // The steering force is scaled by elapsed seconds and added to velocity. The
                // result is then rescaled, keeping its direction, to at most MaxSpeed.
                Vector2 steeringForce = steeringBehaviors.Calculate();
                velocity += (steeringForce * (float)gameTime.ElapsedGameTime.TotalSeconds);
                findPathDelay.Update(gameTime);

                if (velocity.Length() > MaxSpeed)
                {
                    velocity.Normalize();
                    velocity *= MaxSpeed;
                }

                Vector2 correctedDirection = CorrectCollision(position, velocity *
                    (float)gameTime.ElapsedGameTime.TotalSeconds);

                // If the position comes back unchanged after CorrectCollision, it counts as a wall
                // bump: the path is cleared and velocity zeroed.
                bool collided = (position == correctedDirection);

                if (!collided)
                {
                    position = correctedDirection;

                    // heading and side follow velocity only above a small threshold of squared
                    // speed times seconds, so a nearly stopped enemy keeps its last facing.
                    // Squared speed 1 over 0.016 s gives 0.016, enough to update.
                    float speed = Vector2.DistanceSquared(Vector2.Zero, velocity) * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (speed > .01f)
                    {
                        heading = velocity;
                        heading.Normalize();
                        side = new Vector2(-heading.Y, heading.X);
                    }
                   


                }
                else  // they bumped into a wall
                {                   
                    navNodes.Clear();
                    velocity = Vector2.Zero;
                }

                UpdateSpriteSheetPosition(gameTime);

                // Special attacks only advance while the enemy is visible, in view and in the
                // Default state.
                if (Visible && InView && currentStateType == AvatarStateType.Default)
                    UpdateCreateProjectile(gameTime);
            }

            // Clears the hit flag each frame that reaches here. The earlier returns leave it set.
            SuccessfulAttack = false;
            base.Update(gameTime);


        }

        /// <summary>
        /// Empty here; derived enemies can override it.
        /// </summary>
        public virtual void PreMapDraw(GameTime gameTime)
        {

        }

    }
}
