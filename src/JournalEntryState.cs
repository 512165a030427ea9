/*
 * Record of a journal entry's ID, whether it is complete, and the time span stored when it was
 * acquired.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class JournalEntryState
    {
        public TimeSpan Acquired { get; set; }
        public int ID { get; set; }
        public bool Complete { get; set; }

        public JournalEntryState()
        {
        }
    }
}
