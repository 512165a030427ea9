/*
 * Builds an equippable, non-usable item from an XML element. The base constructor handles the
 * shared item data. This constructor then reads every StatBonus element in the subtree into a stat
 * and value pair, and every EffectBonus element into an enum value. HasEffectBonus scans that
 * second array linearly. Either array stays null when the XML has no matching elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace GaltaVik.Items
{
    public class Accessory:Item
    {
        

        #region Field Members

        protected StatBonus[] statBonuses;
        protected EffectBonus[] effectBonuses;

        public override bool Equippable
        {
            get { return true; }
        }

        public override bool Useable
        {
            get { return false; }
        }

        public StatBonus[] StatBonuses
        {
            get { return statBonuses; }
        }

        public EffectBonus[] EffectBonuses
        {
            get { return effectBonuses; }
        }


        #endregion

        #region Methods



        /// <summary>
        /// Returns false when no effect bonuses were loaded, because the array is then null.
        /// </summary>
        public bool HasEffectBonus(EffectBonus effectBonus)
        {
            if (effectBonuses != null)
            {
                for (int i = 0; i < effectBonuses.Length; i++)
                {
                    if (effectBonuses[i] == effectBonus)
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Initialization

        public Accessory(XElement itemNode) : base(itemNode)
        {

            StatBonus[] sBonuses = null;
            // Descendants searches the whole subtree, not only direct children, so nested
            // StatBonus elements are counted too.
            List<XElement> bonusNodes = new List<XElement>(itemNode.Descendants("StatBonus"));

            if (bonusNodes.Count > 0)
            {
                sBonuses = new StatBonus[bonusNodes.Count];
                int j = 0;
                foreach (XElement bNode in bonusNodes)
                {
                    // The stat name is parsed case-insensitively, so "str" matches STR. A missing
                    // Stat attribute makes .Value throw on null. An unknown name throws
                    // ArgumentException.
                    StatTypes stat = (StatTypes)Enum.Parse(typeof(StatTypes), bNode.Attribute("Stat").Value, true);
                    // The Value attribute must be an integer string, otherwise int.Parse throws
                    // FormatException.
                    int value = int.Parse(bNode.Attribute("Value").Value);
                    sBonuses[j++] = new StatBonus(value, stat);
                }
            }

            // Left null when there are no StatBonus elements, so readers of StatBonuses must
            // handle null.
            statBonuses = sBonuses;

            List<XElement> eBonusNodes = new List<XElement>(itemNode.Descendants("EffectBonus"));

            // With no EffectBonus elements, effectBonuses keeps its default of null.
            if (eBonusNodes.Count > 0)
            {
                effectBonuses = new EffectBonus[eBonusNodes.Count];
                int j = 0;
                foreach (XElement eBNode in eBonusNodes)
                {
                    EffectBonus effectBonus = (EffectBonus)Enum.Parse(typeof(EffectBonus),
                        eBNode.Attribute("Effect").Value, true);
                    effectBonuses[j++] = effectBonus;
                }
            }
        }



        #endregion
    }
}
