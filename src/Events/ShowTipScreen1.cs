/*
 * An event that opens the game's first tip screen when it begins and ends on its first update; it
 * reports itself as asynchronous.
 */
namespace GaltaVik.Events
{
    class ShowTipScreen1 : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public ShowTipScreen1(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            
        }

        public override void BeginEvent()
        {
            fieldScreen.GaltaVikGame.ShowTipScreen1();
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}
