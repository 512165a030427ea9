using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    /// <summary>
    /// Creating multiple instances of the same sound effect is one way to play that sound effect
    /// multiple times, but you don't know which instances are from that sound effect when you
    /// delete them. This class should solve this problem since you'll be creating all instances
    /// of the sound effect from this class.
    /// </summary>
    public class SoundEffectInstanceManager
    {
        List<SoundEffectInstance> instances = new List<SoundEffectInstance>();

        SoundEffect soundEffect;
        SoundEffectManager soundEffectManager;
        bool looped;
        public int InstanceCount
        {
            get { return instances.Count; }
        }

        public SoundEffectInstanceManager(SoundEffect soundEffect, bool looped, SoundEffectManager soundEffectManager)
        {
            this.soundEffect = soundEffect;
            this.looped = looped;
            this.soundEffectManager = soundEffectManager;
        }


        /// <summary>
        /// Finds an instance of the sound not currently in use. If none can be found, creates one and adds it to the list.
        /// If a new instance cannot be created, then use the oldest instance (a first instance is always created)
        /// </summary>
        /// <returns></returns>
        public SoundEffectInstance GetInstance()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                // Only Stopped instances are reused; paused ones stay reserved for whoever paused
                // them.
                if (instances[i].State == SoundState.Stopped)
                {
                    /// *** Stay consistent!!! ***
                    instances[i].Volume = GaltaVikGame.SFXVolume;

                    return instances[i];
                }
            }

            // The Count == 0 test guarantees at least one instance exists, so instances[0] in the
            // else branch is always valid even when the shared count is already at 299 or more.
            if (soundEffectManager.InstanceCount < 299 || instances.Count == 0)
            {
                instances.Add(soundEffect.CreateInstance());

                // IsLooped is set only at creation; reused instances keep it.
                instances[instances.Count - 1].IsLooped = looped;

                /// *** Stay consistent!!! ***
                instances[instances.Count - 1].Volume = GaltaVikGame.SFXVolume;

                return instances[instances.Count - 1];
            }
            else
            {
                // Every instance is busy here, so the first one created is cut off and handed back
                // stopped for the caller to restart.
                instances[0].Stop();
                return instances[0];
            }
        }

        public void StopAllInstances()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                if (instances[i].State != SoundState.Stopped)
                {
                    instances[i].Stop();
                }
            }
        }
    }
}
