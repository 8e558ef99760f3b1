using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using SkinnedModel;

namespace GameMachine
{
    public class cDebugToolKit
    {
        cFrameSlicer _frameSlicer;

        public cFrameSlicer frameSlicer { get { return _frameSlicer; } }


        /// <summary>
        /// The frame slicer is never created here, so frameSlicer returns null.
        /// </summary>
        public cDebugToolKit(GraphicsDevice gDevice)
        {
        }        
    }
}
