/*
 * Defines a vertex layout of position, normal, texture coordinate and an instance number float. It
 * hands its vertex declaration to XNA through IVertexType, so the graphics device can read the
 * buffer layout.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GameMachine
{
    /// <summary>
    /// Structure defining how the custom vertex format looks.
    /// </summary>
    public struct CubeVertexStructure : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public float InstanceNumber;

        /// <summary>
        /// The byte offsets follow the field order and sizes: 12 + 12 + 8 puts the instance float
        /// at offset 32, giving a 36-byte vertex. Reordering the fields would break this match.
        /// </summary>
        public static VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
            new VertexElement( 12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0 ),
            new VertexElement( 24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
            new VertexElement( 32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1 )
        );

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
