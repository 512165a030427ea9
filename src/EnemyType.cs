using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

using GaltaVik.Spells;

namespace GaltaVik
{
    /// <summary>
    /// Data for one kind of enemy, read from XML: stats, sprite sheets, shadows, elements, drops,
    /// special attack template and spell list.
    /// </summary>
    public class EnemyType : DrawableEntity
    {
        private bool flashWhileTakingDamage;
        private bool moveWhileTakingDamage = true;

        /// <summary>
        /// The ID uniquely identifies the enemy
        /// </summary>
        private int id;
        private int deathEventID;
        private int dyingEventID;
        private string name;
        private int hp;
        private int mp;
        private int attack;
        private int defense;
        private int intelligence = 6;

        /// <summary>
        /// Drop item IDs keep these defaults when the XML does not give them.
        /// </summary>
        private int commonDropItemID = 400;
        public int CommonDropItemID
        {
            get { return commonDropItemID; }
        }

        private int rareDropItemID = 409;
        public int RareDropItemID
        {
            get { return rareDropItemID; }
        }

        
        /// <summary>
        /// Awareness is the distance its line of sight, trajectory can reach
        /// </summary>
        private int awareness = 200;
        private int xpDropAmt;
        private int coinDropAmt;
        private float movementSpeed;
        private float shadowOffset;
        protected string soundEffectName = "fireball";
        public string SoundEffectName
        {
            get { return soundEffectName; }
        }

        protected float damageRecoveryInvincibilityModifier = 2.5f;
        public float DamageRecoveryInvincibilityModifier
        {
            get { return damageRecoveryInvincibilityModifier; }
        }

        /// <summary>
        /// The length of the attack, how long the attack takes to refractory period while the avatar recovers from attack
        /// </summary>
        protected float prepareSpecialAttackLength = 300;
        protected float animLength = 500;

        private EnemySpriteType spriteType;
        private Element weaknessElement;
        private Element strengthElement;
        public Element StrengthElement
        {
            get { return strengthElement; }
        }

        public Element WeaknessElement
        {
            get { return weaknessElement; }
        }

        private Element immunityElement;
        public Element ImmunityElement
        {
            get { return immunityElement; }
        }

        private Element healElement;
        public Element HealElement
        {
            get { return healElement; }
        }

        protected List<int> spellIDs = new List<int>();
        public List<int> SpellIDs
        {
            get { return spellIDs; }
        }

        protected AilmentType ailmentType;
        public AilmentType AilmentType
        {
            get { return ailmentType; }
        }

        // Shadow
        private String shadowSpriteName;
        protected Texture2D shadow;
        protected Texture2D upDownShadow;
        protected Texture2D leftRightShadow;
        private string upDownShadowSpriteName;
        private string leftRightShadowSpriteName;
        private string weaponSheetName;

        /// <summary>
        /// The sprite sheet name of the Avatar's weapon (if it has one).
        /// </summary>
        public string WeaponSheetName
        {
            get { return weaponSheetName; }
        }

        public Texture2D Shadow
        {
            get { return shadow; }
        }

        public Texture2D UpDownShadow
        {
            get { return upDownShadow; }
        }

        public Texture2D LeftRightShadow
        {
            get { return leftRightShadow; }
        }

        /// <summary>
        /// The file name of the sprite sheet used when drawing this enemy when facing up and down
        /// </summary>
        private string upDownSpriteSheetName;
        /// <summary>
        /// The file name of the sprite sheet used when drawing this enemy when facing left and right
        /// </summary>
        private string leftRightSpriteSheetName;

        protected int deathFrame;
        private SpriteSheet upDownSheet;
        private int upDownSpriteWidth;
        private int upDownSpriteHeight;

        private int spellRate;
        public int SpellRate
        {
            get { return spellRate; }
        }

        private float attackDelayTimerLength;

        /// <summary>
        /// The length of time before which an enemy is able to attack again
        /// </summary>
        public float AttackDelayTimerLength
        {
            get { return attackDelayTimerLength; }
        }

        /// <summary>
        /// Vertical offset at which the shadow is drawn
        /// </summary>
        public float ShadowOffset
        {
            get { return shadowOffset; }
        }

        /// <summary>
        /// A sequence of animation frames that indicate the order or animation to perform when preparing
        /// a special attack
        /// </summary>
        protected int[] prepareSpecialAttackSequence;

        /// <summary>
        /// A sequence of animation frames that indicate the order of animation to perform when preparing 
        /// a special attack
        /// </summary>
        public int[] PrepareSpecialAttackAnimSequence
        {
            get { return prepareSpecialAttackSequence; }
        }

        /// <summary>
        /// The time that it takes to prepare a special attack. After the Prepare Special Attack time has 
        /// passed every action is triggered as the enemy enters a refractory period and remains open to attack
        /// for a length of time equal to Recovery Time. After the refractor period is over, the enemy will move again
        /// </summary>
        public float PrepareSpecialAttackLength
        {
            get { return prepareSpecialAttackLength; }
        }

        public float AnimLength
        {
            get { return animLength; }
        }

        /// <summary>
        /// The number of frames in the sprite sheet when animating the walk
        /// </summary>
        private int animFrames = 2;
        public int AnimFrames
        {
            get { return animFrames; }
        }

        public int DeathEventID
        {
            get { return deathEventID; }
        }

        public int DyingEventID
        {
            get { return dyingEventID; }
        }

        private SpriteSheet leftRightSheet;
        private int leftRightSpriteWidth;
        private int leftRightSpriteHeight;
        protected AvatarCollisionType collisionType = AvatarCollisionType.PerPixel;
        /// <summary>
        /// Padding around the collision box when enemy and the environment perform collision detection
        /// A positive padding makes the collision box larger, a negative padding makes it smaller
        /// </summary>
        protected int collisionBoxPadding;
        /// <summary>
        /// Should this sprite preform environment collision detection or not?
        /// </summary>
        protected bool environmentCollisionDisabled;
        /// <summary>
        /// The type of movement this enemy exibits, random, linear aligned in either the vertical or horizontal direction
        /// </summary>
        protected BehaviorType behaviorType;
        /// <summary>
        /// A description of the type of special attack this enemy can perform
        /// </summary>
        protected EnemySpecialAttack specialAttackTemplate;

        /// <summary>
        /// The length of time an enemy enters a refractory period for after receiving damage
        /// </summary>
        protected float recoveryTime = 250;

        public AvatarCollisionType CollisionType
        {
            get { return collisionType; }
        }

        public float RecoveryTime
        {
            get { return recoveryTime; }
        }

        public int CollisionBoxPadding
        {
            get { return collisionBoxPadding; }
        }

        public bool EnvironmentCollisionDisabled
        {
            get{ return environmentCollisionDisabled; }
        }

        public BehaviorType BehaviorType
        {
            get { return behaviorType; }
        }

        public EnemySpecialAttack EnemySpecialAttackTemplate
        {
            get { return specialAttackTemplate; }
        }

        public SpriteSheet UpDownSheet
        {
            get { return upDownSheet; }
        }
        public SpriteSheet LeftRightSheet
        {
            get { return leftRightSheet; }
        }

        public int DeathFrame
        {
            get { return deathFrame; }
        }
        public int ID
        {
            get { return id; }
        }
        public string Name
        {
            get { return name; }
        }
        public int Awareness
        {
            get { return awareness; }
        }
        public int Intelligence
        {
            get { return intelligence; }
        }
        public int HP
        {
            get { return hp; }
        }
        public int MP
        {
            get { return mp; }
        }
        public int Attack
        {
            get { return attack; }
        }
        public int Defense
        {
            get { return defense; }
        }
        public int XPDropAmt
        {
            get { return xpDropAmt; }
        }
        public int CoinDropAmt
        {
            get { return coinDropAmt; }
        }
        /// <summary>
        /// the speed of movement
        /// </summary>
        public float MovementSpeed
        {
            get { return movementSpeed; }
        }
        /// <summary>
        /// When ever the character takes damage can they still move, or do their movements cease
        /// </summary>
        public bool MoveWhileTakingDamage
        {
            get { return moveWhileTakingDamage; }
        }

        /// <summary>
        /// When ever the character takes damage, should the sprite flash, or other visual ques
        /// </summary>
        public bool FlashWhileTakingDamage
        {
            get { return flashWhileTakingDamage; }
        }

        /// <summary>
        /// Type of sprite sheet used when drawing this enemy
        /// </summary>
        public EnemySpriteType SpriteType
        {
            get { return spriteType; }
        }

        public EnemyType(FieldScreen fieldScreen): base(fieldScreen)
        {
        }

        /// <summary>
        /// Must run after LoadXML. Before that the names are null, and null does not equal
        /// String.Empty, so the checks would not skip loading. An empty sheet name leaves that
        /// sheet null.
        /// </summary>
        public override void LoadContent()
        {
            if (upDownSpriteSheetName != String.Empty)
                upDownSheet = new SpriteSheet(FieldScreen.Content.Load<Texture2D>("EnemySprites\\" + upDownSpriteSheetName),
                    upDownSpriteWidth, upDownSpriteHeight);
            if (leftRightSpriteSheetName != String.Empty)
                leftRightSheet = new SpriteSheet(FieldScreen.Content.Load<Texture2D>("EnemySprites\\" + leftRightSpriteSheetName),
                                            leftRightSpriteWidth, leftRightSpriteHeight);
            // Shadow textures load from the bare name given, with no EnemySprites prefix.
            if (shadowSpriteName != String.Empty)
                shadow = FieldScreen.Content.Load<Texture2D>(shadowSpriteName);

            if (upDownShadowSpriteName != String.Empty)
                upDownShadow = FieldScreen.Content.Load<Texture2D>(upDownShadowSpriteName);
            if (leftRightShadowSpriteName != String.Empty)
                leftRightShadow = FieldScreen.Content.Load<Texture2D>(leftRightShadowSpriteName);
            
            base.LoadContent();
        }
        
        public void Draw(Vector2 position, Rectangle rectangle)
        {
        }

        /// <summary>
        /// Every attribute read without a null check is required and throws when missing;
        /// BehaviorType further down is required too. Optional attributes keep the field
        /// initializers as defaults. Numbers that fail to parse throw a FormatException.
        /// </summary>
        public void LoadXML(XElement node)
        {
            // Load up the attributes of this particular type
            id = Int32.Parse(node.Attribute("ID").Value);
            name = node.Attribute("Name").Value;
            hp = Int32.Parse(node.Attribute("HP").Value);
            mp = Int32.Parse(node.Attribute("MP").Value);
            attack = Int32.Parse(node.Attribute("Attack").Value);
            defense = Int32.Parse(node.Attribute("Defense").Value);
            xpDropAmt = Int32.Parse(node.Attribute("XPDropAmt").Value);
            coinDropAmt = Int32.Parse(node.Attribute("CoinDropAmt").Value);
            movementSpeed = GaltaVikGame.ParseFloat(node.Attribute("MovementSpeed").Value);
            // Enum attributes are matched without regard to case, and an unknown name throws an
            // ArgumentException.
            spriteType =
                (EnemySpriteType)Enum.Parse(typeof(EnemySpriteType), node.Attribute("SpriteType").Value, true);
            upDownSpriteSheetName = node.Attribute("UpDownSpriteSheet").Value;
            leftRightSpriteSheetName = node.Attribute("LeftRightSpriteSheet").Value;
            upDownSpriteWidth = Int32.Parse(node.Attribute("UpDownSpriteWidth").Value);
            upDownSpriteHeight = Int32.Parse(node.Attribute("UpDownSpriteHeight").Value);
            leftRightSpriteWidth = Int32.Parse(node.Attribute("LeftRightSpriteWidth").Value);
            leftRightSpriteHeight = Int32.Parse(node.Attribute("LeftRightSpriteHeight").Value);
            collisionType = (AvatarCollisionType)Enum.Parse(typeof(AvatarCollisionType), node.Attribute("CollisionType").Value, true);
            collisionBoxPadding = Int32.Parse(node.Attribute("CollisionBoxPadding").Value);
            // The attribute name is matched exactly as written here.
            environmentCollisionDisabled = bool.Parse(node.Attribute("EvironmentCollisionDisabled").Value);
            recoveryTime = GaltaVikGame.ParseFloat(node.Attribute("RecoveryTime").Value);

            if (node.Attribute("SoundEffectName") != null) soundEffectName = node.Attribute("SoundEffectName").Value;

            if (node.Attribute("CommonDropItemID") != null)
                commonDropItemID = Int32.Parse(node.Attribute("CommonDropItemID").Value);
            if (node.Attribute("RareDropItemID") != null)
                rareDropItemID = Int32.Parse(node.Attribute("RareDropItemID").Value);

            if (node.Attribute("Intelligence") != null) intelligence = Int32.Parse(node.Attribute("Intelligence").Value);
            if (node.Attribute("Awareness") != null) awareness = Int32.Parse(node.Attribute("Awareness").Value);


            // Defaults to 2.5 if this attribute is not specified
            if (node.Attribute("DamageRecoveryInvincibilityModifier") != null)
                damageRecoveryInvincibilityModifier =
                    GaltaVikGame.ParseFloat(node.Attribute("DamageRecoveryInvincibilityModifier").Value);

            if (node.Attribute("WeaknessElement") != null)
                weaknessElement =
                    (Element) Enum.Parse(typeof (Element), node.Attribute("WeaknessElement").Value, true);
            if (node.Attribute("ImmunityElement") != null)
                immunityElement =
                    (Element)Enum.Parse(typeof(Element), node.Attribute("ImmunityElement").Value, true);
            if (node.Attribute("StrengthElement") != null)
                strengthElement =
                    (Element)Enum.Parse(typeof(Element), node.Attribute("StrengthElement").Value, true);
            if (node.Attribute("HealElement") != null)
                healElement =
                    (Element)Enum.Parse(typeof(Element), node.Attribute("HealElement").Value, true);

            if (node.Attribute("SpellRate") != null)
                spellRate = Int32.Parse(node.Attribute("SpellRate").Value);
            if (node.Attribute("AilmentType") != null)
                ailmentType =
                    (AilmentType)Enum.Parse(typeof(AilmentType), node.Attribute("AilmentType").Value, true);

            if (node.Attribute("DeathFrame") != null)
                deathFrame = Int32.Parse(node.Attribute("DeathFrame").Value);


            // A missing shadow name is stored as String.Empty so that LoadContent skips loading
            // it.
            if (node.Attribute("ShadowSprite") != null)
                shadowSpriteName = node.Attribute("ShadowSprite").Value;
            else
                shadowSpriteName = String.Empty;
            if (node.Attribute("ShadowOffset") != null)
                shadowOffset = GaltaVikGame.ParseFloat(node.Attribute("ShadowOffset").Value);

            if (node.Attribute("UpDownShadowSprite") != null)
                upDownShadowSpriteName = node.Attribute("UpDownShadowSprite").Value;
            else
                upDownShadowSpriteName = String.Empty;
            if (node.Attribute("LeftRightShadowSprite") != null)
                leftRightShadowSpriteName = node.Attribute("LeftRightShadowSprite").Value;
            else
                leftRightShadowSpriteName = String.Empty;

            if (node.Attribute("PrepareSpecialAttackLength") != null)
                prepareSpecialAttackLength = GaltaVikGame.ParseFloat(node.Attribute("PrepareSpecialAttackLength").Value);
            if (node.Attribute("AnimLength") != null)
                animLength = GaltaVikGame.ParseFloat(node.Attribute("AnimLength").Value);
            if (node.Attribute("AnimFrames") != null)
                animFrames = Int32.Parse(node.Attribute("AnimFrames").Value);

            if (node.Attribute("DeathEventID") != null)
                deathEventID = Int32.Parse(node.Attribute("DeathEventID").Value);
            if (node.Attribute("DyingEventID") != null)
                dyingEventID = Int32.Parse(node.Attribute("DyingEventID").Value);

            if (node.Attribute("WeaponSheetName") != null)
                weaponSheetName = node.Attribute("WeaponSheetName").Value;


            if (node.Attribute("MoveWhileTakingDamage") != null)
                moveWhileTakingDamage = Boolean.Parse(node.Attribute("MoveWhileTakingDamage").Value);
            if (node.Attribute("FlashWhileTakingDamage") != null)
                flashWhileTakingDamage = Boolean.Parse(node.Attribute("FlashWhileTakingDamage").Value);

            if (node.Attribute("AttackDelayTimerLength") != null)
                attackDelayTimerLength = GaltaVikGame.ParseFloat(node.Attribute("AttackDelayTimerLength").Value);


            // BehaviorType is required even though it is read after the optional attributes.
            behaviorType = (BehaviorType)Enum.Parse(typeof(BehaviorType), node.Attribute("BehaviorType").Value, true);

            // Child elements other than the three special attack names are ignored. If several
            // appear, the last one replaces the earlier templates. Without any, the template stays
            // null.
            foreach (XElement xSpecialAttack in node.Elements())
            {
                if (xSpecialAttack.Name == "Projectile")
                {
                    specialAttackTemplate = new EnemyProjectile(FieldScreen);
                    specialAttackTemplate.LoadXML(xSpecialAttack);
                }
                if (xSpecialAttack.Name == "Breath")
                {
                    specialAttackTemplate = new EnemyBreath(FieldScreen);
                    specialAttackTemplate.LoadXML(xSpecialAttack);
                }
                if (xSpecialAttack.Name == "GhostInvincibility")
                {
                    specialAttackTemplate = new GhostInvincibility(FieldScreen);
                    specialAttackTemplate.LoadXML(xSpecialAttack);
                }
            }

            #region Prepare Special Attack Sequence

            // A comma-separated list of frame indices, for example "0,1,2,1", becomes {0, 1, 2,
            // 1}. Spaces around a number are accepted, but an empty item such as "0,,1" throws.
            // Without the attribute the array stays null.
            if (node.Attribute("PrepareSpecialAttackSequence") != null)
            {
                String[] animSequence = node.Attribute("PrepareSpecialAttackSequence").Value.Split(',');

                // Allocate the size of the attack sequence array
                prepareSpecialAttackSequence = new int[animSequence.Length];

                for (int iAnimSequence = 0; iAnimSequence < animSequence.Length; iAnimSequence++)
                {
                    prepareSpecialAttackSequence[iAnimSequence] = Int32.Parse(animSequence[iAnimSequence]);
                }
            }

            #endregion

            #region Spell Usage

            // Every Spells child adds its IDs, and each spell element must have an ID attribute.
            // The list is only appended to, so loading the same node twice duplicates the IDs.
            foreach (XElement xSpells in node.Elements())
            {
                if (xSpells.Name == "Spells")
                {
                    foreach (XElement xSpell in xSpells.Elements())
                    {
                        spellIDs.Add(Int32.Parse(xSpell.Attribute("ID").Value));
                    }
                }
            }

            #endregion

        }
    }
}
