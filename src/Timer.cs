/*
 * Counts elapsed game milliseconds for an owner that polls it: Play sets a duration and zeroes the
 * counter, Update adds elapsed time until the counter reaches the duration, and Complete, Running
 * and CounterPercent report the progress. Stop jumps straight to completion.
 */
using GaltaVik;
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class Timer
    {
        protected float counter;

        protected float duration;

        protected bool running;

        public float Duration
        {
            get
            {
                return duration;
            }
        }

        public bool Running
        {
            get
            {
                return running;
            }
        }

        public float Counter
        {
            get
            {
                return counter;
            }
        }

        public float CounterPercent
        {
            get
            {
                return counter / duration;
            }
        }

        public bool Complete
        {
            get
            {
                return counter >= duration;
            }
        }

        public void Play(float duration)
        {
            counter = 0f;
            this.duration = duration;
            running = true;
        }

        public void Stop()
        {
            counter = duration;
            running = false;
        }

        public void Update(GameTime gameTime)
        {
            // The last tick can overshoot: 990 + 16 ms against 1000 gives 1006, so CounterPercent
            // can slightly exceed 1.
            if (!Complete)
            {
                counter += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            if (counter >= duration)
            {
                running = false;
            }
        }
    }
}
