/*
 * Declares an empty public class whose constructor does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    public class Class1
    {
        public Class1()
        {

        }
    }
}
