/*
 * Declares an empty abstract base type with no members.
 */
using Microsoft.Xna.Framework;



namespace GameMachine
{
    public abstract class cCustomMemory
    {           
       
    }
}
