/*
 * Adds or updates one journal entry in the game log. A popup tip appears only when something
 * changes, and the first Update ends the event.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class SetJournalEntryState : Event
    {
        #region Abstract Implementation
        public override bool Asynchronous
        {
            get { return true; }
        }
        #endregion
        #region VarsConst

        bool entryComplete = true;
        int journalEntryID;
        bool updateOnly;
        #endregion

        #region Constructors
        public SetJournalEntryState(FieldScreen fieldScreen) : base(fieldScreen) { }
        #endregion

        public override void BeginEvent()
        {
            JournalEntryState state = GaltaVikGame.GameLog.GetJournalEntry(journalEntryID);
            // No entry with UpdateOnly false adds it, and no entry with UpdateOnly true does
            // nothing. An existing entry is rewritten only if its completion flag differs, so
            // repeating the event with the same state shows no popup.
            if (state == null)
            {
                if (!updateOnly)
                {
                    fieldScreen.ShowPopupTip("Journal entry added.");
                    GaltaVikGame.GameLog.SetJournalEntryState(journalEntryID, entryComplete);
                }
            }
            else
            {
                if (state.Complete != entryComplete)
                {
                    fieldScreen.ShowPopupTip("Journal entry updated.");
                    GaltaVikGame.GameLog.SetJournalEntryState(journalEntryID, entryComplete);
                }
            }

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            journalEntryID = int.Parse(node.Attribute("ID").Value);
            // Any State value other than exactly "Complete", such as "Incomplete" or "complete",
            // yields false. State and ID are required attributes.
            entryComplete = node.Attribute("State").Value == "Complete";
            if (node.Attribute("UpdateOnly") != null)
            {
                updateOnly = bool.Parse(node.Attribute("UpdateOnly").Value);
            }

            base.LoadXML(node);
        }
    }
}
