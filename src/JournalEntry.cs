/*
 * Data holder pairing a numeric ID with a message.
 */
namespace GaltaVik
{
    public class JournalEntry
    {
        public int ID { get; set; }
        public string Message { get; set; }

        public JournalEntry()
        {
        }
    }
}
