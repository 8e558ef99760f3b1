/*
 * Wraps one frame slicer, built from the given graphics device, for debug timing bars.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using SkinnedModel;

namespace GameMachine
{
    public class cDebugToolKit
    {
        cFrameSlicer _frameSlicer;

        /// <summary>
        /// With no setter, every caller gets the one slicer made in the constructor.
        /// </summary>
        public cFrameSlicer frameSlicer { get { return _frameSlicer; } }


        /// <summary>
        /// Creates the frame slicer that frameSlicer returns.
        /// </summary>
        public cDebugToolKit(GraphicsDevice gDevice)
        {
            _frameSlicer = new cFrameSlicer(gDevice);
        }        
    }
}
