/*
 * A synchronous event that adds nothing of its own to the base Event's start, so it only stands in
 * the event sequence.
 */
namespace GaltaVik.Events
{
    class BlockEvent : Event
    {
        public override bool Asynchronous
        {
            get { return false; }
        }

        public BlockEvent(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            base.BeginEvent();
        }
    }
}
