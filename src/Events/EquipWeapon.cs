/*
 * Event that, on BeginEvent, sets the player's weapon to the WeaponID read from its XML node and
 * then ends on its first Update; it reports itself as asynchronous.
 */
using System;
using Microsoft.Xna.Framework;

using TiledLib;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class EquipWeapon : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        int weaponID;

        public EquipWeapon(FieldScreen fieldScreen)
            :base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.WeaponID = weaponID;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // Throws if the WeaponID attribute is missing or not an integer.
            weaponID = int.Parse(node.Attribute("WeaponID").Value);
            base.LoadXML(node);
        }
    }
}
