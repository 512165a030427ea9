using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    /// <summary>
    /// Unloads an npc from the current map
    /// </summary>
    class UnloadNPC : Event
    {
        #region Properties
        public override bool Asynchronous
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Construct a new UnloadNPC event
        /// </summary>
        /// <param name="fieldScreen">The field screen</param>
        public UnloadNPC(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        protected int instanceID;

        private NPC npc;

        #region Methods

        public override void BeginEvent()
        {
            // The instanceID comes from LoadXML, and it stays 0 if the XML was never loaded.
            npc = this.fieldScreen.GetNPCByInstanceID(instanceID);
            this.fieldScreen.NPCs.Remove(npc);

            base.BeginEvent();
        }

        #endregion

        /// <summary>
        /// Handle loading of xml
        /// </summary>
        /// <param name="node">The xelement to load from</param>
        public override void LoadXML(XElement node)
        {
            // A missing InstanceID attribute makes .Value throw, and a non-integer value makes
            // int.Parse throw.
            this.instanceID = int.Parse(node.Attribute("InstanceID").Value);
            base.LoadXML(node);
        }

        /// <summary>
        /// Update the event
        /// </summary>
        /// <param name="gameTime">The gametime</param>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The NPC was already removed in BeginEvent, so the event ends on its first update.
            this.EndEvent();
            base.Update(gameTime);
        }
    }
}
