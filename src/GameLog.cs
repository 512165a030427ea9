/*
 * Keeps one game's progress in memory and converts it to a GameLog XML element and back. Game code
 * sets flags and journal entries by ID, while each MapState holds a map's visit data and the
 * on/off states of its chests, switches and fences. CreateXML writes every collection as child
 * elements, and LoadXML clears each collection before reading, so loading replaces the log's
 * contents rather than merging into them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GaltaVik
{
    /// <summary>
    /// The progress of one game: flags, journal, the state of every visited map, where the player is and for how long they have played.
    /// Saved beside the Player in a saved game.
    /// </summary>
    public class GameLog
    {
        /// <summary>
        /// Keyed by map name; LoadXML uses each MapState's own name as the key, so a name repeated
        /// in the file keeps the last one.
        /// </summary>
        protected Dictionary<string, MapState> mapStates = new Dictionary<string, MapState>();
        protected Dictionary<int, bool> flags = new Dictionary<int, bool>();
        /// <summary>
        /// A list in the order entries were first set, which is also the order CreateXML writes
        /// them.
        /// </summary>
        protected List<JournalEntryState> journalEntryStates = new List<JournalEntryState>();

        public Dictionary<string, MapState> MapStates { get { return mapStates; } }
        public IEnumerable<JournalEntryState> JournalEntryStates { get { return journalEntryStates; } }
        public string MapName { get; set; }
        public string LevelName { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public AilmentType AilmentType { get; set; }

        public bool GetFlagState(int id)
        {
            bool value;
            // An ID never set reads as false, the same as one set to false.
            return flags.TryGetValue(id, out value) && value;
        }

        public void SetFlagState(int id, bool value)
        {
            flags[id] = value;
        }

        public JournalEntryState GetJournalEntry(int id)
        {
            return journalEntryStates.Find(j => j.ID == id);
        }

        public void SetJournalEntryState(int id, bool complete)
        {
            // Acquired is stamped with the play time only when the entry is first set; later calls
            // change just Complete.
            JournalEntryState state = GetJournalEntry(id);
            if (state == null)
            {
                state = new JournalEntryState();
                state.ID = id;
                state.Acquired = ElapsedTime;
                journalEntryStates.Add(state);
            }
            state.Complete = complete;
        }

        #region XMLLoading

        public XElement CreateXML()
        {
            // MapName and LevelName must be set, since XAttribute rejects a null value; TimeSpan
            // and bool values are written in XML form, which the casts in LoadXML read back.
            XElement node = new XElement("GameLog",
                new XAttribute("MapName", MapName),
                new XAttribute("LevelName", LevelName),
                new XAttribute("ElapsedTime", ElapsedTime),
                new XAttribute("AilmentType", AilmentType));

            foreach (KeyValuePair<int, bool> flag in flags)
                node.Add(new XElement("Flag", new XAttribute("ID", flag.Key), new XAttribute("Value", flag.Value)));

            foreach (JournalEntryState state in journalEntryStates)
                node.Add(new XElement("JournalEntryState", new XAttribute("ID", state.ID),
                    new XAttribute("Complete", state.Complete), new XAttribute("Acquired", state.Acquired)));

            foreach (MapState mapState in mapStates.Values)
            {
                XElement mapNode = new XElement("MapState", new XAttribute("MapName", mapState.MapName),
                    new XAttribute("VisitData", Convert.ToBase64String(mapState.VisitData)));
                AddStates(mapNode, "Chest", mapState.ChestStates);
                AddStates(mapNode, "Switch", mapState.SwitchStates);
                AddStates(mapNode, "Fence", mapState.FenceStates);
                node.Add(mapNode);
            }
            return node;
        }

        protected static void AddStates(XElement mapNode, string name, Dictionary<int, bool> states)
        {
            // One element per entry, such as <Chest ID="3" Value="true" /> for chest 3.
            foreach (KeyValuePair<int, bool> state in states)
                mapNode.Add(new XElement(name, new XAttribute("ID", state.Key), new XAttribute("Value", state.Value)));
        }

        public void LoadXML(XElement node)
        {
            MapName = node.Attribute("MapName").Value;
            LevelName = node.Attribute("LevelName").Value;
            ElapsedTime = (TimeSpan)node.Attribute("ElapsedTime");
            // The ailment was written as its enum name.
            AilmentType = (AilmentType)Enum.Parse(typeof(AilmentType), node.Attribute("AilmentType").Value);

            // Clearing first means a reused log holds only what the element contains.
            flags.Clear();
            foreach (XElement flagNode in node.Elements("Flag"))
                flags[(int)flagNode.Attribute("ID")] = (bool)flagNode.Attribute("Value");

            journalEntryStates.Clear();
            foreach (XElement stateNode in node.Elements("JournalEntryState"))
            {
                JournalEntryState state = new JournalEntryState();
                state.ID = (int)stateNode.Attribute("ID");
                state.Complete = (bool)stateNode.Attribute("Complete");
                state.Acquired = (TimeSpan)stateNode.Attribute("Acquired");
                journalEntryStates.Add(state);
            }

            mapStates.Clear();
            foreach (XElement mapNode in node.Elements("MapState"))
            {
                // LoadStates adds to the dictionaries this new MapState starts with.
                MapState mapState = new MapState(mapNode.Attribute("MapName").Value);
                mapState.VisitData = Convert.FromBase64String(mapNode.Attribute("VisitData").Value);
                LoadStates(mapNode, "Chest", mapState.ChestStates);
                LoadStates(mapNode, "Switch", mapState.SwitchStates);
                LoadStates(mapNode, "Fence", mapState.FenceStates);
                mapStates[mapState.MapName] = mapState;
            }
        }

        protected static void LoadStates(XElement mapNode, string name, Dictionary<int, bool> states)
        {
            foreach (XElement stateNode in mapNode.Elements(name))
                states[(int)stateNode.Attribute("ID")] = (bool)stateNode.Attribute("Value");
        }

        #endregion
    }
}
