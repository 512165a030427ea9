/*
 * Computes a 2D steering force for one Avatar by adding up whichever behaviors are switched on.
 * Seek, Arrive and Flee all steer relative to the single shared Target, and Wander keeps its own
 * random direction between calls. After the sum is built, wall avoidance probes the map around the
 * avatar and replaces the whole sum whenever it finds a blocked side. Enemy avoidance is then
 * added on top, so its push survives a wall override. The caller sets Target and the Enable
 * switches before calling Calculate, typically once per update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class SteeringBehaviors
    {
        /// <summary>
        /// Seeded from the clock in the constructor; the behaviors below draw their numbers from
        /// GaltaVikGame.Random instead.
        /// </summary>
        protected Random random;
        protected Avatar avatar;
        protected Vector2 target;
        /// <summary>
        /// Counts Wander calls rather than time. It starts at 0, so the first Wander call picks a
        /// fresh direction.
        /// </summary>
        protected float wanderTimer;


        #region Steering Behavior Switches
        /// <summary>
        /// Sets whether or not the Wander steering behavior is enabled
        /// </summary>
        public bool EnableWander { get; set; }

        /// <summary>
        /// Sets whether or not the Seek steering behavior is enabled
        /// </summary>
        public bool EnableSeek { get; set; }
   

        /// <summary>
        /// Sets whether or not the Arrive steering behavior is enabled
        /// </summary>
        public bool EnableArrive { get; set; }


        /// <summary>
        /// Sets wether or not the WallAvoid behavior is enabled.
        /// </summary>
        public bool EnableWallAvoid { get; set; }

        /// <summary>
        /// Sets wether or not the EnemyAvoid behavior is enabled.
        /// </summary>
        public bool EnableEnemyAvoid { get; set; }

        /// <summary>
        /// Sets wether or not the Flee behavior is enabled.
        /// </summary>
        public bool EnableFlee { get; set; }

        /// <summary>
        /// Radius around Target inside which Flee produces a force; beyond it Flee returns zero.
        /// </summary>
        public float FleeDistance
        {
            get { return fleeDistance; }
            set { fleeDistance = value; }
        }
        protected float fleeDistance = 40.0f;
        #endregion

        /// <summary>
        /// Length of the vector Wander returns, and the radius WanderOld projects its jittered
        /// target onto.
        /// </summary>
        protected float wanderRadius = 21;
        protected float wanderDistance = 10.0f;
        protected float wanderJitter = 0.1f;
        /// <summary>
        /// Starting components lie in [0, 1). Wander replaces this value on its first call because
        /// wanderTimer starts at 0.
        /// </summary>
        protected Vector2 wanderTarget = new Vector2(
            (float)GaltaVikGame.Random.NextDouble(),
            (float)GaltaVikGame.Random.NextDouble());

        /// <summary>
        /// Sets the target of the steering behavior
        /// </summary>
        public Vector2 Target
        {
            get { return target; }
            set { target = value; }
        }

        
        /// <summary>
        /// Initializes a new instance of the SteeringBehavior class
        /// </summary>
        /// <param name="avatar">The avatar that this steering behavior applies to</param>
        public SteeringBehaviors(Avatar avatar)
        {
            this.avatar = avatar;
            random = new Random((int)DateTime.Now.Ticks);
        }

        #region Steering Behaviors

        /// <summary>
        /// Order matters here. Seek, Arrive, Wander and Flee are summed first. A non-zero wall
        /// avoidance result then discards that sum entirely, and enemy avoidance is added last.
        /// With no switches on, the result is Vector2.Zero.
        /// </summary>
        public Vector2 Calculate()
        {
            Vector2 steeringForce = Vector2.Zero;


            if (this.EnableSeek)
            {
                steeringForce += Seek(target);
            }
            if (this.EnableArrive)
            {
                steeringForce += Arrive(target);
            }
            if (this.EnableWander)
            {
                steeringForce += Wander();
            }
            if (this.EnableFlee)
            {
                steeringForce += Flee(target);
            }

            if (EnableWallAvoid)
            {
                // The running sum is passed in so WallAvoidance can cancel its vertical part when
                // the avatar is boxed in above and below.
                Vector2 wallAvoid = WallAvoidance(steeringForce);
                if (wallAvoid.Length() != 0)
                {
                    steeringForce = wallAvoid;
                }
            }
            if (this.EnableEnemyAvoid)
            {
                steeringForce += EnemyAvoidance();
            }
            
            return steeringForce;
        }
        /// <summary>
        /// Maps NextDouble's [0, 1) onto [-1, 1): for example, 0.25 gives 0.25 * 2 - 1 = -0.5.
        /// </summary>
        protected float RandomClamped()
        {
            return (float)((GaltaVikGame.Random.NextDouble() * 2.0) - 1.0);
        }

        /// <summary>
        /// Returns a fixed vector of length wanderRadius in world axes, ignoring the avatar's
        /// heading and position. The direction changes only after 2000 calls. Because wanderJitter
        /// scales both components equally, normalizing cancels it, and only the random direction
        /// remains.
        /// </summary>
        protected Vector2 Wander()
        {
           
            if (wanderTimer <= 0)
            {
                wanderTarget = new Vector2(RandomClamped() * wanderJitter, RandomClamped() * wanderJitter);
                wanderTarget.Normalize();
                wanderTarget *= wanderRadius;
                // Holds the new direction for the next 2000 calls, since the else branch subtracts
                // one per call.
                wanderTimer = 2000;
            }
            else
            {
                wanderTimer--;
            }

          
            return wanderTarget;
        }
        /// <summary>
        /// Classic wander: nudges the stored target by up to ±wanderJitter per axis and snaps it
        /// back onto the circle of radius wanderRadius. It then pushes the circle wanderDistance
        /// ahead along the local X axis and rotates and translates it into world space using the
        /// avatar's heading and position.
        /// </summary>
        protected Vector2 WanderOld()
        {
            if (wanderTimer <= 0)
            {
                wanderTarget += new Vector2(
                    RandomClamped() * wanderJitter,
                    RandomClamped() * wanderJitter);
                wanderTarget.Normalize();
                wanderTarget *= wanderRadius;
                // Re-jitters every 1000 calls, half the hold time of Wander.
                wanderTimer = 1000;
            }
            else
            {
                wanderTimer--;
            }

            Vector2 target = wanderTarget + new Vector2(wanderDistance, 0);
            // Heading angle in radians from the heading vector. It rotates the local offset so
            // that +X points where the avatar faces.
            float heading = (float)Math.Atan2(avatar.Heading.Y, avatar.Heading.X);
            Vector2 wanderWorldTarget = Vector2.Transform(target,
                Matrix.CreateRotationZ(heading) *
                Matrix.CreateTranslation(avatar.Position.X, avatar.Position.Y, 0));

            // Converts the world-space wander point back into an offset from the avatar, which is
            // the force returned.
            Vector2 ret = wanderWorldTarget - avatar.Position;

            if (avatar.FieldScreen.CameraLocked)
            {
                if (avatar.Position.Y - avatar.SpriteHeight / 2 >= avatar.FieldScreen.Camera.Y)
                {
                    float farthestPointFromCameraLockedVertically = avatar.Position.Y + avatar.SpriteHeight / 2;
                    float camY = avatar.FieldScreen.Camera.Y;
                }
                if (avatar.Position.X - avatar.SpriteWidth / 2 >= avatar.FieldScreen.Camera.X)
                {
                    float farthestPointFromCameraLockedHorizontally = avatar.Position.X + avatar.SpriteWidth / 2;
                    float camX = avatar.FieldScreen.Camera.X;
                }
            }

            return ret;
        }

        /// <summary>
        /// The seek steering behavior
        /// </summary>
        /// <param name="target">The seek target</param>
        /// <returns>The steering force</returns>
        protected Vector2 Seek(Vector2 target)
        {
            // Points from the avatar to the target at full MaxSpeed. Subtracting the current
            // velocity gives the correction force, which is zero once the avatar already moves
            // that way at top speed.
            Vector2 desiredVelocity = target - avatar.Position;
            // Closer than about 0.0316 units (the square root of 0.001), the direction is treated
            // as zero and no force is applied; this also keeps Normalize off a zero vector.
            if (desiredVelocity.LengthSquared() < 0.001f)
            {
                return Vector2.Zero;
            }
            desiredVelocity.Normalize();
            desiredVelocity *= avatar.MaxSpeed;
            return desiredVelocity - avatar.Velocity;
        }

        protected Vector2 Arrive(Vector2 target)
        {

            // Deceleration and the tweaker multiply to 0.3, so speed = dist / 0.3. For example, 3
            // units away gives a speed of 10, capped at MaxSpeed. Only within 0.3 * MaxSpeed of
            // the target does the avatar slow down.
            float deceleration = 1.0f;
            Vector2 toTarget = target - avatar.Position;
            float dist = toTarget.Length();

            if (dist > 0)
            {
                const float decelerationTweaker = 0.3f;
                float speed = dist / (deceleration * decelerationTweaker);
                speed = Math.Min(speed, avatar.MaxSpeed);
                // Multiplying by speed / dist rescales toTarget to length speed. The dist > 0
                // guard above keeps this from dividing by zero.
                Vector2 DesiredVelocity = toTarget * speed / dist;
                return DesiredVelocity - avatar.Velocity;
            }

            return Vector2.Zero;
        }

        protected Vector2 Flee(Vector2 target)
        {
            
            // Uses a strict greater-than test, so a target exactly fleeDistance away (40 by
            // default) still triggers fleeing.
            if (Vector2.Distance(avatar.Position, target) > fleeDistance)
            {
                return Vector2.Zero;
            }

            // Reverses the Seek direction: full MaxSpeed away from the target, minus the current
            // velocity.
            Vector2 desiredVelocity = avatar.Position - target;
            desiredVelocity.Normalize();
            desiredVelocity *= avatar.MaxSpeed;


            return desiredVelocity - avatar.Velocity;

            
        }

        /// <summary>
        /// Checks 10-pixel strips on the four sides of the collision rectangle against other live,
        /// visible, enabled enemies. Any hit pushes at half MaxSpeed away from that side. Each axis
        /// is set at most once, so the first enemy found on an axis decides it and later ones
        /// cannot change or add to it.
        /// </summary>
        protected Vector2 EnemyAvoidance()
        {
            int avoidDistance = 10;
            float avoidSpeed = avatar.MaxSpeed * 0.5f;
            Rectangle avoidLeft = new Rectangle(
                avatar.CollisionWorldSpaceRectangle.X - avoidDistance,
                avatar.CollisionWorldSpaceRectangle.Y,
                avoidDistance,
                avatar.CollisionWorldSpaceRectangle.Height);

            Rectangle avoidRight = new Rectangle(
               avatar.CollisionWorldSpaceRectangle.Right,
               avatar.CollisionWorldSpaceRectangle.Y,
               avoidDistance,
               avatar.CollisionWorldSpaceRectangle.Height);

            Rectangle avoidAbove = new Rectangle(
               avatar.CollisionWorldSpaceRectangle.X,
               avatar.CollisionWorldSpaceRectangle.Y - avoidDistance,
               avatar.CollisionWorldSpaceRectangle.Width,
               avoidDistance);

            Rectangle avoidBelow = new Rectangle(
               avatar.CollisionWorldSpaceRectangle.X,
               avatar.CollisionWorldSpaceRectangle.Bottom,
               avatar.CollisionWorldSpaceRectangle.Width,
               avoidDistance); 

            Vector2 ret = Vector2.Zero;
            Enemy current;

            for (int i = 0; i < avatar.FieldScreen.ActiveEnemies.Count; i++)
            {
                current = avatar.FieldScreen.ActiveEnemies[i];
                // Skips the avatar itself, which can appear in the enemy list, along with
                // disabled, off-screen and dead enemies.
                if (current != avatar && current.Enabled && current.InView && current.CurrentStateType != AvatarStateType.Dead)
                {
                    // When enemies sit both above and below, the above strip is tested first and
                    // wins; the same holds for left before right.
                    if (ret.Y == 0)
                    {
                        if (avoidAbove.Intersects(current.CollisionWorldSpaceRectangle))
                        {
                            // Positive Y moves away from an enemy in the strip with smaller Y,
                            // which lies above in XNA's downward-growing screen coordinates.
                            ret.Y = avoidSpeed;
                        }
                        else if (avoidBelow.Intersects(current.CollisionWorldSpaceRectangle))
                        {
                            ret.Y = -avoidSpeed;
                        }
                    }
                    if (ret.X == 0)
                    {
                        if (avoidLeft.Intersects(current.CollisionWorldSpaceRectangle))
                        {
                            ret.X = avoidSpeed;
                        }
                        else if (avoidRight.Intersects(current.CollisionWorldSpaceRectangle))
                        {
                            ret.X = -avoidSpeed;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Probes map walkability 10 pixels beyond each edge. Each blocked side adds MaxSpeed
        /// pointing away from it, so opposite blocked sides cancel on that axis. Horizontal probes
        /// use the top and bottom of the environment collision box; vertical probes use the left
        /// edge, right edge and middle of the sprite width.
        /// </summary>
        protected Vector2 WallAvoidance(Vector2 currentForce)
        {
            Vector2 ret = Vector2.Zero;
            int avoidDistance = 10;

            bool left = false;
            bool right = false;
            bool up = false;
            bool down = false;

            Rectangle environmentCollisionBox =
                avatar.GetEnvironmentCollisionBox(avatar.Position);

            if (!avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X - avoidDistance),
                environmentCollisionBox.Top) ||
                !avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X - avoidDistance),
                environmentCollisionBox.Bottom))
            {
                left = true;
                ret.X += avatar.MaxSpeed;
            }
            // Offsets by SpriteWidth, treating Position as the sprite's left edge, unlike the left
            // probe, which starts from Position.X.
            if (!avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X + avatar.SpriteWidth + avoidDistance),
                environmentCollisionBox.Top) ||
                !avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X + avatar.SpriteWidth + avoidDistance),
                environmentCollisionBox.Bottom))
            {
                right = true;
                ret.X -= avatar.MaxSpeed;
            }
            if (!avatar.FieldScreen.MapWalkable((int)avatar.Position.X,
                (int)(avatar.Position.Y - avoidDistance)) ||
                !avatar.FieldScreen.MapWalkable((int)avatar.Position.X +
                avatar.SpriteWidth, (int)(avatar.Position.Y - avoidDistance)) ||
                !avatar.FieldScreen.MapWalkable((int)avatar.Position.X +
                avatar.SpriteWidth / 2, (int)(avatar.Position.Y - avoidDistance)))
            {
                up = true;
                ret.Y += avatar.MaxSpeed;
            }
            if (!avatar.FieldScreen.MapWalkable(
                (int)avatar.Position.X,
                (int)avatar.Position.Y + avatar.SpriteHeight + avoidDistance) ||
                !avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X + avatar.SpriteWidth),
                (int)avatar.Position.Y + avatar.SpriteHeight + avoidDistance) ||
                !avatar.FieldScreen.MapWalkable(
                (int)(avatar.Position.X + avatar.SpriteWidth / 2),
                (int)avatar.Position.Y + avatar.SpriteHeight + avoidDistance))
                
            {
                down = true;
                ret.Y -= avatar.MaxSpeed;
            }


            // Blocked above and below sums Y to zero. If the avatar is also standing still, Y
            // becomes the negated incoming force; otherwise Y stays zero.
            if(up)
            {
                if (down)
                {
                    if (avatar.Velocity.Length() == 0)
                    {
                        ret.Y = -currentForce.Y;
                    }
                }
            }

            return ret;
        }

        
        #endregion

        #region Misc Methods

        /// <summary>
        /// Turns off all steering behaviors
        /// </summary>
        public void ClearAllBehaviors()
        {
            this.EnableArrive = false;
            this.EnableFlee = false;
            this.EnableSeek = false;
            this.EnableWander = false;
        }

        #endregion
    }
}
