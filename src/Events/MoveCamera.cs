/*
 * Moves the camera to a tile position in one of three ways. When speed is 0 it jumps there at once
 * and ends on the next Update. In lerp mode it interpolates from the starting position over a
 * timer whose length is the XML Speed. Otherwise it steps a fixed amount per Update, first along Y
 * and then along X. BeginEvent records the start point and target that Update uses.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class MoveCamera : Event
    {
        protected Vector2 mapPosition;
        public float Speed
        {
            get { return speed; }
        }

        protected float speed;
        protected Vector2 position;
        protected Vector2 startPosition;
        protected bool asynchronous;
        protected bool lerp;
        protected Timer timer = new Timer();

        public override bool Asynchronous
        {
            get { return asynchronous; }
        }

        public MoveCamera(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            startPosition = fieldScreen.Camera;
            // Converts the tile target to pixels, using the tile width for X and the tile height
            // for Y.
            position = new Vector2(mapPosition.X * fieldScreen.Map.TileWidth, mapPosition.Y * fieldScreen.Map.TileHeight);

            if (speed == 0)
                fieldScreen.SetCamera(position);
            else
                timer.Play(speed);

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if (speed == 0)
                EndEvent();
            else if (lerp)
            {
                timer.Update(gameTime);
                if (timer.Complete)
                    EndEvent();
                else
                {
                    // CounterPercent is the fraction of the timer that has elapsed. For example,
                    // 0.25 puts the camera a quarter of the way from the start to the target.
                    Vector2 newPosition = Vector2.Lerp(startPosition, position, timer.CounterPercent);
                    fieldScreen.SetCamera(newPosition);
                }
            }
            else
            {
                // find the diff between where you are and where you want to go
                Vector2 diff = position - fieldScreen.Camera;

                // If goal camera position is != to current position
                Vector2 tempCamera = fieldScreen.Camera;

                // Y is finished before X changes, so the camera moves along an L-shaped path. Each
                // call moves at most speed, and the last step snaps to the target. For example,
                // going from Y=0 to 100 at speed 30 passes through 30, 60, 90 and then 100.
                if (tempCamera.Y != position.Y)
                {
                    if (diff.Y > speed)
                        tempCamera.Y = tempCamera.Y + speed;
                    else if (diff.Y < -speed)
                        tempCamera.Y = tempCamera.Y - speed;
                    else
                        tempCamera.Y = position.Y;
                }
                else
                {
                    if (diff.X > speed)
                        tempCamera.X = tempCamera.X + speed;
                    else if (diff.X < -speed)
                        tempCamera.X = tempCamera.X - speed;
                    else
                        tempCamera.X = position.X;
                }

                diff = position - tempCamera;
                // Measured after the snap, so the length becomes exactly zero once both axes
                // match, and the event ends.
                float length = diff.Length();

                fieldScreen.SetCamera(tempCamera);

                // If the camera has reached the goal, then stop moving
                if (length == 0)
                    EndEvent();
            }

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            mapPosition = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
            // Speed is divided by 1000. In step mode this gives the distance per Update call,
            // whatever time has passed. For example, 2000 gives 2 per call.
            speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value) / 1000f;

            // The event is synchronous unless the XML says otherwise.
            if (node.Attribute("Asynchronous") != null)
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            if (node.Attribute("Lerp") != null)
            {
                lerp = bool.Parse(node.Attribute("Lerp").Value);
                // Undoes the division, so in lerp mode the raw XML value becomes the timer length
                // passed to Play.
                if (lerp)
                    speed *= 1000;
            }

            base.LoadXML(node);
        }
    }
}
