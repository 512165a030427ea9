/*
 * Holds the player's control bindings, display flags, volumes, difficulty and the flash toggle.
 * LoadDefaults sets every field. CreateXBoxXML saves only the two volumes, Difficulty and
 * FlashEffectsEnabled as attributes of one Settings element, and LoadXBoxXML reads just those four
 * back. The bindings and display flags are therefore never saved, and LoadDefaults should run
 * before loading so they and any missing attributes hold values. Floats use the invariant culture
 * in both directions, so a value such as 0.25 round-trips in any locale.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;


namespace GaltaVik
{
    /// <summary>
    /// Various settings that can be modified in-game
    /// </summary>
    [Serializable]
    public struct BririVioSettings
    {
        public Buttons AttackButton;
        public Buttons JumpButton;
        public Buttons SpellButton;
        public Buttons ItemButton;
        public Buttons ShieldButton;
        public Buttons DashButton;
        public Buttons EquipNextSpellButton;
        public Buttons EquipPrevSpellButton;
        public Buttons ToggleMap;
        public Buttons BackButton;
        public Buttons ConfirmButton;
        public Buttons StatMenuButton;
        public Buttons UseMenuButton;
        public Keys[] AttackKeys;
        public Keys[] JumpKeys;
        public Keys[] DashKeys;
        public Keys[] SpellKeys;
        public Keys[] ItemKeys;
        public Keys[] EquipNextSpellKeys;
        public Keys[] EquipPrevSpellKeys;
        public Keys[] ToggleMapKeys;
        public Keys[] ConfirmKeys;
        public Keys[] BackKeys;
        public Keys[] DownKeys;
        public Keys[] UpKeys;
        public Keys[] LeftKeys;
        public Keys[] RightKeys;
        public Keys[] StatMenuKeys;
        public Keys[] UseMenuKeys;
        public bool FullScreen;
        public bool FullSizeWindow;
        public float BGMusicVolume;
        public float SFXVolume;
        public bool FlashEffectsEnabled;
        public int Difficulty;

        public void LoadXBoxXML(XDocument xDoc)
        {
            XElement settingsNode;
            // Takes the first Settings element found anywhere in the document. With none, indexing
            // the empty list throws ArgumentOutOfRangeException.
            settingsNode = new List<XElement>(xDoc.Descendants("Settings"))[0];

            // A missing attribute leaves the field's current value unchanged, which is why each
            // read is guarded.
            if (settingsNode.Attribute("BGMusicVolume") != null)
                BGMusicVolume = float.Parse(settingsNode.Attribute("BGMusicVolume").Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            if (settingsNode.Attribute("SFXVolume") != null)
                SFXVolume = float.Parse(settingsNode.Attribute("SFXVolume").Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            if (settingsNode.Attribute("Difficulty") != null)
                Difficulty = int.Parse(settingsNode.Attribute("Difficulty").Value);

            // bool.Parse ignores case, so it accepts the "True" or "False" text that CreateXBoxXML
            // writes.
            if (settingsNode.Attribute("FlashEffectsEnabled") != null)
                FlashEffectsEnabled = bool.Parse(settingsNode.Attribute("FlashEffectsEnabled").Value);

        }

        /// <summary>
        /// Builds a document holding a single Settings element. This is the shape LoadXBoxXML
        /// expects, though only four of the fields are written to it.
        /// </summary>
        public XDocument CreateXBoxXML()
        {
            XDocument xDoc = new XDocument();
            XElement optionNode = new XElement("Settings");
            // The invariant format writes 0.25 as "0.25" rather than a locale form like "0,25",
            // matching the parse in LoadXBoxXML.
            optionNode.Add(new XAttribute("BGMusicVolume", BGMusicVolume.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
            optionNode.Add(new XAttribute("SFXVolume", SFXVolume.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
            optionNode.Add(new XAttribute("Difficulty", Difficulty.ToString()));
            optionNode.Add(new XAttribute("FlashEffectsEnabled", FlashEffectsEnabled.ToString()));
            xDoc.Add(optionNode);
            return xDoc;
        }
        /// <summary>
        /// Overwrites every field and allocates fresh key arrays on each call. Some inputs are
        /// shared: B is both Jump and Back, A is both Attack and Confirm, Enter is both Attack and
        /// Confirm, and Escape is both Back and UseMenu.
        /// </summary>
        public void LoadDefaults()
        {
            BGMusicVolume = .25f;
            SFXVolume = .25f;
            Difficulty = 2;

            AttackButton = Buttons.A;
            JumpButton = Buttons.B;
            SpellButton = Buttons.X;
            ItemButton = Buttons.Y;
            ShieldButton = Buttons.RightTrigger;
            DashButton = Buttons.LeftTrigger;
            EquipNextSpellButton = Buttons.RightShoulder;
            EquipPrevSpellButton = Buttons.LeftShoulder;
            ToggleMap = Buttons.RightStick;
            BackButton = Buttons.B;
            ConfirmButton = Buttons.A;
            StatMenuButton = Buttons.Start;
            UseMenuButton = Buttons.Back;
            // Keys are arrays so an action can list several keys, for example Dash takes either
            // Alt key and each direction takes a letter or an arrow.
            AttackKeys = new Keys[] { Keys.Enter };
            JumpKeys = new Keys[] { Keys.Space };
            DashKeys = new Keys[] { Keys.LeftAlt, Keys.RightAlt };
            SpellKeys = new Keys[] { Keys.Z};
            ItemKeys = new Keys[] { Keys.X };
            EquipNextSpellKeys = new Keys[] {Keys.PageDown};
            EquipPrevSpellKeys = new Keys[] { Keys.PageUp };
            ToggleMapKeys = new Keys[] { Keys.M };
            ConfirmKeys = new Keys[] { Keys.Enter };
            BackKeys = new Keys[] { Keys.Escape };
            DownKeys = new Keys[] { Keys.S, Keys.Down };
            UpKeys = new Keys[] { Keys.W, Keys.Up };
            LeftKeys = new Keys[] { Keys.A, Keys.Left };
            RightKeys = new Keys[] { Keys.D, Keys.Right };
            StatMenuKeys = new Keys[] { Keys.E };
            UseMenuKeys = new Keys[] { Keys.Escape };
            FullScreen = false;
            FullSizeWindow = true;
            FlashEffectsEnabled = true;
        }
    }
}
