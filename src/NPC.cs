/*
 * Moves and draws one town character built from NPC XML. LoadXML fills a prototype, CreateInstance
 * copies its sprite sheet name, speed, event ID and movement type under a new instance ID,
 * LoadContent loads the textures, and Spawn places the copy. Each Update advances any jump, sets
 * velocity from the movement type, moves through CorrectCollision and picks the animation frame;
 * Draw uses the game's FlickerOn to blink NPCs whose Flicker is set.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    /// <summary>
    /// A town character. GaltaVikGame.NPCS holds the prototypes read by LoadXML;
    /// CreateInstance clones one for a map instance.
    /// </summary>
    public class NPC : Avatar
    {
        protected int instanceID;
        protected string spriteSheetName;
        protected float speed;
        /// <summary>
        /// Event queued by PlayStandardEvent; 0 or less means none.
        /// </summary>
        protected int eventID;
        protected NPCMovementType movementType = NPCMovementType.Stand;
        /// <summary>
        /// Center of the Circle movement; Vector2.Zero counts as unset, and Spawn then puts the
        /// spawn position there.
        /// </summary>
        protected Vector2 circlePoint;
        protected float circleRadius = 32;
        /// <summary>
        /// Angle in radians around circlePoint, advanced by Update each frame.
        /// </summary>
        protected float circleAngle;
        /// <summary>
        /// Times Wander's walk and pause phases and Dance's turns.
        /// </summary>
        protected Timer behaviorTimer = new Timer();

        public int InstanceID { get { return instanceID; } }
        public bool Flicker { get; set; }

        public NPCMovementType MovementType
        {
            get { return movementType; }
            set { movementType = value; }
        }

        /// <summary>
        /// Velocity in pixels per second.
        /// </summary>
        public Vector2 MovementDirection
        {
            // Same field that Update rewrites, so a value set here lasts only until Wander's next
            // timer, or one frame in Circle and Fleeing.
            get { return velocity; }
            set { velocity = value; }
        }

        public Vector2 CirclePoint
        {
            get { return circlePoint; }
            set { circlePoint = value; }
        }

        public float CircleRadius
        {
            get { return circleRadius; }
            set { circleRadius = value; }
        }

        public NPC(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public void LoadXML(XElement node)
        {
            // A missing ID, SpriteSheet, Speed or EventID attribute throws; MovementType is
            // optional, parsed ignoring case, and otherwise stays Stand.
            instanceID = int.Parse(node.Attribute("ID").Value);
            spriteSheetName = node.Attribute("SpriteSheet").Value;
            speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            eventID = int.Parse(node.Attribute("EventID").Value);
            if (node.Attribute("MovementType") != null)
                movementType = (NPCMovementType)Enum.Parse(typeof(NPCMovementType), node.Attribute("MovementType").Value, true);
        }

        /// <summary>
        /// Copies only the loaded values; circlePoint, circleRadius and Flicker start at their
        /// defaults, and the copy has no textures until its LoadContent runs.
        /// </summary>
        public NPC CreateInstance(int instanceID)
        {
            NPC npc = new NPC(FieldScreen);
            npc.instanceID = instanceID;
            npc.spriteSheetName = spriteSheetName;
            npc.speed = speed;
            npc.eventID = eventID;
            npc.movementType = movementType;
            return npc;
        }

        public override void LoadContent()
        {
            spriteSheet = FieldScreen.Content.Load<Texture2D>("NPCs//" + spriteSheetName);
            // A CPU copy of every pixel: a 64×96 sheet gives 6144 colors.
            spriteCollisionSheet = new Color[spriteSheet.Width * spriteSheet.Height];
            spriteSheet.GetData<Color>(spriteCollisionSheet);
            shadow = FieldScreen.Content.Load<Texture2D>("HumanoidShadow1");
            base.LoadContent();
        }

        public void Spawn(Vector2 spawnPosition)
        {
            position = spawnPosition;
            velocity = Vector2.Zero;
            // A center placed exactly at (0, 0) is replaced as well.
            if (circlePoint == Vector2.Zero)
                circlePoint = spawnPosition;
            UpdateSpriteSheet();
        }

        public void PlayStandardEvent()
        {
            if (eventID > 0)
                FieldScreen.GaltaVikGame.QueueEvent(eventID);
        }

        public void UpdateAnimationTimer(GameTime gameTime)
        {
            // The modulo keeps the timer in [0, AnimLength).
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
        }

        public void UpdateSpriteSheet()
        {
            // Scales the timer to the sequence: with 4 entries and the timer 60% through
            // AnimLength, (int)(4 × 0.6) = 2 picks the third entry.
            spriteSheetX = spriteWidth * animSequence[(int)(animSequence.Length * animTimer / AnimLength)];
            spriteSheetY = 0;
            spriteEffects = SpriteEffects.None;
            // Row 0 serves every direction but up, left and right; up uses row 1, and left and
            // right share row 2 with left mirrored.
            if (Direction == AvatarDirection.Left || Direction == AvatarDirection.Right)
            {
                spriteSheetY = spriteHeight * 2;
                if (Direction == AvatarDirection.Left)
                    spriteEffects = SpriteEffects.FlipHorizontally;
            }
            else if (Direction == AvatarDirection.Up)
                spriteSheetY = spriteHeight;
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (Jumping)
            {
                jumpTimer.Update(gameTime);
                // A triangle over the jump, rising to 0.5 at the midpoint and back down, so the
                // offset runs 0, JumpHeight, 0; a quarter through gives half of JumpHeight.
                float jumpPercent = jumpTimer.CounterPercent <= 0.5f ? jumpTimer.CounterPercent : 1 - jumpTimer.CounterPercent;
                jumpOffset = jumpTimer.Running ? (int)(jumpPercent * 2 * JumpHeight) : 0;
            }

            behaviorTimer.Update(gameTime);
            if (movementType == NPCMovementType.Wander && behaviorTimer.Complete)
            {
                // alternate between walking in a random direction and pausing
                if (velocity == Vector2.Zero)
                {
                    // A uniformly random angle gives a unit direction, scaled to speed.
                    float angle = (float)(GaltaVikGame.Random.NextDouble() * MathHelper.TwoPi);
                    velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
                }
                else
                    velocity = Vector2.Zero;
                // Each phase lasts 1000 plus Random.Next(2000), so 1000 to 2999.
                behaviorTimer.Play(1000 + GaltaVikGame.Random.Next(2000));
            }
            else if (movementType == NPCMovementType.Dance && behaviorTimer.Complete)
            {
                // Turns the heading a quarter turn every 400 without moving: (1, 0), (0, -1), (-1,
                // 0), (0, 1), then back after four turns.
                heading = new Vector2(heading.Y, -heading.X);
                behaviorTimer.Play(400);
            }
            else if (movementType == NPCMovementType.Circle && dt > 0)
            {
                // the velocity that reaches the point on the circle this frame, when the speed allows
                circleAngle += speed / circleRadius * dt;
                // speed / circleRadius is the angular speed, so speed 32, radius 32 and dt 0.5 add
                // 0.5 rad; dividing the gap by dt gives the velocity that closes it this frame,
                // the clamp makes an NPC far from the circle head to it at speed, and dt > 0
                // guards the division.
                velocity = (circlePoint + new Vector2((float)Math.Cos(circleAngle), (float)Math.Sin(circleAngle)) * circleRadius - position) / dt;
                if (velocity.Length() > speed)
                    velocity = Vector2.Normalize(velocity) * speed;
            }
            else if (movementType == NPCMovementType.Fleeing)
            {
                // Points away from the player: within a distance of 64 the NPC runs at speed,
                // farther away it stops.
                velocity = position - FieldScreen.Player.Position;
                velocity = velocity.Length() < 64 ? Vector2.Normalize(velocity) * speed : Vector2.Zero;
            }

            if (velocity != Vector2.Zero)
            {
                heading = velocity;
                // When CorrectCollision leaves the position unchanged, a wandering NPC stops and
                // waits for its next timer instead of walking into the obstacle.
                Vector2 corrected = CorrectCollision(position, velocity * dt);
                if (corrected == position && movementType == NPCMovementType.Wander)
                    velocity = Vector2.Zero;
                position = corrected;
            }

            // Moving or dancing NPCs animate; the others hold the timer at AnimLength /
            // animSequence.Length, the start of the second entry when that division is exact.
            if (velocity != Vector2.Zero || movementType == NPCMovementType.Dance)
                UpdateAnimationTimer(gameTime);
            else
                animTimer = AnimLength / animSequence.Length;
            UpdateSpriteSheet();
        }

        public override void DrawShadow(GameTime gameTime)
        {
            // The shadow ignores jumpOffset, so it stays on the ground while the sprite jumps.
            if (Visible)
                FieldScreen.SpriteBatch.Draw(shadow, position, color);
        }

        public override void Draw(GameTime gameTime)
        {
            // NPCs with Flicker set skip drawing while the game's FlickerOn is off, blinking at
            // that timer's rate.
            if (!Visible || (Flicker && !FieldScreen.GaltaVikGame.FlickerOn))
                return;
            // The jump offset moves only the sprite, and opacity scales the tint color.
            FieldScreen.SpriteBatch.Draw(spriteSheet, new Vector2(position.X, position.Y + jumpOffset),
                new Rectangle(spriteSheetX, spriteSheetY, spriteWidth, spriteHeight), color * opacity, 0, Vector2.Zero, 1, spriteEffects, 1);
        }
    }
}
