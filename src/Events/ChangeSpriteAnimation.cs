/*
 * Reconfigures one sprite animation on the field screen from XML attributes and can move it to a
 * new position. The move is either instant or a timed glide. LoadXML fills the fields, and
 * BeginEvent applies them and starts the glide timer. Update advances the glide and ends the event
 * when the timer completes, or on its first call when there is no glide. Fields left at their
 * defaults leave the matching sprite property alone.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class ChangeSpriteAnimation : Event
    {
        protected int spriteAnimationID;
        #region Abstract Implementation
        public override bool Asynchronous
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Empty, -1 and (-1,-1) mark "not given": BeginEvent then skips the content, frame-range
        /// and length changes.
        /// </summary>
        protected string contentName = string.Empty;
        protected int startFrame = -1;
        protected int endFrame = -1;
        protected bool changePosition;
        protected bool loop = true;
        protected float animLength = -1;
        protected bool visible = true;
        protected bool flicker;
        protected float changePositionLength;
        /// <summary>
        /// Target in tile units. Both axes are scaled by Map.TileWidth, so (3,2) with a tile width
        /// of 16 becomes pixel (48,32).
        /// </summary>
        protected Vector2 position = new Vector2(-1, -1);
        protected Vector2 startPosition;
        protected Vector2 velocity = Vector2.Zero;
        protected Timer stateTimer = new Timer();
        #region Constructors
        public ChangeSpriteAnimation(FieldScreen fieldScreen)
            : base(fieldScreen)
        { 

        }
        #endregion

        public override void BeginEvent()
        {
            SpriteAnimation spriteAnimation = fieldScreen.GetSpriteAnimation(spriteAnimationID);
            if (changePosition)
            {
                // Zero is also the value when ChangePositionLength is absent, so such an event
                // snaps to the target at once.
                if (changePositionLength == 0)
                {
                    spriteAnimation.Position = position * fieldScreen.Map.TileWidth;
                }
                else
                {
                    startPosition = spriteAnimation.Position;
                    stateTimer.Play(changePositionLength);
                }
            }

            if (contentName != string.Empty)
            {
                spriteAnimation.ChangeContent(contentName);
            }

            // The frame range is applied only when StartFrame was given; a missing EndFrame then
            // writes -1 as the end frame.
            if (startFrame >= 0)
            {
                spriteAnimation.EndFrame = endFrame;
                spriteAnimation.StartFrame = startFrame;
            }

            if (animLength > 0)
            {
                spriteAnimation.AnimLength = animLength;
            }
            // Velocity, Visible, Flicker and Loop are assigned on every run, so omitting them in
            // XML resets the sprite to zero velocity, visible, not flickering and looping.
            spriteAnimation.Velocity = velocity;

            spriteAnimation.Visible = visible;
            spriteAnimation.Flicker = flicker;
            spriteAnimation.Loop = loop;
            spriteAnimation.Play();

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if (changePosition)
            {
                if (changePositionLength == 0)
                {
                    EndEvent();
                }
                else
                {
                    stateTimer.Update(gameTime);
                    // The sprite is looked up again each frame. Halfway through a 1000 ms glide
                    // from (0,0) to (48,32), CounterPercent gives (24,16).
                    fieldScreen.GetSpriteAnimation(spriteAnimationID).Position = Vector2.Lerp(startPosition, position * fieldScreen.Map.TileWidth, stateTimer.CounterPercent);
                    if (stateTimer.Complete)
                        EndEvent();
                }
            }
            else
                EndEvent();

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // ID is required: a missing attribute makes .Value throw, and a non-integer makes
            // int.Parse throw.
            spriteAnimationID = int.Parse(node.Attribute("ID").Value);
            if (node.Attribute("ContentName") != null)
            {
                contentName = node.Attribute("ContentName").Value;
            }

            if (node.Attribute("StartFrame") != null)
            {
                startFrame = int.Parse(node.Attribute("StartFrame").Value);
            }

            if (node.Attribute("EndFrame") != null)
            {
                endFrame = int.Parse(node.Attribute("EndFrame").Value);
            }

            if (node.Attribute("Flicker") != null)
            {
                flicker = bool.Parse(node.Attribute("Flicker").Value);
            }

            if (node.Attribute("Position") != null)
            {
                changePosition = true;
                position = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
                // ChangePositionLength is read only together with Position, since a glide needs a
                // target.
                if (node.Attribute("ChangePositionLength") != null)
                {
                    changePositionLength = GaltaVikGame.ParseFloat(node.Attribute("ChangePositionLength").Value);
                }
            }

            if (node.Attribute("Loop") != null)
            {
                loop = bool.Parse(node.Attribute("Loop").Value);
            }

            if (node.Attribute("Velocity") != null)
            {
                velocity = GaltaVikGame.Vector2FromString(node.Attribute("Velocity").Value);
            }

            if (node.Attribute("Visible") != null)
            {
                visible = bool.Parse(node.Attribute("Visible").Value);
            }

            if (node.Attribute("AnimLength") != null)
            {
                animLength = GaltaVikGame.ParseFloat(node.Attribute("AnimLength").Value);
            }
            base.LoadXML(node);
        }
    }
}
