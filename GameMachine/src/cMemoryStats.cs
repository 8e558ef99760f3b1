/*
 * Declares a class with no fields and an empty constructor, so its instances hold no state.
 */
namespace GameMachine
{
    public class cMemoryStats
    {
        public cMemoryStats()
        {

        }

    }
}
