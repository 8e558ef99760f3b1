/*
 * Builds a textured rectangle centered on the origin in the XY plane, facing +Z, from a
 * four-vertex buffer and six 16-bit indices; its world matrix starts as identity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


namespace GameMachine
{
    public class cQuad : cCustomPrimitive
    {
        public cQuad(GraphicsDevice gDevice, float width, float height, Texture2D texture)
        {
            vertexBuffer = new VertexBuffer(gDevice, typeof(VertexPositionNormalTexture),4,BufferUsage.WriteOnly);
            indexBuffer = new IndexBuffer(gDevice, typeof(short),6,BufferUsage.WriteOnly);
                                       
            _triangleCount = 2;
            _verticesCount = 4;
            

            this.texture = texture;
            worldMatrix = Matrix.Identity;

            VertexPositionNormalTexture[] vertexArray = new VertexPositionNormalTexture[4];
            // Triangles 0-1-2 and 2-3-0 share the diagonal from top-left to bottom-right, and both
            // wind clockwise when seen from +Z.
            short[] indexArray = { 0, 1, 2, 2, 3, 0 };
            // Width 4 and height 2 give corners (-2,1), (2,1), (2,-1) and (-2,-1); the texture
            // coordinates put the image's top-left at vertex 0.
            vertexArray[0].Position = new Vector3(-width / 2, height / 2, 0f);
            vertexArray[0].TextureCoordinate = new Vector2(0f, 0f);
            vertexArray[0].Normal = Vector3.UnitZ;
            

            vertexArray[1].Position = new Vector3(width / 2, height / 2, 0f);
            vertexArray[1].TextureCoordinate = new Vector2(1f, 0f);
            vertexArray[1].Normal = Vector3.UnitZ;
            
            vertexArray[2].Position = new Vector3(width / 2, -height / 2, 0f);
            vertexArray[2].TextureCoordinate = new Vector2(1f, 1f);
            vertexArray[2].Normal = Vector3.UnitZ;

            vertexArray[3].Position = new Vector3(-width / 2, -height / 2, 0f);
            vertexArray[3].TextureCoordinate = new Vector2(0f, 1f);
            vertexArray[3].Normal = Vector3.UnitZ;
            
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertexArray);
            indexBuffer.SetData<short>(indexArray);
        }
    }
}
