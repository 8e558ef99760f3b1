using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GameMachine
{
    /// <summary>
    /// Vertex layout for quad-based particles. Four vertices are written for each particle.
    /// </summary>
    public struct Particle:IVertexType
    {
        /// <summary>
        /// Must equal the sum of the element sizes: 4 + 12 + 12 + 4 + 4 bytes.
        /// </summary>
        public const int size = 36;
        public Microsoft.Xna.Framework.Graphics.PackedVector.Short2 corner;
        public Vector3 position;
        public Vector3 velocity;//In 'ParticleSystem.hlsl', a quad container is normalized as (1, 1), (1, -1), (-1, -1) and (-1, 1) (sprite :  http://msdn.microsoft.com/en-us/library/bb203864.aspx)
        public float creationTime;
        public Color color;

        /// <summary>
        /// The offsets must match the field order and sizes. Velocity goes through the Normal usage
        /// and creation time through TextureCoordinate 0.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
  (        
  // First element (x, y): A relative corner of quad, it is normalized.(regarding the explaination above)
  new VertexElement( 0, VertexElementFormat.Short2, VertexElementUsage.Position, 0 ),
  // Second element: Center position of the particle container
  new VertexElement( 4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1 ),
  // Third element: Relative position of the particle from the center
  new VertexElement( 16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0 ),
  // Fourth element: The time of the particle creation
  new VertexElement( 28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0 ),
  // Fifth element: Color of the particle
  new VertexElement( 32, VertexElementFormat.Color, VertexElementUsage.Color, 0 )
    );
        VertexDeclaration IVertexType.VertexDeclaration { get { return VertexDeclaration; } }

    }
}
