using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik
{
    /// <summary>
    /// Manages SoundEffects and SoundEffectInstances.
    /// </summary>
    public class SoundEffectManager
    {
        #region Properties
        public int InstanceCount
        {
            get
            {
                int count = 0;
                // The keyList is null until the first registration, so the count is 0 before then.
                if (keyList != null)
                {
                    for (int i = 0; i < keyList.Length; i++)
                    {
                        count += soundEffects[keyList[i]].InstanceCount;
                    }
                }
                return count;
            }
        }
        #endregion

        #region Private Fields
        private ContentManager content;
        private Dictionary<string, SoundEffectInstanceManager> soundEffects =
            new Dictionary<string, SoundEffectInstanceManager>();
        /// <summary>
        /// This snapshot of the dictionary keys is rebuilt on every RegisterSound call, including
        /// calls that repeat an existing name.
        /// </summary>
        private string[] keyList = null;

        /// <summary>
        /// Instances stay referenced here until Update sees them stopped, so Update must run
        /// regularly or the list keeps growing.
        /// </summary>
        private List<SoundEffectInstance> playingInstances =
            new List<SoundEffectInstance>();
        #endregion

        /// <summary>
        /// Constructs a new SoundEffectManager.
        /// </summary>
        public SoundEffectManager(ContentManager content)
        {
            this.content = content;
        }

        /// <summary>
        /// Registers a sound using a name and location for lookup.
        /// Only registered sounds can be played. This should be called
        /// in LoadContent().
        /// </summary>
        public void RegisterSound(string soundName, string path)
        {
            RegisterSound(soundName, path, false);
        }

        /// <summary>
        /// Registers a sound using a name and location for lookup.
        /// Only registered sounds can be played. This should be called
        /// in LoadContent(). Loops.
        /// </summary>
        public void RegisterSound(string soundName, string path, bool looped)
        {
            // When a name is registered twice, the first registration is kept and the later path
            // and looped values are ignored.
            if (!soundEffects.ContainsKey(soundName))
            {
                SoundEffect soundEffect =
                    content.Load<SoundEffect>(path);

                SoundEffectInstanceManager soundEffectInstanceManager =
                    new SoundEffectInstanceManager(soundEffect, looped, this);

                soundEffects[soundName] = soundEffectInstanceManager;
                soundEffectInstanceManager.GetInstance();
            }

            this.keyList = soundEffects.Keys.ToArray();
        }

        public void StopAllInstances(string soundName)
        {
            // An unregistered name throws KeyNotFoundException here, whereas GetInstance and
            // PlaySound return null for it.
            soundEffects[soundName].StopAllInstances();
        }

        public void StopAll()
        {
            foreach (SoundEffectInstanceManager instanceManager in soundEffects.Values)
                instanceManager.StopAllInstances();
        }

        /// <summary>
        /// Gets an instance of a sound effect by the name of
        /// the sound.
        /// </summary>
        public SoundEffectInstance GetInstance(string soundName)
        {
            // This returns null for an unregistered name, so callers must check the result.
            if (soundEffects.ContainsKey(soundName) && soundEffects[soundName] != null)
            {
                return soundEffects[soundName].GetInstance();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Plays a sound, provided that it was registered.
        /// </summary>
        public SoundEffectInstance PlaySound(string soundName)
        {
            if (soundEffects.ContainsKey(soundName) && soundEffects[soundName] != null)
            {
                SoundEffectInstance instance = soundEffects[soundName].GetInstance();
                this.playingInstances.Add(instance);

                instance.Play();

                return instance;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes stopped instances from the list of playing sounds.
        /// </summary>
        public void Update()
        {
            // Iterating backwards keeps RemoveAt from shifting items that have not been checked
            // yet.
            for (int i = playingInstances.Count - 1; i >= 0; i--)
            {
                if (playingInstances[i].State == SoundState.Stopped)
                {
                    playingInstances.RemoveAt(i);
                }
            }
        }
    }
}
