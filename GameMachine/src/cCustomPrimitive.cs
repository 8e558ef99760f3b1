using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    /// <summary>
    /// Instance of a primitive shape made by triangles and directly rendered in Local Space. Can't animated in Bone Space.
    /// </summary>
    public abstract class cCustomPrimitive
    {
        #region VARIABLES DECLARATION
        /*
        Derived classes need these variables, used in HW rendering; the values of these variables are
        not known from baseclass nor can we pass the data through constructor, since in the base class constructor
        elements as buffers can't be initialized.
        */
        protected short _vertexSize;
        /// <summary>
        /// Set by derived constructors; 12 for the cube, two triangles per face, matching 36
        /// indices.
        /// </summary>
        protected short _triangleCount;
        /// <summary>
        /// Number of vertices held in vertexBuffer; the cube keeps 24 because each face owns its
        /// four corners.
        /// </summary>
        protected int _verticesCount;
        #endregion
        #region PROPERTIES
        public VertexBuffer vertexBuffer
        {
            get;
            set;
        }
        public IndexBuffer indexBuffer
        {
            get;
            set;
        }
        public short vertexSize
        {
            get
            {
                return _vertexSize;
            }
        }
        public short triangleCount
        {
            get
            {
                return _triangleCount;
            }
        }
        public int verticesCount
        {
            get
            {
                return _verticesCount;
            }
        }
        public Texture2D texture
        {
            get;
            set;
        }
        public Matrix worldMatrix
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Protected so only derived shapes construct it; they must create both buffers and fill
        /// the counts themselves.
        /// </summary>
        protected cCustomPrimitive()
        {
        }
    }
}
