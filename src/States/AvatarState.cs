/*
 * Base for an avatar's states: it keeps the owning avatar and offers empty lifecycle hooks that
 * subclasses override. Movement is refused unless a subclass overrides AllowMovement.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    public class AvatarState
    {
        public Avatar avatar;

        public virtual bool AllowMovement
        {
            get
            {
                return false;
            }
        }

        public AvatarState(Avatar avatar)
        {
            this.avatar = avatar;
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {

        }

        public virtual void BeginState()
        {
        }

        public virtual void EndState()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }
}
