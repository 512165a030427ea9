/*
 * An empty class with only a parameterless constructor.
 */
namespace GaltaVik
{
    public class GameFlag
    {
        public GameFlag()
        {
            
        }
    }
}
