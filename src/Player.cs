/*
 * Runs the player character on a field screen. Each frame it turns input into movement, sword
 * swings, charged shots, spell casting, item use, jumps and dashes, then draws the body, weapon,
 * shield, status tints, projectiles, charge orbs and floating numbers. Combat figures (Attack,
 * Defense, MaxHP, MaxMP, MagicPower) are recomputed on every read from base stats, equipped item
 * IDs looked up in GaltaVikGame.ItemList, and percentage modifiers that RecalcStatBonuses rebuilds
 * whenever an equipment ID setter runs. Inventory is a quantity dictionary plus two
 * 2-by-MaxItemRows slot grids, one for items and one for spells, where 0 marks an empty cell. Draw
 * uses the frame coordinates chosen by UpdateSpriteSheet at the end of Update, and LoadXML and
 * CreateXML move the whole state to and from one XML element.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GaltaVik.States;
using TiledLib;
using System.Xml.Linq;
using GaltaVik.Items;
using GaltaVik.Menu;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik
{
    public class Player : Avatar
    {
        #region ContentItems

        /// <summary>
        /// Draw picks the body sheet each frame from these three: demonSheet when weapon 6 is
        /// equipped, unarmoredSheet when armor 100 is worn, and armoredSheet otherwise. LoadContent
        /// copies only unarmoredSheet's pixels for collision.
        /// </summary>
        protected Texture2D armoredSheet;
        protected Texture2D demonSheet;
        protected Texture2D unarmoredSheet;
        /// <summary>
        /// Icon grids of 16-by-16 cells that Draw uses to show a newly received key item or key
        /// spell above the player's head.
        /// </summary>
        protected Texture2D itemIcons;
        protected Texture2D spellIcons;
        /// <summary>
        /// Shield frames: the row comes from ShieldID minus 200 and the column from facing, both
        /// set in TakeDamage and UpdateSpriteSheet.
        /// </summary>
        private Texture2D shieldSheet;
        private Texture2D magicSheet;
        #endregion

        #region Properties

        /// <summary>
        /// Source offsets into shieldSheet, reset to 0 at the start of every UpdateSpriteSheet call
        /// and only meaningful while Shielding is true.
        /// </summary>
        protected int shieldSpriteSheetX;
        protected int shieldSpriteSheetY;

        protected int gold;
        /// <summary>
        /// Milliseconds the attack button has been held while standing still. 0 means no charge; an
        /// attack press sets it to 1 so the charge code in Update starts counting, and ChargeLevel
        /// turns it into a tier from 0 to 8.
        /// </summary>
        protected float chargeTimer;
        /// <summary>
        /// Advanced in Update and wrapped every 400 ms.
        /// </summary>
        protected float chargeHaloAnimTimer;
        /// <summary>
        /// True only while dashing in debug mode; exposed to the base class through the
        /// EnvironmentCollisionDisabled override.
        /// </summary>
        protected bool environmentCollisionDisabled;
        /// <summary>
        /// Velocity built from input each Update. It is kept across frames so friction tiles can
        /// blend from the previous frame's value, and it is read by the draw code to tell charging
        /// in place from walking.
        /// </summary>
        private Vector2 desiredMovement;
        /// <summary>
        /// Where the current jump began; the player is put back here if the landing spot is stuck.
        /// </summary>
        private Vector2 jumpStartPosition;
        private SpriteEffects spriteEffect;
        protected Stats stats;
        protected SpriteSheet spellSpriteSheet;
        /// <summary>
        /// Last frame's TouchingSavePoint, so the save-point sound plays only on the frame the
        /// player first steps onto one.
        /// </summary>
        private bool wasOnSavePoint;

        public bool ShowMapInHUD { get { return showMapInHUD;  } }
        /// <summary>
        /// Milliseconds per charge level up to level 6; each level past 6 takes five of these
        /// units.
        /// </summary>
        private float chargeUnitTime = 100;
        public bool Dead { get { return currentStateType == AvatarStateType.Dying || currentStateType == AvatarStateType.Dead; } }
        public bool WeaponDamageDisabled { get { return weaponDamageDisabled; } }
        public bool MoveEnabled { get { return moveEnabled; } set { moveEnabled = value; } }
        public Vector2 DesiredMovement { get { return desiredMovement; } set { desiredMovement = value; } }
        public bool Invisible 
        { 
            get 
            {
                // Only the first entry of the accessory's EffectBonuses is compared here. Dying
                // and dead also count as invisible.
                if (EquippedAccessory != null && EquippedAccessory.EffectBonuses != null && EquippedAccessory.EffectBonuses[0] == EffectBonus.Invisibility)
                    return true;
                if (Dead)
                    return true;
                return false;
            } 
        }

        protected int accessoryID = 0;
        protected int itemID;
        protected int spellID = 0;
        protected int shieldID = 0;

        /// <summary>
        /// With a RapidCharge accessory, charging jumps straight to 600 ms (level 6) and the charge
        /// orbs are neither respawned on a press nor drawn.
        /// </summary>
        protected bool RapidChargeEnabled { get { return EquippedAccessory != null && EquippedAccessory.HasEffectBonus(EffectBonus.RapidCharge); } }
        /// <summary>
        /// Shield 205 makes ApplyAilment refuse every ailment.
        /// </summary>
        protected bool AilmentImmunity { get { if (EquippedShield != null && EquippedShield.ID == 205) return true; return false; } }
        /// <summary>
        /// Charging needs at least one of item 500 and is off in the Dark state. Jumping needs item
        /// 503 and is only allowed from the Default or either poisoned state.
        /// </summary>
        protected bool ChargeEnabled { get { return GetItemQuantity(500) > 0 && currentStateType != AvatarStateType.Dark; } }
        protected bool JumpEnabled { get { return GetItemQuantity(503) > 0 && (currentStateType == AvatarStateType.Default || currentStateType == AvatarStateType.Poisoned || currentStateType == AvatarStateType.Poisoned2); } }

        /// <summary>
        /// Base Speed times the base class's SpeedMultiplier. Update sets each pressed axis to this
        /// value separately, so diagonal input moves MaxSpeed on both axes at once.
        /// </summary>
        public override float MaxSpeed 
        { 
            get 
            {
                return stats.Speed * SpeedMultiplier; 
            
            } 
        }
        /// <summary>
        /// These initial values are overwritten by the constructor, which equips weapon 1 and armor
        /// 100.
        /// </summary>
        protected int weaponID = 2;
        protected int armorID = 1;
        protected List<int> spellsLearned = new List<int>();
        /// <summary>
        /// A positive ID makes Draw use the holding-up pose, clear attack and charge timers, and
        /// show that item's or spell's icon over the head; -1 or 0 shows nothing. If both are set,
        /// the item icon wins.
        /// </summary>
        protected int keyItemRecieved = -1;
        protected int keySpellRecieved = -1;
        public int KeyItemRecieved { get { return keyItemRecieved; } set { keyItemRecieved = value; } }
        public int KeySpellRecieved { get { return keySpellRecieved; } set { keySpellRecieved = value; } }
        /// <summary>
        /// Item ID to count held. AddItemQuantity keeps counts in 0..99; SetItemQuantity and
        /// LoadXML store whatever value they are given.
        /// </summary>
        protected Dictionary<int, int> itemQuantity = new Dictionary<int,int>();

        /// <summary>
        /// Two columns of MaxItemRows cells each, indexed [x][y]. A cell holds an item or spell ID,
        /// 0 means empty, and every scan goes row by row with column 0 before column 1.
        /// </summary>
        protected int[][] itemSlots = new int[2][];
        protected int[][] spellSlots = new int[2][];
        protected const int MaxItemRows = 50;

        /// <summary>
        /// Not running at first, so Update grants the first regeneration tick on the first frame it
        /// reaches that code, then one every regenDelay milliseconds.
        /// </summary>
        protected Timer regenTimer = new Timer();
        protected float regenDelay = 500f;

        protected override SpriteSheet WeaponSpriteSheet
        {
            // Read by the base class; EquippedWeapon is looked up without a zero check, so
            // WeaponID must name a Weapon in ItemList.
            get { return EquippedWeapon.SpriteSheet; }
        }
        /// <summary>
        /// True during the knock-back state and for the whole recovery timer after a hit. While the
        /// timer runs, TakeDamage leaves HP alone and damaging floor tiles are ignored.
        /// </summary>
        public bool TakingDamage { get { return currentStateType == AvatarStateType.TakingDamage || takingDamageTimer.Running; } }
        public override int EnvironmentCollisionHalo { get { return -6; } }
        public override bool EnvironmentCollisionDisabled { get { return environmentCollisionDisabled; } }
        /// <summary>
        /// The getter always returns true whatever is assigned; the setter still passes the value
        /// to the base class.
        /// </summary>
        public override bool KeepInCameraView { get { return true; } set { base.KeepInCameraView = value; } }
        public bool TouchingSavePoint
        {
            get
            {
                // Uses the foot box rather than the full collision box, so only standing on a save
                // point counts.
                for (int i = 0; i < this.FieldScreen.SavePoints.Count; i++)
                {
                    if (WorldSpaceFootBox.Intersects(this.FieldScreen.SavePoints[i].WorldSpaceCollisionBox))
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Flipped by the map button in Update and saved and loaded as the ShowMapInHUD attribute.
        /// </summary>
        protected bool showMapInHUD = true;
        public int Gold { get { return gold; } set { gold = value; } }
        /// <summary>
        /// Every equipment ID setter calls RecalcStatBonuses, which also zeroes the attack and
        /// charge timers and refreshes the stat screen. SpellID's setter and direct field writes
        /// (as in LoadXML) skip that.
        /// </summary>
        public int AccessoryID { get { return accessoryID; } set { accessoryID = value; RecalcStatBonuses(); } }
        public int ItemID { get { return itemID; } set { itemID = value; RecalcStatBonuses(); } }
        public int SpellID { get { return spellID; } set { spellID = value; } }
        public int ShieldID { get { return shieldID; } set { shieldID = value; RecalcStatBonuses(); } }
        public int WeaponID { get { return weaponID; } set { weaponID = value; RecalcStatBonuses(); } }
        public int ArmorID { get { return armorID; } set { armorID = value; RecalcStatBonuses(); } }
        public Accessory EquippedAccessory 
        { 
            get 
            { 
                // IDs of 0 or less mean no accessory. The as cast yields null if the listed item
                // is not an Accessory.
                if (AccessoryID > 0)
                    return GaltaVikGame.ItemList[AccessoryID] as Accessory;
                return null;
            } 
        }
        public Spell EquippedSpell
        {
            get
            {
                // SpellID of 0 or less means no spell is equipped.
                if (SpellID > 0)
                    return GaltaVikGame.SpellList[SpellID];
                else return null;
            }
        }
        public Weapon EquippedWeapon
        {
            get
            {
                return GaltaVikGame.ItemList[WeaponID] as Weapon;
            }
        }
        public Shield EquippedShield
        {
            get
            {
                // The field is checked, not the property; both hold the same value.
                if (shieldID <= 0)
                    return null;
                return GaltaVikGame.ItemList[ShieldID] as Shield;
            }
        }
        public Armor EquippedArmor
        {
            get
            {
                return GaltaVikGame.ItemList[ArmorID] as Armor;
            }
        }

        public int Strength { get { return stats.Strength;} set { stats.Strength = value; } }
        public int BaseIntelligence { get { return stats.Intelligence; } }
        /// <summary>
        /// The percentage modifier is applied to the base value and truncated: base 20 with a 25%
        /// INT bonus gives 20 + (int)(0.25 × 20) = 25. Vitality below works the same way.
        /// </summary>
        public int Intelligence { get { return stats.Intelligence + (int)(statModifiers.Intelligence * stats.Intelligence); } set { stats.Intelligence = value; } }
        /// <summary>
        /// Rounds up a 40/60 blend of Intelligence and Level: Intelligence 10 at level 5 gives
        /// ceil(4 + 3) = 7.
        /// </summary>
        public int MagicPower { get { return (int)Math.Ceiling(Intelligence * 0.4 + Level * 0.6f); } }
        public int Toughness { get { return stats.Toughness; } set { stats.Toughness = value; } }
        public int Vitality { get { return stats.Vitality + (int)(statModifiers.Vitality * stats.Vitality); } set { stats.Vitality = value; } }
        /// <summary>
        /// Base MaxMP 20 with Intelligence 10 gives 20 + (int)(5 + 5) = 30, then a 10% MP bonus
        /// adds Math.Round(3.0) = 3 for 33. Math.Round with no mode rounds exact halves to the even
        /// integer.
        /// </summary>
        public int MaxMP { get { int val = stats.MaxMP + (int)((Intelligence) * 0.5 + (Intelligence * Intelligence) * 0.05f); val += (int)Math.Round(statModifiers.MP * val, 0); return val; } }
        /// <summary>
        /// Vitality 10 adds (int)(100 × 0.15) = 15, so base 40 becomes 55 before the HP percentage
        /// is added on top.
        /// </summary>
        public int MaxHP { get { int val = stats.MaxHP + (int)(Vitality*Vitality*0.15f); val += (int)Math.Round(statModifiers.HP * val, 0); return val; } }
        /// <summary>
        /// Length of a shield block in ms, used to start shieldTimer.
        /// </summary>
        protected float damageRecoveryTime = 250;
        /// <summary>
        /// Both getters clamp the stored value down to the current maximum when read, so removing a
        /// max-raising accessory trims HP or MP on the next read. The setters store without
        /// clamping.
        /// </summary>
        public int HP { get { if (stats.HP > MaxHP) stats.HP = MaxHP; return stats.HP; } set { stats.HP = value; } }
        public int MP { get { if (stats.MP > MaxMP) stats.MP = MaxMP; return stats.MP; } set { stats.MP = value; } }
        public int Level { get { return stats.Level; } set { stats.Level = value; } }
        public int Experience { get { return stats.Experience; } set { stats.Experience = value; } }
        public int NextLevelExperience { get { return stats.NextLevelExperience; } set { stats.NextLevelExperience = value; } }
        /// <summary>
        /// Strength 4 at level 2 gives ceil(3 + 0.5) = 4; a weapon with Value 5 brings it to 9; a
        /// 10% ATK bonus adds Math.Round(0.9) = 1 for 10.
        /// </summary>
        public int Attack { get { int val = (int)Math.Ceiling(Strength * 0.75 + Level * 0.25f); if (WeaponID > 0) val += GaltaVikGame.ItemList[WeaponID].Value; val += (int)Math.Round(statModifiers.Attack * val, 0); return val; } }
        /// <summary>
        /// Same pattern with Toughness and Level weighted 0.6 and 0.4, plus the Value of armor and
        /// shield when their IDs are positive, then the DEF percentage of that total.
        /// </summary>
        public int Defense { get { int val = (int)Math.Ceiling(Toughness * 0.6 + Level * 0.4f); if (ArmorID > 0) val += EquippedArmor.Value; if (ShieldID > 0) val += EquippedShield.Value; val += (int)Math.Round(statModifiers.Defense * val, 0); return val; } }
        public List<Projectile> Projectiles { get { return projectiles; } }
        protected List<Projectile> projectiles = new List<Projectile>();
        public int ChargeLevel { 
            get { 
                // Levels 0 to 6 take 100 ms each; past that each takes 500. At 350 ms the level is
                // 3. At 700 the first step gives 7, rewritten as 6 + (100 / 500 → 0) = 6. At 1100
                // it gives 6 + 1 = 7, and from 1600 on the result is capped at 8.
                int lvl = (int)Math.Floor(this.chargeTimer / chargeUnitTime);
                if (lvl > 6) lvl = 6 + (int)((chargeTimer - 600) / (chargeUnitTime*5));
                lvl = Math.Min(lvl, maxChargeLevel);
                return lvl; 
            } 
        }
        
        protected int maxChargeLevel = 8;

        /// <summary>
        /// Gates updating, positioning and drawing of the SpriteEffect.
        /// </summary>
        protected Timer effectTimer = new Timer();
        protected Timer takingDamageTimer = new Timer();
        /// <summary>
        /// Runs while a block is in effect: TakeDamage zeroes damage while it runs, and
        /// UpdateSpriteSheet and Draw show the shield frames.
        /// </summary>
        protected Timer shieldTimer = new Timer();
        /// <summary>
        /// Each SetStatusText restarts it for 500 ms. It is updated even when dead, so the last
        /// number finishes its rise.
        /// </summary>
        protected Timer statusTextTimer = new Timer();

        public bool Shielding { get { return shieldTimer.Running; } }

        #endregion

        #region PlayerStateAttributes
        protected bool moveEnabled = true;
        /// <summary>
        /// Fractions rebuilt from scratch by RecalcStatBonuses from the accessory's percentage
        /// bonuses; a bonus of 10 becomes 0.1.
        /// </summary>
        protected StatModifiers statModifiers = new StatModifiers();
        /// <summary>
        /// Dashing multiplies desiredMovement by this. Before friction blending, Update divides the
        /// previous frame's movement by it so both vectors are at walking scale.
        /// </summary>
        protected float dashSpeed = 1.5f;
        /// <summary>
        /// Set true when a charge of level 6 or more is released, so the projectiles carry the
        /// damage, and false again on an ordinary swing.
        /// </summary>
        protected bool weaponDamageDisabled = false;

        public int[][] ItemSlots { get { return itemSlots; } }
        public int[][] SpellSlots { get { return spellSlots; } }

        /// <summary>
        /// Twelve orbs reused for the whole charging animation; RespawnOrb re-aims any that report
        /// Dead.
        /// </summary>
        protected ChargeOrb[] chargeOrbs = new ChargeOrb[12];
        #endregion

        #region ConstructorAndInit
        public Player(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            // Starting position; LoadXML replaces it when a save is loaded.
            position = new Vector2(160, 20);

            stats = new Stats();

            itemSlots[0] = new int[MaxItemRows];
            itemSlots[1] = new int[MaxItemRows];
            spellSlots[0] = new int[MaxItemRows];
            spellSlots[1] = new int[MaxItemRows];

            ClearSlotPositions(itemSlots);
            ClearSlotPositions(spellSlots);

            // Starting inventory. Each call also gives the item the next free slot and may queue
            // its GivenEventID, since every count starts at 0.
            AddItemQuantity(400, 3);
            AddItemQuantity(1, 1);
            AddItemQuantity(100, 1);

            stats.Experience = 0;
            // Level-one stats come from LevelUps[0]; MP is a quarter of that HP, so HP 40 gives 10
            // MP. The first level-up threshold comes from LevelUps[1].
            stats.HP = GaltaVikGame.LevelUps[0].HP;
            stats.MaxHP = GaltaVikGame.LevelUps[0].HP;
            stats.MaxMP = GaltaVikGame.LevelUps[0].HP / 4;
            stats.MP = GaltaVikGame.LevelUps[0].HP / 4;
            stats.NextLevelExperience = GaltaVikGame.LevelUps[1].XP;
            stats.Speed = 2f;
            stats.Strength = 1;
            stats.Toughness = 1;
            stats.Vitality = 1;
            stats.Level = 1;
            stats.Intelligence = 1;
            // Starting equipment is written to the fields, so RecalcStatBonuses does not run here
            // and all modifiers stay at their initial zero.
            weaponID = 1;
            armorID = 100;
            accessoryID = 0;
            itemID = 400;

            // Orbs are created once here and reused for the life of the player.
            for (int i = 0; i < this.chargeOrbs.Length; i++)
            {
                chargeOrbs[i] = new ChargeOrb(fieldScreen);
            }
            effect = new SpriteEffect(fieldScreen);
        }

        /// <summary>
        /// Walks the spell grid forward from the current spell's cell in reading order: column 0,
        /// then column 1, then the next row, wrapping from past the last row to (0,0). It equips
        /// the first non-empty cell it finds. With spells at (0,0) and (1,3), from (0,0) it passes
        /// the empty cells and picks (1,3); from (1,3) it runs to row 50, wraps and lands on (0,0).
        /// A single spell loops back to itself.
        /// </summary>
        private void EquipNextSpell()
        {
            if (EquippedSpell == null)
                return;
            Point pos = this.GetSlotPosition(this.spellSlots, EquippedSpell.ID);

            do
            {
                pos.X++;
                if (pos.X > 1)
                {
                    pos.X = 0;
                    pos.Y++;
                }
                if (pos.Y >= Player.MaxItemRows)
                {
                    pos.Y = 0;
                    pos.X = 0;
                }

            }
            while (this.spellSlots[pos.X][pos.Y] == 0);
            this.SpellID = this.spellSlots[pos.X][pos.Y];
        }

        /// <summary>
        /// Mirror of EquipNextSpell: steps from column 1 to column 0, and from column 0 to column 1
        /// of the row above. From row 0 it wraps to (1, MaxItemRows - 1), stopping at the first
        /// non-empty cell.
        /// </summary>
        private void EquipPrevSpell()
        {
            if (EquippedSpell == null)
                return;
            Point pos = this.GetSlotPosition(this.spellSlots, EquippedSpell.ID);

            do
            {
                pos.X--;
                if (pos.X < 0)
                {
                    pos.X = 1;
                    pos.Y--;
                }
                if (pos.Y < 0)
                {
                    pos.Y = Player.MaxItemRows - 1;
                    pos.X = 1;
                }

            }
            while (this.spellSlots[pos.X][pos.Y] == 0);
            this.SpellID = this.spellSlots[pos.X][pos.Y];
        }

        /// <summary>
        /// A slot is given only if the ID is not already in the spell grid. The ID is appended to
        /// spellsLearned on every call, and when that list has exactly one entry the spell is
        /// equipped by writing the field directly.
        /// </summary>
        public void GiveSpell(int spellID)
        {
            Point slot = GetSlotPosition(spellSlots, spellID);
            if (slot.X == -1)
            {
                slot = GetNextFreeSlotPosition(spellSlots);
                this.spellSlots[slot.X][slot.Y] = spellID;
            }
            spellsLearned.Add(spellID);
            if (spellsLearned.Count == 1)
                this.spellID = spellID;
        }

        /// <summary>
        /// IDs never added count as 0.
        /// </summary>
        public int GetItemQuantity(int itemID)
        {
            if (itemQuantity.ContainsKey(itemID))
                return itemQuantity[itemID];
            return 0;
        }

        /// <summary>
        /// Scans row by row, column 0 before column 1, and returns the first cell holding itemID,
        /// or (-1,-1) when none does. Passing 0 finds the first empty cell, the same as
        /// GetNextFreeSlotPosition.
        /// </summary>
        public Point GetSlotPosition(int[][]slots, int itemID)
        {
            for (int y = 0; y < MaxItemRows; y++)
            {
                for (int x = 0; x < 2; x++)
                {
                    if (slots[x][y] == itemID)
                    {
                        return new Point(x, y);
                    }
                }
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Same scan order as GetSlotPosition; (-1,-1) means all 2 × MaxItemRows cells are filled.
        /// </summary>
        public Point GetNextFreeSlotPosition(int[][] slots)
        {
            for (int y = 0; y < MaxItemRows; y++)
            {
                for (int x = 0; x < 2; x++)
                {
                    if (slots[x][y] == 0)
                    {
                        return new Point(x, y);
                    }
                }
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Sets every cell to 0, the empty marker used by all slot scans.
        /// </summary>
        public void ClearSlotPositions(int[][] slots)
        {
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < MaxItemRows; y++)
                {
                    slots[x][y] = 0;
                }
            }

        }

        /// <summary>
        /// Overwrites the count with no 0..99 clamp and no GivenEventID check, then gives the item
        /// a slot if it has none. A count of 0 still keeps the slot.
        /// </summary>
        public void SetItemQuantity(int itemID, int quantity)
        {
            itemQuantity[itemID] = quantity;
            Point slot = GetSlotPosition(itemSlots, itemID);
            if (slot.X == -1)
            {
                slot = GetNextFreeSlotPosition(itemSlots);
                this.itemSlots[slot.X][slot.Y] = itemID;
            }
        }

        public void AddItemQuantity(int itemID, int quantity)
        {
            // This check runs before the count changes, so an item's GivenEventID is queued only
            // when it goes from none held to some.
            if (GaltaVikGame.ItemList[itemID].GivenEventID > 0 && GetItemQuantity(itemID) == 0)
                this.FieldScreen.GaltaVikGame.QueueEvent(GaltaVikGame.ItemList[itemID].GivenEventID);

            if (itemQuantity.ContainsKey(itemID))
            {
                itemQuantity[itemID] += quantity;
            }
            else
            {
                itemQuantity[itemID] = quantity;
            }
            // Clamps to 0..99: 98 plus 5 gives 99, and 2 minus 5 gives 0.
            itemQuantity[itemID] = Math.Min(Math.Max(itemQuantity[itemID], 0), 99);

            // A slot is found or allocated first. If the count ended at 0, the slot is emptied
            // again, including one just allocated for an item added with a non-positive quantity.
            Point slot = GetSlotPosition(itemSlots, itemID);
            if (slot.X == -1)
            {
                slot = GetNextFreeSlotPosition(itemSlots);
                this.itemSlots[slot.X][slot.Y] = itemID;
            }
            if ((itemQuantity[itemID] <= 0) && slot.X > -1)
            {
                this.ItemSlots[slot.X][slot.Y] = 0;
            }


        }
        #endregion

        #region CharacterState
        /// <summary>
        /// Pose frames in column 6: face down uses row 0 and kneel row 2. The next
        /// UpdateSpriteSheet call overwrites both.
        /// </summary>
        public void PutFaceDown()
        {
            spriteSheetX = 6 * spriteWidth;
            spriteSheetY = 0;
        }

        public void Kneel()
        {
            spriteSheetX = 6 * spriteWidth;
            spriteSheetY = spriteHeight * 2;
        }

        /// <summary>
        /// Column 1, row 0: the standing frame facing down. StandKeepDirection below changes only
        /// the column, so it keeps the current facing row.
        /// </summary>
        public void Stand()
        {
            spriteSheetX = SpriteWidth;
            spriteSheetY = 0;
        }

        public void StandKeepDirection()
        {
            spriteSheetX = SpriteWidth;
        }

        public override void LoadContent()
        {
            shadow = FieldScreen.Content.Load<Texture2D>("HumanoidShadow1");
            magicSheet = this.FieldScreen.Content.Load<Texture2D>("MagicSheet1");
            spellSpriteSheet = new SpriteSheet(magicSheet, 32, 32);
            unarmoredSheet = FieldScreen.Content.Load<Texture2D>("prisonGalvis_NoShadow");
            armoredSheet = FieldScreen.Content.Load<Texture2D>("EnemySprites//galvis_noShadow");
            demonSheet = FieldScreen.Content.Load<Texture2D>("demonGalvis");
            itemIcons = FieldScreen.Content.Load<Texture2D>("Menu//ItemIcons");
            spellIcons = FieldScreen.Content.Load<Texture2D>("Menu//SpellIcons");
            shieldSheet = FieldScreen.Content.Load<Texture2D>("shieldSheet");

            // Collision pixel data always comes from unarmoredSheet, even when Draw shows the
            // armored or demon sheet.
            spriteCollisionSheet = new Color[unarmoredSheet.Width * unarmoredSheet.Height];
            unarmoredSheet.GetData<Color>(spriteCollisionSheet);

            base.LoadContent();
        }

        /// <summary>
        /// Rebuilds statModifiers from zero so bonuses never stack across equipment changes. Each
        /// accessory StatBonus Value is a percentage added as Value / 100, and bonuses for stats
        /// not listed are ignored. It also zeroes the attack and charge timers, which cancels any
        /// swing or charge in progress, and refreshes the stat screen.
        /// </summary>
        public void RecalcStatBonuses()
        {
            attackTimer = 0;
            chargeTimer = 0;
            statModifiers.Vitality = 0;
            statModifiers.Attack = 0;
            statModifiers.Intelligence = 0;
            statModifiers.Defense = 0;
            statModifiers.HP = 0;
            statModifiers.MP = 0;
            if (accessoryID > 0 && EquippedAccessory.StatBonuses != null)
            {
                foreach (StatBonus bonus in EquippedAccessory.StatBonuses)
                {
                    if (bonus.Stat == StatTypes.ATK)
                        statModifiers.Attack += bonus.Value / 100d;
                    else if (bonus.Stat == StatTypes.DEF)
                        statModifiers.Defense += bonus.Value / 100d;
                    else if (bonus.Stat == StatTypes.VIT)
                        statModifiers.Vitality += bonus.Value / 100d;
                    else if (bonus.Stat == StatTypes.INT)
                        statModifiers.Intelligence += bonus.Value / 100d;
                    else if (bonus.Stat == StatTypes.HP)
                        statModifiers.HP += bonus.Value / 100d;
                    else if (bonus.Stat == StatTypes.MP)
                        statModifiers.MP += bonus.Value / 100d;
                }
            }
            FieldScreen.GaltaVikGame.UpdateStatScreen(this);

        }

        /// <summary>
        /// Ordinary hit: defense, difficulty scaling and shield blocks apply, with a 1250 ms
        /// recovery timer.
        /// </summary>
        public bool TakeDamage(int damage, Vector2 attackPosition, float pushDistance = 0)
        {
            return TakeDamage(damage, attackPosition, pushDistance, true, 1250);
        }

        /// <summary>
        /// Returns whether the final damage was positive. This does not say whether HP dropped,
        /// since HP is left alone while an earlier hit's recovery timer is running.
        /// </summary>
        public bool TakeDamage(int damage, Vector2 attackPosition, float pushDistance, bool defend, int recoveryLength)
        {
            if (defend)
            {
                // Only defended hits are scaled: difficulty 1 multiplies by 0.75 and 3 by 1.5,
                // truncated, so 10 becomes 7 or 15.
                if (GaltaVikGame.Settings.Difficulty == 1)
                {
                    damage = (int)(damage*0.75f);
                }
                else if (GaltaVikGame.Settings.Difficulty == 3)
                {
                    damage = (int)(damage*1.5f);
                }
            }
            if (currentStateType == AvatarStateType.Dead ||
                currentStateType == AvatarStateType.Dying)
                return false;

            // Defense can bring damage down to 0 but never below.
            if (defend)
                damage = Math.Max(damage - Stats.CalcDefenseAmount(this.Defense), 0);

            // A 10% roll with shield 207, or with item 109 selected, turns the hit into healing
            // capped at missing HP. Damage 8 at 45/50 HP becomes -5; at full HP it becomes 0.
            if (this.shieldID == 207 && GaltaVikGame.Random.NextDouble() < 0.1)
            {
                damage = -Math.Min((this.MaxHP - this.HP), damage);
            }
            else if (this.itemID == 109 && GaltaVikGame.Random.NextDouble() < 0.1)
            {
                damage = -Math.Min((this.MaxHP - this.HP), damage);
            }

            // While recovering from an earlier hit, the timer, state and HP are left as they are;
            // the sound and status text below still play.
            if (!takingDamageTimer.Running)
            {
                if (recoveryLength > 0)
                    takingDamageTimer.Play(recoveryLength);
                // Block chance in percent equals the shield's Value: Next(100) gives 0 to 99, so
                // Value 25 blocks 25 of every 100 rolls. Only defended hits can be blocked.
                if (EquippedShield != null && GaltaVikGame.Random.Next(100) < EquippedShield.Value)
                {
                    if (defend)
                    {
                        this.shieldTimer.Play(damageRecoveryTime);
                        damage = 0;
                        GaltaVikGame.PlaySFX("PlayerShielded");
                        shieldSpriteSheetY = (this.ShieldID - 200) * spriteHeight;
                    }
                }

                // Catches both a block started just above and one still running from an earlier
                // hit.
                if (this.Shielding)
                {
                    GaltaVikGame.PlaySFX("PlayerShielded");
                    damage = 0;
                }
                // Negative damage from the healing roll raises HP here.
                this.stats.HP -= damage;

                // With a push, the player enters knock-back. If an ailment state is active and
                // nothing is stored yet, it is saved in preDamageStateType; HealStatus can clear
                // it, and ApplyAilment refuses new ailments while it is set. Without a push, a hit
                // only ends a stun.
                if (currentStateType != AvatarStateType.Dead && currentStateType != AvatarStateType.Dying && pushDistance > 0)
                {
                    if (preDamageStateType == AvatarStateType.Default)
                        preDamageStateType = currentStateType;
                    this.currentStateType = AvatarStateType.TakingDamage;
                    ((TakingDamageState)this.CurrentState).RecoveryTime = 250f;
                    ((TakingDamageState)this.CurrentState).PushDirection = GetAttackedPushDirection(attackPosition);
                    ((TakingDamageState)this.CurrentState).BeginState();
                }
                else if (currentStateType == AvatarStateType.Stunned)
                    CurrentState.EndState();
            }
            // Zero or negative damage plays the shielded sound.
            if (damage > 0)
                GaltaVikGame.PlaySFX("PlayerHit");
            else
                GaltaVikGame.PlaySFX("PlayerShielded");
            // Healing shows as a yellow positive number; damage, including 0, shows in tomato.
            if (damage < 0)
            {
                stringBuilder.Set("");
                stringBuilder.Append(-damage);
                SetStatusText(stringBuilder.ToString(), Color.Yellow);
            }
            else
            {
                stringBuilder.Set("");
                stringBuilder.Append(damage);
                SetStatusText(stringBuilder.ToString(), Color.Tomato);
            }

            // Death is skipped in debug mode. The equipped spell is ended with it.
            if (this.HP <= 0 && !FieldScreen.GaltaVikGame.DebugMode)
            {
                this.currentStateType = AvatarStateType.Dead;
                this.FieldScreen.PlayerDeath();
                if (spellID > 0)
                    EquippedSpell.EndSpell();
            }
            return damage > 0;
        }

        private SpriteEffect effect;

        private GarbageFreeStringBuilder stringBuilder = new GarbageFreeStringBuilder();

        /// <summary>
        /// Replaces any text still showing and restarts its 500 ms rise.
        /// </summary>
        public void SetStatusText(string text, Color color)
        {
            statusText = text;
            statusTextTimer.Play(500);
            statusTextColor = color;
        }

        protected Color statusTextColor;

        #region Projectiles

        /// <summary>
        /// Pool lookup: returns the first disabled projectile, or creates, loads and keeps a new
        /// one. The list grows as needed until Unload clears it, and the caller configures and arms
        /// what it gets back.
        /// </summary>
        public Projectile GetNextProjectile()
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (!projectiles[i].Enabled)
                {
                    return projectiles[i];
                }
            }
            Projectile proj = new Projectile(this.FieldScreen);
            proj.Initialize();
            proj.LoadContent();
            projectiles.Add(proj);
            return proj;
        }
        #endregion

        /// <summary>
        /// Casts on the player and then subtracts the cost, with no MP check in this method.
        /// </summary>
        public void CastSpellFromMenu(int castSpellID)
        {
            Spell castSpell = GaltaVikGame.SpellList[castSpellID];
            CastSpellOnSelf(castSpell, true, null);
            this.MP -= GaltaVikGame.SpellList[castSpellID].Cost;
        }

        /// <summary>
        /// Spells whose Target is "ENEMY" start from the player with MagicPower; everything else
        /// goes through CastSpellOnSelf. The MP cost is paid when the cast fires, not when casting
        /// begins.
        /// </summary>
        protected void CastEquipedSpell(GameTime gameTime)
        {
            Vector2 fireballPos = this.position;
            fireballPos.X += spriteWidth / 2 - 32;
            fireballPos.Y += spriteHeight / 2 - 32;
            Spell equipedSpell = GaltaVikGame.SpellList[SpellID];
            if (equipedSpell.Target == "ENEMY")
                equipedSpell.BeginSpell(this.MagicPower, this, Vector2.Zero, gameTime);
            else
                CastSpellOnSelf(equipedSpell, false, gameTime);

            this.MP -= GaltaVikGame.SpellList[SpellID].Cost;
        }

        /// <summary>
        /// Only Heal, Cure and Warp types do anything here. From the menu, Heal and Cure begin and
        /// end at once and play their sound; from the field they are left running for UpdateSpell.
        /// Warp opens the warp screen. Where warping is disabled, it instead closes the use screen
        /// (when cast from the menu) and shows a dialog.
        /// </summary>
        protected void CastSpellOnSelf(Spell spell, bool castFromMenu, GameTime gameTime)
        {   

            switch (spell.Type)
            {
                case "Heal":
                case "Cure":
                    spell.BeginSpell(this.MagicPower, this, Vector2.Zero, gameTime);
                    if (castFromMenu)
                    {
                        spell.EndSpell();
                        spell.PlaySoundEffect();
                    }

                    break;
                case "Warp":
                    if (!FieldScreen.WarpEnabled)
                    {
                        if (castFromMenu)
                        {
                            FieldScreen.GaltaVikGame.CloseUseScreen();
                        }
                        FieldScreen.ShowDialog("A mysterious force prevents you from warping here...");
                    }
                    else
                        FieldScreen.GaltaVikGame.ShowWarpScreen(this);
                    break;
            }            
        }

        /// <summary>
        /// Takes a projectile from the pool, aims it the way the player faces and arms it. Vertical
        /// shots end with a Direction of length 0.75 × 6 = 4.5 and horizontal ones 6. Row 0 of the
        /// weapon's projectile sheet holds vertical frames and row 1 horizontal ones; Up flips
        /// vertically and Left horizontally.
        /// </summary>
        public void CreateProjectile(Vector2 startPosition, Vector2 moveDirection, AvatarDirection direction)
        {
            Projectile proj = GetNextProjectile();
            proj.SpriteSheet = EquippedWeapon.ProjectileSpriteSheet;
            proj.Position = startPosition;
            proj.RotationEffect = SpriteEffects.None;
            proj.AnimFrames = 3;
            proj.AnimLength = 500;
            proj.SpriteSheetX = 0;
            proj.SpriteSheetY = 0;
            proj.Flicker = true;
            proj.Element = EquippedWeapon.Element;

            if (direction == AvatarDirection.Up)
            {
                proj.Direction = new Vector2(0, -0.75f);
                proj.RotationEffect = SpriteEffects.FlipVertically;
            }
            else if (direction == AvatarDirection.Down)
            {
                proj.Direction = new Vector2(0, 0.75f);
            }
            else if (direction == AvatarDirection.Right)
            {
                proj.Direction = new Vector2(1, 0f);
                proj.SpriteSheetY = EquippedWeapon.ProjectileSpriteSheet.SpriteHeight;
            }
            else if (direction == AvatarDirection.Left)
            {
                proj.Direction = new Vector2(-1, 0f);
                proj.RotationEffect = SpriteEffects.FlipHorizontally;
                proj.SpriteSheetY = EquippedWeapon.ProjectileSpriteSheet.SpriteHeight;
            }

            proj.Direction *= 6;

            // Levels 7 and 8 deal three times the physical damage and use frames two rows further
            // down; lower levels deal twice the damage.
            if (this.ChargeLevel >= 7)
            {
                proj.Attack = new Attack(Stats.CalcPhysicalDamage(this.Attack) * 3, Vector2.Zero, EquippedWeapon.Element, DamageType.Phyicical);
                proj.SpriteSheetY += EquippedWeapon.ProjectileSpriteSheet.SpriteHeight * 2;
            }
            else
            {
                proj.Attack = new Attack(Stats.CalcPhysicalDamage(this.Attack) * 2, Vector2.Zero, EquippedWeapon.Element, DamageType.Phyicical);
            }
            // The attack is read out, given a push of length 2 along the flight direction, and
            // assigned back so the change is stored on the projectile.
            Attack attack = proj.Attack;
            Vector2 pushDirection = proj.Direction;
            pushDirection.Normalize();
            pushDirection *= 2;
            attack.PushDirection = pushDirection;
            proj.Attack = attack;
            
            proj.Arm();
        }

        /// <summary>
        /// Resets action state: disables every projectile, clears the attack, cast and jump, shows
        /// the standing column at full opacity, and ends a running spell. On maps where attacking
        /// is disabled the charge timer is cleared too.
        /// </summary>
        public void ClearState()
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Enabled = false;
            }
            attackTimer = 0;
            castingTimer.Stop();
            jumpTimer.Stop();
            jumpOffset = 0; 
            spriteSheetX = SpriteWidth;
            opacity = 1;
            if (this.EquippedSpell != null && this.EquippedSpell.Running)
            {
                this.EquippedSpell.EndSpell();
            }
            if (this.FieldScreen.Map != null && this.FieldScreen.Map.AttackDisabled)
            {
                chargeTimer = 0;
                attackTimer = 0;
            }
        }

        /// <summary>
        /// Once dying or dead, no further state change is accepted. Each accepted change records in
        /// GameLog which poison is active, or None for any other state.
        /// </summary>
        public override void ChangeState(AvatarStateType newStateType)
        {
            if (this.currentStateType == AvatarStateType.Dying ||
                this.currentStateType == AvatarStateType.Dead)
                return;

            {
                if (newStateType == AvatarStateType.Poisoned)
                    GaltaVikGame.GameLog.AilmentType = AilmentType.Poison;
                else if (newStateType == AvatarStateType.Poisoned2)
                    GaltaVikGame.GameLog.AilmentType = AilmentType.Poison2;
                else
                    GaltaVikGame.GameLog.AilmentType = AilmentType.None;

                base.ChangeState(newStateType);
            }
        }

        /// <summary>
        /// Ignored while dying or dead, and while preDamageStateType holds anything other than
        /// Default. Each ailment is applied only if the player is not already in that state and
        /// shield 205 is not equipped. Frozen is also blocked by shield 203 and Burning by shield
        /// 204.
        /// </summary>
        public void ApplyAilment(AilmentType type)
        {
            if (type == AilmentType.None)
                return;

            if (this.currentStateType == AvatarStateType.Dead ||
                this.currentStateType == AvatarStateType.Dying ||
                preDamageStateType != AvatarStateType.Default)
                return;

            // Petrify also cancels the swing, the charge and any jump in progress.
            if (type == AilmentType.Petrify && (currentStateType != AvatarStateType.Petrified) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Petrified);
                attackTimer = 0;
                chargeTimer = 0;
                jumpTimer.Stop();
                jumpOffset = 0;
                return;
            }
            else if (type == AilmentType.Slow && (currentStateType != AvatarStateType.Slow) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Slow);
                return;
            }
            else if (type == AilmentType.Poison && (currentStateType != AvatarStateType.Poisoned ) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Poisoned);
                return;
            }
            else if (type == AilmentType.Dark && (currentStateType != AvatarStateType.Dark) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Dark);
                return;
            }
            else if (type == AilmentType.Frozen && (currentStateType != AvatarStateType.Frozen) && !AilmentImmunity && this.shieldID != 203)
            {
                this.ChangeState(AvatarStateType.Frozen);
                return;
            }
            else if (type == AilmentType.Stun && (currentStateType != AvatarStateType.Stunned) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Stunned);
                return;
            }
            else if (type == AilmentType.Poison2 && (currentStateType != AvatarStateType.Poisoned2) && !AilmentImmunity)
            {
                this.ChangeState(AvatarStateType.Poisoned2);
                return;
            }
            else if (type == AilmentType.Burning && (currentStateType != AvatarStateType.Burning) && !AilmentImmunity && this.shieldID != 204)
            {
                this.ChangeState(AvatarStateType.Burning);
            }
        }


        /// <summary>
        /// Runs on each attack press with charging allowed, so the orbs start from fresh random
        /// positions.
        /// </summary>
        protected void InitializeChargeOrbs()
        {
            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                RespawnOrb(chargeOrbs[i]);
            }
        }

        protected void RespawnOrb(ChargeOrb orb)
        {
            // Random x in [-1, 1) and y in [-1, 0.25), normalized, so most orbs start above the
            // player (negative y).
            Vector2 direction = new Vector2(-1 + 2 * (float)GaltaVikGame.Random.NextDouble(), -1 + 1.25f * (float)GaltaVikGame.Random.NextDouble());
            direction.Normalize();
            Vector2 halfDir = direction;
            // Below level 6, orbs start 200 to 249 units out with Direction a quarter of the unit
            // vector and flicker on. From level 6, they start 35 to 59 out with Direction 0.09 and
            // no flicker.
            if (ChargeLevel < 6)
            {

                direction *= 200 + GaltaVikGame.Random.Next() % 50;
                halfDir *= 0.25f;
                orb.OrbSize = 1;
                orb.Flicker = true;
            }
            else
            {
                direction *= 35 + GaltaVikGame.Random.Next() % 25;
                halfDir *= 0.09f;
                orb.Flicker = false;

                // Level 7 and up picks size 1 or 2 at even odds, and level 8 adds one more size
                // and scales Direction by 1.25. At exactly level 6 the size is left as it was.
                if (ChargeLevel >= 7)
                {
                    if (GaltaVikGame.Random.NextDouble() < 0.5)
                        orb.OrbSize = 2;
                    else
                        orb.OrbSize = 1;
                }
                if (ChargeLevel == 8)
                {
                    orb.OrbSize += 1;
                    halfDir *= 1.25f;
                }
            }
            orb.Dead = false;
            orb.TargetOffset = direction;
            orb.Direction = halfDir;
            orb.SpriteSheet = EquippedWeapon.ChargeOrbTexture;
            
        }

        /// <summary>
        /// Advances enabled projectiles and disables any that leave the view so the pool can reuse
        /// them. Orbs are updated only while charging, and dead ones are respawned at the current
        /// charge level, so they draw in closer once level 6 is reached.
        /// </summary>
        public void UpdateProjectiles(GameTime gameTime)
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Enabled)
                {
                    projectiles[i].Update(gameTime);
                    if (!projectiles[i].InView)
                    {
                        projectiles[i].Enabled = false;
                    }
                }
            }
            if (chargeTimer > 0)
            {
                for (int i = 0; i < chargeOrbs.Length; i++)
                {
                    if (chargeOrbs[i].Dead)
                        RespawnOrb(chargeOrbs[i]);
                    
                    chargeOrbs[i].Update(gameTime);
                }
            }

        }

        #endregion

        #region Update
        /// <summary>
        /// Order within a frame: timers and state, spell cycling, input to movement, floor effects,
        /// attack, charge, item, spell and jump input, dash scaling, collision, sprite frames,
        /// regeneration, and finally base.Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            statusTextTimer.Update(gameTime);
            // While dying or dead, nothing past the status text updates, not even base.Update.
            if (Dead)
                return;
            // Recovery flicker follows the game's global flicker flag, and opacity is restored to
            // 1 on the frame the timer ends.
            if (takingDamageTimer.Running)
            {
                takingDamageTimer.Update(gameTime);
                if (FieldScreen.GaltaVikGame.FlickerOn)
                    opacity = 1f;
                else
                    opacity = 0;
                if (!takingDamageTimer.Running)
                    opacity = 1f;
            }
            else if (currentStateType == AvatarStateType.Default)
            {
                if (Invisible)
                    opacity = 0.5f;
                else
                    opacity = 1f;
            }
            if (shieldTimer.Running)
                shieldTimer.Update(gameTime);
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);
                // Getting knocked back mid-cast fires the spell at once instead of losing it.
                if (currentStateType == AvatarStateType.TakingDamage)
                {
                    if (IsCasting)
                    {
                        castingTimer.Stop();
                        this.CastEquipedSpell(gameTime);
                    }
                }
                else if (currentStateType == AvatarStateType.Stunned)
                {
                    // Holds the stunned pose, column 6 row 2, each frame.
                    spriteSheetX = 6 * SpriteWidth;
                    spriteSheetY = 2 * SpriteHeight;
                }
                // States that forbid movement end the frame here; only the running spell keeps
                // updating, so regeneration, map marking and base.Update are skipped. moveEnabled
                // false does the same just below.
                if (CurrentState != null && !CurrentState.AllowMovement)
                {
                    UpdateSpell(gameTime);
                    return;
                }
            }


            if (!moveEnabled)
            {
                UpdateSpell(gameTime);
                return;
            }
            if (effectTimer.Running)
            {
                effectTimer.Update(gameTime);
                effect.Update(gameTime);
                Vector2 pos = position;
                pos.X -= spriteWidth / 2;
                pos.Y -= spriteHeight / 2;
                effect.Position = pos;
            }
            // When the casting timer completes and the spell is not already running, the cast
            // fires and its cost is paid.
            if (IsCasting)
            {
                castingTimer.Update(gameTime);
                if (castingTimer.Complete && !EquippedSpell.Running)
                {
                    CastEquipedSpell(gameTime);
                } 

            }
            else if (EquippedSpell != null && !EquippedSpell.Running) 
            {
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.EquipNextSpellButton) ||
                    InputManager.KeyJustPressed(GaltaVikGame.Settings.EquipNextSpellKeys))
                {
                    this.EquipNextSpell();
                }
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.EquipPrevSpellButton) ||
                    InputManager.KeyJustPressed(GaltaVikGame.Settings.EquipPrevSpellKeys))
                {
                    this.EquipPrevSpell();
                }
            }


            Vector2 previousMovement = this.desiredMovement;
            this.desiredMovement = Vector2.Zero;

            // Last frame's velocity included the dash boost, so dividing by dashSpeed undoes it
            // before friction blending: 3 becomes 2 with dashSpeed 1.5.
            if (InputManager.KeyboardKeysHeld(GaltaVikGame.Settings.DashKeys) || InputManager.ButtonHeld(GaltaVikGame.Settings.DashButton))
            {
                if (GetItemQuantity(506) > 0 || this.FieldScreen.GaltaVikGame.DebugMode)
                {
                    previousMovement /= dashSpeed;
                }
            }


            if (!IsCasting)
            {
                // Each axis is set on its own to ±MaxSpeed. Right wins over Left and Up over Down
                // when both are held.
                if (InputManager.InputDirectionDown(InputDirection.Right))
                {
                    desiredMovement.X = MaxSpeed;
                }
                else if (InputManager.InputDirectionDown(InputDirection.Left))
                {
                    desiredMovement.X = -MaxSpeed;
                }

                if (InputManager.InputDirectionDown(InputDirection.Up))
                {
                    desiredMovement.Y = -MaxSpeed;
                }
                else if (InputManager.InputDirectionDown(InputDirection.Down))
                {
                    desiredMovement.Y = MaxSpeed;
                }

                if (!Jumping)
                {
                    // Samples the tile under a point near the feet, at the sprite's horizontal
                    // center and one quarter of the sprite width above its bottom, for a Friction
                    // property.
                    string friction = this.FieldScreen.Map.WorldPositionPropertyValue(position + new Vector2(spriteWidth / 2, spriteHeight - spriteWidth / 4), "Friction");
                    if (friction != String.Empty)
                    {
                        // Any non-empty Friction value blends 4% toward the input each frame, so
                        // from (2,0) with no input the result is (1.92,0). With no input,
                        // components under 1/3 snap to 0 so the slide ends.
                        Vector2 newDesired = Vector2.Lerp(previousMovement, this.desiredMovement, 0.04f);
                        if (desiredMovement.LengthSquared() == 0)
                        {
                            if (Math.Abs(newDesired.X) < (1.0 / 3))
                                newDesired.X = 0;
                            if (Math.Abs(newDesired.Y) < (1.0 / 3))
                                newDesired.Y = 0;
                        }
                        desiredMovement = newDesired;
                    }
                    else
                    {
                        // Floor damage is checked only on tiles without Friction and not while
                        // already taking damage. It is undefended, pushes nothing and starts a
                        // 1250 ms recovery.
                        int damage = this.FieldScreen.Map.WorldPositionDamage(position + new Vector2(spriteWidth / 2, spriteHeight - spriteWidth / 4));
                        if (!TakingDamage && damage > 0)
                        {
                            this.TakeDamage(damage, this.position, 0, false, 1250);
                        }
                    }
                }
                // The sound plays only on the frame the player first touches a save point.
                if (!wasOnSavePoint && TouchingSavePoint)
                {
                    GaltaVikGame.PlaySFX("SavePoint");
                }
                wasOnSavePoint = TouchingSavePoint;

                // Heading follows input only when it is not near zero, so facing holds while idle.
                if (desiredMovement.LengthSquared() > 0.0001)
                {
                    heading = desiredMovement;
                    heading.Normalize();
                }
            }

            #region AttackAndCooldown

            // Attack, item, spell and jump input are handled only on the ground; mid-jump only the
            // arc advances.
            if (!Jumping)
            {
                // Charge time builds only while standing still with charging allowed; moving
                // pauses it. With rapid charge the timer is set to 600 ms (level 6); otherwise
                // ChargeUp plays whenever a level at or above 6 is reached.
                if (chargeTimer > 0 && desiredMovement.Length() == 0 && this.ChargeEnabled)
                {
                    int preChargeLevel = ChargeLevel;
                    if (RapidChargeEnabled)
                        chargeTimer = 600;
                    else
                    {
                        chargeTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                        if (preChargeLevel < ChargeLevel)
                        {
                            if (ChargeLevel >= 6)
                                GaltaVikGame.SoundEffectManager.PlaySound("ChargeUp");
                        }
                    }

                }


                // Uses the selected item if at least one is held, and the result of Use picks the
                // success or Prohibited sound.
                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ItemButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ItemKeys))
                {
                    if (ItemID > 0)
                        if (itemQuantity[ItemID] > 0)
                            if (GaltaVikGame.ItemList[ItemID].Use(this))
                                GaltaVikGame.PlaySFX("ItemUsed");
                            else
                                GaltaVikGame.PlaySFX("Prohibited");
                        else
                            GaltaVikGame.PlaySFX("Prohibited");
                }

                if (!IsCasting)
                {
                    // Casting begins only with a spell equipped, attacks allowed on this map, MP
                    // at least the cost, and the spell not already running. Starting a cast
                    // cancels any swing or charge; the cost is paid when the cast fires.
                    if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.SpellButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.SpellKeys))
                    {
                        if (SpellID > 0 && !FieldScreen.Map.AttackDisabled)
                        {
                            if (GaltaVikGame.SpellList[SpellID].Cost <= MP)
                            {
                                if (!EquippedSpell.Running)
                                {
                                    StartCastingTimer();
                                    attackTimer = 0;
                                    chargeTimer = 0;
                                }

                            }
                            else
                                GaltaVikGame.PlaySFX("Prohibited");
                        }
                    }
                }



                if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.AttackButton) ||
                    InputManager.KeyJustPressed(GaltaVikGame.Settings.AttackKeys))
                {
                    // Examine gets first claim on the press, and anything it handles skips the
                    // attack. A door event alone does not, since Examine keeps going after doors.
                    // Otherwise the charge starts at 1 ms and a swing starts if none is running.
                    if (!Examine() && !this.FieldScreen.Map.AttackDisabled)
                    {
                        if (ChargeEnabled && !RapidChargeEnabled)
                            this.InitializeChargeOrbs();
                        chargeTimer = 1;
                        if (attackTimer == 0)
                            StartAttackTimer();
                    }
                }
                else if (InputManager.ButtonReleased(GaltaVikGame.Settings.AttackButton) && InputManager.KeyboardKeysUp(GaltaVikGame.Settings.AttackKeys) && chargeTimer > 0 && !FieldScreen.Map.AttackDisabled &&
                    (InputManager.MouseAttackButtonState == ButtonState.Released))
                {
                    // Below level 6 this is a normal swing: weapon contact damage is back on, and
                    // a running attack timer is raised to at least two thirds of
                    // AttackTimerLength.
                    if (ChargeLevel < 6)
                    {
                        weaponDamageDisabled = false;
                        if (attackTimer > 0)
                            attackTimer = Math.Max(((AttackTimerLength * 2f) / 3f), attackTimer);
                    }
                    else
                    {
                        // Level 6 and up fires a projectile and turns weapon contact damage off;
                        // level 8 plays a different sound and adds two side shots.
                        weaponDamageDisabled = true;
                        if (ChargeLevel >= 6)
                        {
                            this.CreateProjectile(position, desiredMovement, Direction);
                            if (ChargeLevel < 8)
                                GaltaVikGame.PlaySFX("ChargeReleased");
                            else
                                GaltaVikGame.PlaySFX("ChargeReleased2");
                        }

                        if (ChargeLevel == 8)
                        {
                            // Side shots start 12 units to either side of and 20 behind the facing
                            // direction; facing Up, that is (-12, 20) and (12, 20) from the
                            // player's position.
                            Vector2 offset1 = Vector2.Zero;
                            Vector2 offset2 = Vector2.Zero;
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

                            this.CreateProjectile(position + offset1, desiredMovement, Direction);
                            this.CreateProjectile(position + offset2, desiredMovement, Direction);
                        }
                        if (attackTimer == 0)
                            StartAttackTimer();
                    }
                    // Any release ends the charge, whatever level it reached.
                    chargeTimer = 0;
                }
                else if (attackTimer > 0)
                {
                    UpdateAttackTimer(gameTime);
                }
                // Jumping only starts when no swing is running; the start point is saved for a
                // stuck landing.
                if (attackTimer == 0 && this.JumpEnabled)
                {
                    if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.JumpButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.JumpKeys))
                    {
                        jumpStartPosition = this.position;
                        Jump();
                    }
                }

            }
            else
            {
                jumpTimer.Update(gameTime);
                if (!jumpTimer.Running)
                {
                    // A stuck landing returns the player to the jump start and deals 1 undefended
                    // damage with no recovery timer.
                    if (IsStuck())
                    {
                        GaltaVikGame.PlaySFX("PlayerHit");
                        Vector2 pos = this.position;
                        position = jumpStartPosition;
                        this.TakeDamage(1, pos, 0, false, 0);
                    }

                    jumpOffset = 0;
                }
                else if (jumpTimer.CounterPercent <= 0.5f)
                {
                    this.jumpOffset = (int)(jumpTimer.CounterPercent * 2 * JumpHeight);
                }
                else
                {
                    jumpOffset = (int)((1 - jumpTimer.CounterPercent) * 2 * JumpHeight);
                }
            }
            #endregion

            // Dashing needs item 506 or debug mode, and in debug it also turns off environment
            // collision. Without dash input, collision is always back on.
            if (InputManager.KeyboardKeysHeld(GaltaVikGame.Settings.DashKeys) || InputManager.ButtonHeld(GaltaVikGame.Settings.DashButton))
            {
                if (GetItemQuantity(506) > 0 || this.FieldScreen.GaltaVikGame.DebugMode)
                {
                    if (this.FieldScreen.GaltaVikGame.DebugMode)
                        this.environmentCollisionDisabled = true;
                    desiredMovement *= dashSpeed;
                }
                else
                    this.environmentCollisionDisabled = false;
            }
            else
                this.environmentCollisionDisabled = false;

            #region Collision / Position / AnimTimer
            if (desiredMovement.Length() > 0)
            {
                // The walk cycle advances only on the ground, so the jump frame stays put.
                if (!Jumping)
                    animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
                // Try the full move first. If a diagonal move is fully blocked, try the X part
                // alone, then the Y part, so the player slides along walls.
                Vector2 corrected = CorrectCollision(position, desiredMovement);
                this.IsStuck();
                if (corrected == this.position && desiredMovement.X != 0 && desiredMovement.Y != 0)
                {
                    corrected = CorrectCollision(position, new Vector2(desiredMovement.X, 0));
                    if (corrected == this.position)
                    {
                        corrected = CorrectCollision(position, new Vector2(0, desiredMovement.Y));
                    }
                }
                // Heading follows the movement actually made, which may differ from the input
                // after a wall slide.
                if (corrected != position)
                {
                    heading = corrected - position;
                    heading.Normalize();
                }

                position = corrected;
                // Snaps the position to multiples of 1/3: x 10.5 becomes 10.5 - 0.1667 = 10.333.
                position.X -= position.X % (1f / 3);
                position.Y -= position.Y % (1f / 3);
            }
            else
            {
                // Idle pins animTimer at a fixed point so the same standing frame is chosen every
                // time.
                animTimer = (AnimLength / (animSequence.Length));
            }
            #endregion

            this.chargeHaloAnimTimer = (this.chargeHaloAnimTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % 400;

            UpdateSpriteSheet();

            regenTimer.Update(gameTime);
            // The first tick fires at once because the timer starts unplayed; after that, once
            // every regenDelay ms.
            if (!regenTimer.Running || regenTimer.Complete)
            {
                // MP regen per tick is MaxMP / 50 clamped to 1..3, so MaxMP 120 gives 2. A RegenMP
                // accessory adds the same amount again, and RegenHP adds 1 HP per tick.
                int mpRegenAmt = Math.Min(Math.Max(1, MaxMP / 50), 3);
                MP = Math.Min(MP + mpRegenAmt, MaxMP);
                regenTimer.Play(regenDelay);
                if (EquippedAccessory != null && EquippedAccessory.HasEffectBonus(EffectBonus.RegenHP))
                    HP = Math.Min(HP + 1, MaxHP);
                if (EquippedAccessory != null && EquippedAccessory.HasEffectBonus(EffectBonus.RegenMP))
                    MP = Math.Min(MP + mpRegenAmt, MaxMP);

            }
            UpdateSpell(gameTime);
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ToggleMap) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.ToggleMapKeys))
            {
                showMapInHUD = !ShowMapInHUD;
            }

            if (moveEnabled)
            {
                // Marks the current position as visited in the current map's state, used for the
                // in-game map.
                GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].SetVisited(position, this.FieldScreen.Map, this.FieldScreen.InGameMap);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// A running equipped spell follows the player's position.
        /// </summary>
        private void UpdateSpell(GameTime gameTime)
        {
            if (this.EquippedSpell != null && EquippedSpell.Running)
            {
                this.EquippedSpell.Update(position, gameTime);
            }
        }

        public void EndAttack()
        {
            attackTimer = 0;
        }

        public void UpdateAnimationTimer(GameTime gameTime)
        {
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
        }

        /// <summary>
        /// Body rows: down 0, up 1, sideways 2 with Left mirrored. Weapon rows: down 0, up 1, right
        /// 2, left 3. Shield columns: down 0, left 1, right 2, up 3. Swinging, casting or charging
        /// in place use body columns 3 to 5; otherwise the walk cycle's animSequence entry picks
        /// the column.
        /// </summary>
        public void UpdateSpriteSheet()
        {
            spriteSheetX = 0;
            spriteSheetY = 0;
            shieldSpriteSheetX = 0;
            shieldSpriteSheetY = 0;
            weaponSpriteSheetY = 0;
            spriteEffect = SpriteEffects.None;
            if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
            {
                weaponSpriteSheetY = EquippedWeapon.SpriteSheet.SpriteHeight * 2;
                spriteSheetY = spriteHeight * 2;
                shieldSpriteSheetX = spriteWidth * 2;
                if (Direction == AvatarDirection.Left)
                {
                    shieldSpriteSheetX = spriteWidth;
                    spriteEffect = SpriteEffects.FlipHorizontally;
                    weaponSpriteSheetY = EquippedWeapon.SpriteSheet.SpriteHeight * 3;
                }
            }
            if (Direction == AvatarDirection.Up)
            {
                shieldSpriteSheetX = spriteWidth * 3;
                spriteSheetY = spriteHeight;
                weaponSpriteSheetY = EquippedWeapon.SpriteSheet.SpriteHeight;
            }
            if (attackTimer > 0 || IsCasting || (chargeTimer > 0 && desiredMovement.Length() == 0))
            {
                spriteSheetX = spriteWidth * 5;
                this.weaponSpriteSheetX = EquippedWeapon.SpriteSheet.SpriteWidth * 2;
                if (attackTimer > 0)
                {
                    // Swing frames by thirds of AttackTimerLength: above two thirds, body column 3
                    // with weapon frame 0; above one third, column 4 with frame 1; otherwise
                    // column 5 with frame 2.
                    if (attackTimer > (AttackTimerLength * 2f) / 3f)
                    {
                        spriteSheetX = spriteWidth * 3;
                        this.weaponSpriteSheetX = 0 * this.EquippedWeapon.SpriteSheet.SpriteWidth;
                    }
                    else if (attackTimer > AttackTimerLength / 3f)
                    {
                        spriteSheetX = spriteWidth * 4;
                        this.weaponSpriteSheetX = EquippedWeapon.SpriteSheet.SpriteWidth;
                    }
                }
                else if (IsCasting)
                {
                    // Cast frames by progress: past two thirds column 4, past one third column 3,
                    // before that column 5 from the branch above.
                    if (castingTimer.CounterPercent > 2f / 3)
                        spriteSheetX = spriteWidth * 4;
                    else if (castingTimer.CounterPercent > 1f / 3)
                        spriteSheetX = spriteWidth * 3;

                }

                if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
                {
                    spriteSheetY = spriteHeight * 2;

                }
                if (Direction == AvatarDirection.Up)
                {
                    spriteSheetY = spriteHeight;
                }

            }
            else
            {
                // Frame index is animSequence.Length × animTimer / AnimLength, truncated; a
                // 4-entry sequence at 60% of AnimLength gives 2.4, which is index 2. While
                // jumping, index 0 is used.
                int index = (int)((animSequence.Length * animTimer) / AnimLength);
                if (Jumping)
                    index = 0;
                spriteSheetX += spriteWidth * animSequence[index];
            }
            // Shielding overrides with body column 5 and the shield row for the equipped shield.
            if (Shielding)
            {
                spriteSheetX = spriteWidth * 5;
                shieldSpriteSheetY = (this.ShieldID - 200) * spriteHeight;
            }
            // While swinging or charging, the weapon frame is drawn one sprite width left and one
            // sprite height up from the position.
            if (attackTimer > 0 || (chargeTimer > 0 && desiredMovement.Length() == 0))
            {
                weaponPositionOffsetX = -spriteWidth;
                weaponPositionOffsetY = -spriteHeight;
            }

        }
        /// <summary>
        /// Returns true if it cleared an ailment: either the current ailment state, which is ended
        /// and replaced by Default, or one stored in preDamageStateType during a knock-back.
        /// Returns false and changes nothing otherwise.
        /// </summary>
        public bool HealStatus()
        {
            if (currentStateType == AvatarStateType.Petrified ||
                currentStateType == AvatarStateType.Poisoned ||
                currentStateType == AvatarStateType.Frozen ||
                currentStateType == AvatarStateType.Slow ||
                currentStateType == AvatarStateType.Stunned ||
                currentStateType == AvatarStateType.Dark ||
                currentStateType == AvatarStateType.Burning ||
                currentStateType == AvatarStateType.Poisoned2)
            {
                this.CurrentState.EndState();
                this.ChangeState(AvatarStateType.Default);
                preDamageStateType = AvatarStateType.Default;
                return true;
            }
            else if (preDamageStateType == AvatarStateType.Petrified ||
                preDamageStateType == AvatarStateType.Poisoned ||
                preDamageStateType == AvatarStateType.Frozen ||
                preDamageStateType == AvatarStateType.Slow ||
                preDamageStateType == AvatarStateType.Stunned ||
                preDamageStateType == AvatarStateType.Dark ||
                preDamageStateType == AvatarStateType.Burning ||
                preDamageStateType == AvatarStateType.Poisoned2)
            {
                preDamageStateType = AvatarStateType.Default;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false and leaves HP as it is when already at or above max; otherwise heals,
        /// capped at MaxHP. HealMP below does the same for MP.
        /// </summary>
        public bool HealHP(int healAmt)
        {
            if (this.HP < this.MaxHP)
            {
                HP = Math.Min(MaxHP, HP + healAmt);
                return true;
            }
            
            return false;
        }


        public bool HealMP(int healAmt)
        {
            if (this.MP < this.MaxMP)
            {
                MP = Math.Min(MaxMP, MP + healAmt);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks in order and stops at the first thing handled: examine triggers (only on maps
        /// with attacks disabled), a chest when facing up, door events, then NPCs on the facing
        /// side. Doors queue their event but do not stop the search or count as handled.
        /// </summary>
        protected bool Examine()
        {
            if (this.FieldScreen.Map.AttackDisabled)
            {
                for (int i = 0; i < this.FieldScreen.Triggers.Count; i++)
                {
                    Rectangle triggerBox = this.FieldScreen.Triggers[i].Bounds;
                    if (triggerBox.Intersects(this.WorldSpaceCollisionBox))
                    {
                        if (this.FieldScreen.Triggers[i].TriggerType == TriggerType.Examine)
                        {
                            // The Intersected flag stops a trigger from firing again while it
                            // stays set.
                            if (!this.FieldScreen.Triggers[i].Intersected)
                            {
                                this.FieldScreen.Triggers[i].Intersected = true;
                                this.FieldScreen.Triggers[i].BeginEvent();
                                return true;
                            }
                        }
                    }
                }
            }
            if (this.Direction == AvatarDirection.Up)
            {
                for (int i = 0; i < this.FieldScreen.TreasureChests.Count; i++)
                {
                    TreasureChest chest = this.FieldScreen.TreasureChests[i];
                    if (this.WorldSpaceCollisionBox.Intersects(chest.WorldSpaceCollisionBox))
                    {
                        // A chest opens only from at or below its Y position while facing up, and
                        // only once.
                        if (position.Y >= chest.Position.Y && !chest.Opened)
                        {
                            // KeyItemID of 0 or less needs no key. Otherwise holding at least one
                            // of that item is enough, and this code does not use it up.
                            if (chest.KeyItemID <= 0 || GetItemQuantity(chest.KeyItemID) > 0)
                            {
                                GaltaVikGame.PlaySFX("OpenChest");
                                // The opened state goes into the game log for the current map.
                                // Chests with an EventID prepend that event instead of giving
                                // their item.
                                GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].ChestStates[chest.ID] = true;
                                chest.Opened = true;
                                if (chest.EventID > 0)
                                {
                                    this.FieldScreen.GaltaVikGame.PrependEvent(chest.EventID);
                                }
                                else 
                                    this.FieldScreen.GiveItem(chest.ItemID, chest.Quantity);

                            }
                            else
                            {
                                this.FieldScreen.ShowDialog("You need a key to open this chest");
                            }
                            // Returns true even when the key is missing, so the press shows the
                            // message and does not also swing.
                            return true;
                        }
                    }
                }
            }
            // Door check box: the collision box grown by 1 unit on each side.
            Rectangle bounds = this.WorldSpaceCollisionBox;
            int ExamineDistance = 1;
            bounds.X -= ExamineDistance;
            bounds.Y -= ExamineDistance;
            bounds.Width += ExamineDistance * 2;
            bounds.Height += ExamineDistance * 2;
            foreach (Door door in FieldScreen.Doors.Values)
            {
                if (!door.Open && door.EventID > 0 && bounds.Intersects(door.WorldSpaceCollisionBox))
                {
                    {
                        this.FieldScreen.GaltaVikGame.QueueEvent(door.EventID);
                    }
                }
            }

            int npcExamineDistance = 8;
            // NPC check box: the collision box grown by 8 units left and right and 4 up and down.
            // The NPC's position must also lie on the facing side of the player's.
            Rectangle npcBounds = new Rectangle(this.WorldSpaceCollisionBox.X - npcExamineDistance, this.WorldSpaceCollisionBox.Y - npcExamineDistance/2, this.WorldSpaceCollisionBox.Width + npcExamineDistance*2, this.WorldSpaceCollisionBox.Height + npcExamineDistance);

            for (int n = 0; n < this.FieldScreen.NPCs.Count; n++)
            {
                NPC npc = this.FieldScreen.NPCs[n];
                if (this.Direction == AvatarDirection.Up && npc.Position.Y < this.position.Y ||
                    this.Direction == AvatarDirection.Down && npc.Position.Y > this.position.Y ||
                    this.Direction == AvatarDirection.Right && npc.Position.X > this.position.X ||
                    this.Direction == AvatarDirection.Left && npc.Position.X < this.position.X)
                {
                    if (npcBounds.Intersects(npc.WorldSpaceCollisionBox))
                    {
                        npc.PlayStandardEvent();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Heals food.Value capped at missing HP and shows the amount actually healed: Value 30 at
        /// 45/50 HP shows 5.
        /// </summary>
        public void EatFood(Item food)
        {
            int amt = food.Value;
            if (amt + this.HP > this.MaxHP)
                amt = this.MaxHP - this.HP;
            this.HP += amt;
            this.SetStatusText(amt.ToString(), Color.Yellow);
        }
        #endregion

        #region Draw

        protected void DrawChargeOrbs()
        {
            // Orbs gather on the sprite's center, shifted 2 left and lowered by jumpOffset.
            Vector2 targetPos = this.position;
            targetPos.X += spriteWidth / 2;
            targetPos.Y += spriteHeight / 2;
            targetPos.X -= 2;
            targetPos.Y += jumpOffset;
            for (int i = 0; i < chargeOrbs.Length; i++)
            {
                chargeOrbs[i].Draw(targetPos);
            }
        }


        /// <summary>
        /// Skipped when hidden or at zero opacity, so the shadow flickers with the body during
        /// recovery. It is drawn at the position without jumpOffset.
        /// </summary>
        public override void DrawShadow(GameTime gameTime)
        {
            if (!Visible || opacity == 0)
                return;
            FieldScreen.SpriteBatch.Draw(shadow, position, color);
        }


        protected void DrawWeapon()
        {
            if (Dead)
                return;
            // The weapon sprite is shown only while swinging or charging in place.
            if (attackTimer > 0 || (chargeTimer > 0 && desiredMovement.Length() == 0))
            {
                Rectangle spriteSource = new Rectangle(weaponSpriteSheetX, weaponSpriteSheetY, this.EquippedWeapon.SpriteSheet.SpriteWidth, this.EquippedWeapon.SpriteSheet.SpriteHeight);
                FieldScreen.SpriteBatch.Draw(EquippedWeapon.SpriteSheet.Texture,
                        new Vector2(position.X + weaponPositionOffsetX, position.Y + weaponPositionOffsetY + jumpOffset),
                        spriteSource, Color.White);
            }
        }
        /// <summary>
        /// Layering depends on facing: facing up, shield and weapon are drawn before the body so
        /// the body covers them; otherwise they are drawn after it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;
            // While a key item or spell is being shown, the hold-up pose overrides the frames and
            // attack and charge are cleared every frame.
            if (this.keyItemRecieved > 0 || keySpellRecieved > 0)
            {
                spriteSheetY = spriteHeight;
                spriteSheetX = spriteWidth * 6;
                attackTimer = 0;
                chargeTimer = 0;

            }
            // Weapon 6 takes priority over the armor check.
            if (this.weaponID == 6)
                this.spriteSheet = this.demonSheet;
            else if (armorID == 100)
                spriteSheet = unarmoredSheet;
            else
                spriteSheet = armoredSheet;
            Rectangle spriteSource = new Rectangle(spriteSheetX, spriteSheetY, spriteWidth, spriteHeight);

            if (Shielding && Direction == AvatarDirection.Up)
            {
                Rectangle shieldSource = new Rectangle(this.shieldSpriteSheetX, this.shieldSpriteSheetY, spriteWidth, spriteHeight);
                FieldScreen.SpriteBatch.Draw(shieldSheet, new Vector2(position.X, position.Y + jumpOffset), shieldSource, color, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            if (Direction == AvatarDirection.Up)
                DrawWeapon();

            // Petrified, Burning, Dark, Frozen and Dead restart the sprite batch with the colorize
            // effect for the body only, and restart it again without the effect once the body is
            // drawn.
            if (currentStateType == AvatarStateType.Petrified ||
                currentStateType == AvatarStateType.Burning ||
                currentStateType == AvatarStateType.Dark ||
                currentStateType == AvatarStateType.Frozen ||
                Dead)
            {
                FieldScreen.SpriteBatch.End();
                this.FieldScreen.BeginSpriteBatch(colorize, BlendState.AlphaBlend);
                // Shared defaults set first; each status branch below changes the technique and
                // only the values it needs.
                this.colorize.Parameters["xDesaturate"].SetValue(true);
                this.colorize.Parameters["xBlendMode"].SetValue((int)BlendModes.ColorBurn);
                this.colorize.Parameters["xInvert"].SetValue(false);
                if (currentStateType == AvatarStateType.Petrified)
                    colorize.CurrentTechnique = colorize.Techniques["GrayScale"];
                else if (currentStateType == AvatarStateType.Dark)
                {
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    this.colorize.Parameters["xColor"].SetValue(new Vector4(0.15f, 0.15f, 0.2f, 1));
                    this.colorize.Parameters["xColorPercent"].SetValue(1);
                    this.colorize.Parameters["xAlpha"].SetValue(this.opacity);
                }
                else if (currentStateType == AvatarStateType.Frozen)
                {
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    this.colorize.Parameters["xColor"].SetValue(new Vector4(0, 0.8f, 1.0f, 1));
                    this.colorize.Parameters["xColorPercent"].SetValue(0.75f);
                    this.colorize.Parameters["xBlendMode"].SetValue((int)BlendModes.Lightness);
                    this.colorize.Parameters["xAlpha"].SetValue(this.opacity);
                }
                else if (currentStateType == AvatarStateType.Burning)
                {
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    this.colorize.Parameters["xColor"].SetValue(new Vector4(1.0f, 0.3f, 0f, 1));
                    this.colorize.Parameters["xColorPercent"].SetValue(0.75f);
                    this.colorize.Parameters["xAlpha"].SetValue(this.opacity);
                }
                else if (Dead)
                {
                    colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                    this.colorize.Parameters["xColor"].SetValue(new Vector4(0.15f, 0.15f, 0.2f, 1));
                    // Dead uses colorizeAmt for the tint strength and turns desaturation off.
                    this.colorize.Parameters["xColorPercent"].SetValue(this.colorizeAmt);
                    this.colorize.Parameters["xDesaturate"].SetValue(false);
                }
                colorize.CurrentTechnique.Passes[0].Apply();
            }

            // Only the body is faded by opacity; shield and weapon are drawn at full strength.
            FieldScreen.SpriteBatch.Draw(spriteSheet, new Vector2(position.X, position.Y + jumpOffset), spriteSource, color * opacity, 0, Vector2.Zero, 1, spriteEffect, 1);

            if (currentStateType == AvatarStateType.Petrified ||
                currentStateType == AvatarStateType.Burning ||
                currentStateType == AvatarStateType.Dark ||
                currentStateType == AvatarStateType.Frozen ||
                Dead)
            {
                FieldScreen.SpriteBatch.End();
                this.FieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);

            }

            if (!Dead && Shielding && Direction != AvatarDirection.Up)
            {

                Rectangle shieldSource = new Rectangle(this.shieldSpriteSheetX, this.shieldSpriteSheetY, spriteWidth, spriteHeight);
                FieldScreen.SpriteBatch.Draw(shieldSheet, new Vector2(position.X, position.Y + jumpOffset), shieldSource, color, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            if (Direction != AvatarDirection.Up)
                DrawWeapon();
            // The icon is the 16-by-16 cell at SpriteSheetIndex × 16, drawn 4 units left of and 6
            // above the position.
            if (keyItemRecieved > 0)
            {
                Vector2 kPos = position;
                Item keyItem = GaltaVikGame.ItemList[keyItemRecieved];
                kPos.Y -= 6;
                kPos.X -= 4;
                FieldScreen.SpriteBatch.Draw(itemIcons, kPos, new Rectangle(keyItem.SpriteSheetIndex.X * 16, keyItem.SpriteSheetIndex.Y * 16, 16, 16), Color.White);
            }
            else if (keySpellRecieved > 0)
            {
                Vector2 kPos = position;
                Spell keySpell = GaltaVikGame.SpellList[keySpellRecieved];
                kPos.Y -= 6;
                kPos.X -= 4;
                FieldScreen.SpriteBatch.Draw(spellIcons, kPos, new Rectangle(keySpell.IconSpriteSheetIndex.X * 16, keySpell.IconSpriteSheetIndex.Y * 16, 16, 16), Color.White);
            }
            // The current state draws its own extras after the body.
            if (CurrentState != null)
            {
                CurrentState.Draw(gameTime);
            }
            if (effectTimer.Running)
                effect.Draw(gameTime);

        }



        /// <summary>
        /// A separate pass from Draw, for everything drawn around the player. Orbs appear from
        /// charge level 3 and are hidden with rapid charge.
        /// </summary>
        public void DrawSpellsAndProjectiles(GameTime gameTime)
        {
            if (Dead)
                return;
            if (ChargeLevel > 2 && !RapidChargeEnabled)
            {
                DrawChargeOrbs();
            }

            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Enabled)
                    projectiles[i].Draw(gameTime);
            }
            if (EquippedSpell != null && EquippedSpell.Running)
            {
                EquippedSpell.Draw(gameTime);
            }
            if (statusTextTimer.Running)
            {
                Vector2 pos = BaseStatusTextPosition;
                // As CounterPercent goes from 0 to 1, the text moves from 6 below
                // BaseStatusTextPosition to 10 above it.
                pos.Y += 6 + -16 * statusTextTimer.CounterPercent;
                FieldScreen.DrawString(statusText, pos, statusTextColor);
            }

        }
        #endregion

        /// <summary>
        /// Clears the quantity dictionary, the learned-spell list, the projectile pool and the
        /// current sprite sheet before the base unload.
        /// </summary>
        public override void Unload()
        {
            itemQuantity.Clear();
            spellsLearned.Clear();
            this.projectiles.Clear();
            this.spriteSheet = null;
            base.Unload();
        }


        /// <summary>
        /// True when itemID is the equipped weapon, armor, shield or accessory; the selected usable
        /// item is not counted.
        /// </summary>
        public bool ItemEquiped(int itemID)
        {
            if (armorID == itemID || weaponID == itemID || accessoryID == itemID || shieldID == itemID)
                return true;
            return false;
        }

        /// <summary>
        /// Linear search of the learned list; duplicate entries make no difference to the result.
        /// </summary>
        public bool HasSpell(int spellID)
        {
            for (int i = 0; i < spellsLearned.Count; i++)
            {
                if (spellsLearned[i] == spellID)
                    return true;
            }
            return false;
        }



        public void AdvanceLevel()
        {
            // No effect once Level reaches LevelUps.Count. Experience is not changed here.
            if (Level < GaltaVikGame.LevelUps.Count)
            {
                Level += 1;
                // The next threshold is set only if a further LevelUps entry exists; at the last
                // level the old value stays.
                if (Level < GaltaVikGame.LevelUps.Count)
                    NextLevelExperience = GaltaVikGame.LevelUps[Level].XP;

                // After the increment, LevelUps[Level - 1] is the new level's entry and
                // LevelUps[Level - 2] the previous one. Going from 1 to 2 adds LevelUps[1].HP -
                // LevelUps[0].HP to base MaxHP. MaxMP gains the difference of the quarters, each
                // truncated, so 43 / 4 - 40 / 4 = 0.
                stats.MaxHP += GaltaVikGame.LevelUps[Level - 1].HP - GaltaVikGame.LevelUps[Level - 2].HP;
                stats.MaxMP += GaltaVikGame.LevelUps[Level - 1].HP / 4 - GaltaVikGame.LevelUps[Level - 2].HP / 4;
            }
        }




        #region XMLLoading

        /// <summary>
        /// Every attribute except ShowMapInHUD must be present, since reading a missing one throws.
        /// Equipment IDs are written to the fields directly, so RecalcStatBonuses runs only once,
        /// at the end.
        /// </summary>
        public void LoadXML(XElement node)
        {

            string positionString = node.Attribute("Position").Value;
            string[] positionParts = positionString.Split(',');

            // Position is stored as "x,y"; CreateXML writes it in the invariant culture so the
            // comma split works.
            this.position = new Vector2(GaltaVikGame.ParseFloat(positionParts[0]), GaltaVikGame.ParseFloat(positionParts[1]));

            gold = Int32.Parse(node.Attribute("Gold").Value);
            weaponID = Int32.Parse(node.Attribute("WeaponID").Value);
            armorID = Int32.Parse(node.Attribute("ArmorID").Value);
            shieldID = Int32.Parse(node.Attribute("ShieldID").Value);
            accessoryID = Int32.Parse(node.Attribute("AccessoryID").Value);
            itemID = Int32.Parse(node.Attribute("ItemID").Value);
            spellID = Int32.Parse(node.Attribute("SpellID").Value);
            Level = Int32.Parse(node.Attribute("Level").Value);
            // HP and MP are stored without clamping; the getters trim them once max values and
            // modifiers are in place.
            HP = Int32.Parse(node.Attribute("HP").Value);
            MP = Int32.Parse(node.Attribute("MP").Value);
            this.stats.MaxHP = Int32.Parse(node.Attribute("MaxHP").Value);
            this.stats.MaxMP = Int32.Parse(node.Attribute("MaxMP").Value);
            Strength = Int32.Parse(node.Attribute("STR").Value);
            Toughness = Int32.Parse(node.Attribute("TGH").Value);
            Vitality = Int32.Parse(node.Attribute("VIT").Value);
            Intelligence = Int32.Parse(node.Attribute("INT").Value);

            NextLevelExperience = Int32.Parse(node.Attribute("NextLevelExperience").Value);
            Experience = Int32.Parse(node.Attribute("Experience").Value);


            // Optional attribute; when absent the current setting is kept.
            if (node.Attribute("ShowMapInHUD") != null)
                this.showMapInHUD = Boolean.Parse(node.Attribute("ShowMapInHUD").Value);

            // Inventory is replaced, not merged. Slot contents are restored to their saved
            // coordinates rather than repacked.
            spellsLearned.Clear();
            itemQuantity.Clear();
            this.ClearSlotPositions(itemSlots);
            this.ClearSlotPositions(spellSlots);
            foreach (XElement itemQuantityNode in node.Descendants("ItemQuantity"))
            {
                itemQuantity[Int32.Parse(itemQuantityNode.Attribute("ItemID").Value)] = Int32.Parse(itemQuantityNode.Attribute("Quantity").Value);
            }
            foreach (XElement itemSlotNode in node.Descendants("ItemSlot"))
            {
                this.itemSlots[Int32.Parse(itemSlotNode.Attribute("X").Value)][Int32.Parse(itemSlotNode.Attribute("Y").Value)] = Int32.Parse(itemSlotNode.Attribute("ItemID").Value);
            }
            foreach (XElement learnedSpellNode in node.Descendants("SpellLearned"))
            {
                this.spellsLearned.Add(Int32.Parse(learnedSpellNode.Attribute("SpellID").Value));
            }
            foreach (XElement spellSetNode in node.Descendants("SpellSlot"))
            {
                spellSlots[Int32.Parse(spellSetNode.Attribute("X").Value)][Int32.Parse(spellSetNode.Attribute("Y").Value)] = Int32.Parse(spellSetNode.Attribute("SpellID").Value);
            }

            // Rebuilds modifiers for the loaded accessory, zeroes attack and charge timers and
            // refreshes the stat screen.
            RecalcStatBonuses();
        }

        /// <summary>
        /// Builds one Player element holding stats, equipment IDs, item quantities, non-empty item
        /// and spell slots with their coordinates, and learned spells, in the shape LoadXML reads
        /// back.
        /// </summary>
        public XElement CreateXML()
        {
            XElement playerNode = new XElement("Player");
            string positionString = position.X.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "," + position.Y.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            playerNode.Add(new XAttribute("Position", positionString));
            playerNode.Add(new XAttribute("Gold", gold.ToString()));
            playerNode.Add(new XAttribute("WeaponID", WeaponID.ToString()));
            playerNode.Add(new XAttribute("ArmorID", ArmorID.ToString()));
            playerNode.Add(new XAttribute("ShieldID", ShieldID.ToString()));
            playerNode.Add(new XAttribute("AccessoryID", AccessoryID.ToString()));
            playerNode.Add(new XAttribute("ItemID", ItemID.ToString()));
            playerNode.Add(new XAttribute("SpellID", SpellID.ToString()));
            playerNode.Add(new XAttribute("Level", Level.ToString()));
            // HP and MP go through the getters, so they are clamped to the current max before
            // saving.
            playerNode.Add(new XAttribute("HP", HP.ToString()));
            playerNode.Add(new XAttribute("MaxHP", this.stats.MaxHP.ToString()));
            playerNode.Add(new XAttribute("MP", MP.ToString()));
            playerNode.Add(new XAttribute("MaxMP", this.stats.MaxMP.ToString()));
            playerNode.Add(new XAttribute("STR", Strength.ToString()));
            playerNode.Add(new XAttribute("TGH", Toughness.ToString()));
            // VIT and INT come from base stats, not the modified properties, so accessory bonuses
            // are not baked into saved values when LoadXML assigns them back.
            playerNode.Add(new XAttribute("VIT", stats.Vitality.ToString()));
            playerNode.Add(new XAttribute("INT", stats.Intelligence.ToString()));
            playerNode.Add(new XAttribute("NextLevelExperience", NextLevelExperience.ToString()));
            playerNode.Add(new XAttribute("Experience", Experience.ToString()));
            playerNode.Add(new XAttribute("ShowMapInHUD", ShowMapInHUD.ToString()));

            XElement itemQuantityNodesNode = new XElement("ItemQuantities");
            playerNode.Add(itemQuantityNodesNode);
            foreach (int itemID in itemQuantity.Keys)
            {
                XElement itemQuantityNode = new XElement("ItemQuantity");
                itemQuantityNode.Add(new XAttribute("ItemID", itemID.ToString()));
                itemQuantityNode.Add(new XAttribute("Quantity", itemQuantity[itemID].ToString()));
                itemQuantityNodesNode.Add(itemQuantityNode);
            }
            XElement itemSlotNodesNode = new XElement("ItemSlots");
            playerNode.Add(itemSlotNodesNode);
            // Only non-empty cells are written, each with its X and Y, so LoadXML restores the
            // exact layout.
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < Player.MaxItemRows; y++)
                {
                    if (itemSlots[x][y] != 0)
                    {
                        XElement itemSlotNode = new XElement("ItemSlot");
                        itemSlotNode.Add(new XAttribute("ItemID", itemSlots[x][y].ToString()));
                        itemSlotNode.Add(new XAttribute("X", x.ToString()));
                        itemSlotNode.Add(new XAttribute("Y", y.ToString()));
                        itemSlotNodesNode.Add(itemSlotNode);
                    }
                }
            }

            XElement spellSlotNodesNode = new XElement("SpellSlots");
            playerNode.Add(spellSlotNodesNode);
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < Player.MaxItemRows; y++)
                {
                    if (spellSlots[x][y] != 0)
                    {
                        XElement spellSlotNode = new XElement("SpellSlot");
                        spellSlotNode.Add(new XAttribute("SpellID", spellSlots[x][y].ToString()));
                        spellSlotNode.Add(new XAttribute("X", x.ToString()));
                        spellSlotNode.Add(new XAttribute("Y", y.ToString()));
                        spellSlotNodesNode.Add(spellSlotNode);
                    }
                }
            }

            XElement spellsLearnedNode = new XElement("SpellsLearned");
            playerNode.Add(spellsLearnedNode);
            foreach (int spellID in this.spellsLearned)
            {
                XElement spellLearnedNode = new XElement("SpellLearned");
                spellLearnedNode.Add(new XAttribute("SpellID", spellID.ToString()));
                spellsLearnedNode.Add(spellLearnedNode);
            }
            return playerNode;
        }
        #endregion


        /// <summary>
        /// Permanent changes to base stats. HP and MP raise only the base maximum, not current HP
        /// or MP, and other stat types are ignored. RecalcStatBonuses is not called, but the
        /// derived properties pick up the change on their next read.
        /// </summary>
        public void AddToBaseStat(StatTypes statType, int amount)
        {
            if (statType == StatTypes.STR)
            {
                stats.Strength += amount;
            }
            else if (statType == StatTypes.TGH)
            {
                stats.Toughness += amount;
            }
            else if (statType == StatTypes.VIT)
            {
                stats.Vitality += amount;
            }
            else if (statType == StatTypes.INT)
            {
                stats.Intelligence += amount;
            }
            else if (statType == StatTypes.HP)
            {
                stats.MaxHP += amount;
            }
            else if (statType == StatTypes.MP)
            {
                stats.MaxMP += amount;
            }
        }
    }
}
