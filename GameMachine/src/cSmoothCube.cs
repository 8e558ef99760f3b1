/*
 * Builds a cube centered on the local origin as a pair of GPU buffers, ready to be drawn with its
 * texture and world matrix. The constructor sizes a 24-vertex buffer and a 36-entry 16-bit index
 * buffer, fills in the counts and defaults that the base type leaves to derived types, and uploads
 * both arrays once; nothing is rewritten afterwards. Each of the six faces owns four vertices so
 * it can carry its own full texture mapping. Every corner keeps the same diagonal normal on all
 * three faces that share it, so lighting blends across the edges instead of breaking at them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    /// <summary>
    /// This class provides an implementation of a smooth shaded cube. 6 flat faces. Useful mainly for debug purposes.
    /// </summary>
    public class cSmoothCube : cCustomPrimitive
    {
        #region VARIABLES DECLARATION
        /// <summary>
        /// Edge length as given to the constructor; the buffers are not rebuilt from it later.
        /// </summary>
        private float _sideSize;
        #endregion
        #region PROPERTIES
        public float sideSize
        {
            get
            {
                return _sideSize;
            }
        }
        #endregion
        /// <summary>
        /// Construct the cube in local space. The origin is the oxyz origin.
        /// </summary>
        /// <param name="gDevice"></param>
        /// <param name="texture"></param>
        /// <param name="sideSize"></param>
        public cSmoothCube(GraphicsDevice gDevice, Texture2D texture, float sideSize)
        {
            // 24 vertices = 6 faces × 4 corners; a corner is repeated per face because its texture
            // coordinate differs from face to face.
            this.vertexBuffer = new VertexBuffer(gDevice, typeof(VertexPositionNormalTexture), 24, BufferUsage.WriteOnly);
            // 36 indices = 12 triangles × 3; 16-bit entries easily address the 24 vertices.
            this.indexBuffer = new IndexBuffer(gDevice, typeof(Int16), 36, BufferUsage.WriteOnly);
            // These base-class counts are what a renderer reads, so they must match the buffer
            // sizes above.
            this._triangleCount = 12;
            this._verticesCount = 24;
            this.texture = texture;
            // Identity leaves the cube at the origin until the caller sets another matrix.
            this.worldMatrix = Matrix.Identity;
            this._sideSize = sideSize;

            //Define the cube

            VertexPositionNormalTexture[] vertexList = new VertexPositionNormalTexture[24];
            // Each group of six indices splits one face into two triangles. The first face lists
            // its corners as top-left, top-right, bottom-left, bottom-right and so uses 0,1,2 /
            // 2,1,3; the other faces list corners around the quad and use a,b,d / d,b,c.
            Int16[] indices = { 0, 1, 2, 2, 1, 3, 4, 5, 7, 7, 5, 6, //goes from 0 to 11
                                8, 9, 11, 11, 9, 10, 12, 13, 15, 15, 13, 14,//goes from 12 to 23
                                16, 17, 19, 19, 17, 18, 20, 21, 23, 23, 21, 22 
                               };
            // Corners sit at ±sideSize/2 on each axis, so sideSize 2 gives corners at ±1. Go by
            // the values, not the names: "Left" is z = +half, "Right" z = -half, "front" x =
            // +half, "back" x = -half, "Up" y = +half.
            Vector3 backUpLeft = new Vector3(-sideSize/2, sideSize/2, sideSize/2);
            Vector3 backDownLeft = new Vector3(-sideSize/2, -sideSize/2, sideSize/2);
            Vector3 frontUpLeft = new Vector3(sideSize/2, sideSize/2, sideSize/2);
            Vector3 frontDownLeft = new Vector3(sideSize/2, -sideSize/2, sideSize/2);
            Vector3 backUpRight = new Vector3(-sideSize / 2, sideSize / 2, -sideSize / 2);
            Vector3 backDownRight = new Vector3(-sideSize / 2, -sideSize / 2, -sideSize / 2);
            Vector3 frontUpRight = new Vector3(sideSize / 2, sideSize / 2, -sideSize / 2);
            Vector3 frontDownRight = new Vector3(sideSize / 2, -sideSize / 2, -sideSize / 2);

            // Each normal points from the center out through its corner, so the three faces
            // meeting there share it and shading runs smoothly over the edges.
            Vector3 backUpLeftNormal = new Vector3(-1, 1, 1);
            Vector3 backDownLeftNormal = new Vector3(-1, -1, 1);
            Vector3 frontUpLeftNormal = new Vector3(1, 1, 1);
            Vector3 frontDownLeftNormal = new Vector3(1, -1, 1);
            Vector3 backUpRightNormal = new Vector3(-1, 1, -1);
            Vector3 backDownRightNormal = new Vector3(-1, -1, -1);
            Vector3 frontUpRightNormal = new Vector3(1, 1, -1);
            Vector3 frontDownRightNormal = new Vector3(1, -1, -1);

            // Face at z = +half; like every face it spans the whole texture, from (0,0) to (1,1).
            vertexList[0].Position = backUpLeft; vertexList[0].Normal = backUpLeftNormal; vertexList[0].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[1].Position = frontUpLeft;vertexList[1].Normal = frontUpLeftNormal;vertexList[1].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[2].Position = backDownLeft;vertexList[2].Normal = backDownLeftNormal; vertexList[2].TextureCoordinate = new Vector2(0.0f, 1.0f);
            vertexList[3].Position = frontDownLeft;vertexList[3].Normal = frontDownLeftNormal; vertexList[3].TextureCoordinate = new Vector2(1.0f, 1.0f);

            // Face at x = -half.
            vertexList[4].Position = backUpRight; vertexList[4].Normal = backUpRightNormal; vertexList[4].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[5].Position = backUpLeft;vertexList[5].Normal = backUpLeftNormal;vertexList[5].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[6].Position = backDownLeft;vertexList[6].Normal = backDownLeftNormal;vertexList[6].TextureCoordinate = new Vector2(1.0f, 1.0f);
            vertexList[7].Position = backDownRight; vertexList[7].Normal = backDownRightNormal; vertexList[7].TextureCoordinate = new Vector2(0.0f, 1.0f);

            // Face at z = -half.
            vertexList[8].Position = frontUpRight; vertexList[8].Normal = frontUpRightNormal; vertexList[8].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[9].Position = backUpRight; vertexList[9].Normal = backUpRightNormal; vertexList[9].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[10].Position = backDownRight; vertexList[10].Normal = backDownRightNormal; vertexList[10].TextureCoordinate = new Vector2(1.0f, 1.0f);
            vertexList[11].Position =frontDownRight; vertexList[11].Normal=frontDownRightNormal; vertexList[11].TextureCoordinate = new Vector2(0.0f, 1.0f);

            // Face at x = +half.
            vertexList[12].Position = frontUpLeft; vertexList[12].Normal = frontUpLeftNormal; vertexList[12].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[13].Position = frontUpRight; vertexList[13].Normal = frontUpRightNormal; vertexList[13].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[14].Position = frontDownRight; vertexList[14].Normal = frontDownRightNormal; vertexList[14].TextureCoordinate = new Vector2(1.0f, 1.0f);
            vertexList[15].Position = frontDownLeft; vertexList[15].Normal = frontDownLeftNormal;vertexList[15].TextureCoordinate = new Vector2(0.0f, 1.0f);

            // Top face, y = +half.
            vertexList[16].Position = backUpRight; vertexList[16].Normal = backUpRightNormal; vertexList[16].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[17].Position = frontUpRight; vertexList[17].Normal = frontUpRightNormal; vertexList[17].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[18].Position = frontUpLeft; vertexList[18].Normal = frontUpLeftNormal; vertexList[18].TextureCoordinate = new Vector2(1.0f, 1.0f);
            vertexList[19].Position = backUpLeft; vertexList[19].Normal = backUpLeftNormal; vertexList[19].TextureCoordinate = new Vector2(0.0f, 1.0f);

            // Bottom face, y = -half.
            vertexList[20].Position = backDownLeft;vertexList[20].Normal = backDownLeftNormal; vertexList[20].TextureCoordinate = new Vector2(0.0f, 0.0f);
            vertexList[21].Position = frontDownLeft; vertexList[21].Normal = frontDownLeftNormal;vertexList[21].TextureCoordinate = new Vector2(1.0f, 0.0f);
            vertexList[22].Position = frontDownRight; vertexList[22].Normal = frontDownRightNormal;vertexList[22].TextureCoordinate = new Vector2(1.0f, 1.0f);
            vertexList[23].Position = backDownRight;vertexList[23].Normal = backDownRightNormal; vertexList[23].TextureCoordinate = new Vector2(0.0f, 1.0f);
            //cube declaration over

            //set data to buffers
            vertexBuffer.SetData(vertexList);
            // Both uploads happen only here; the local arrays are not kept, so the buffers hold
            // the only copy of the geometry.
            indexBuffer.SetData(indices);
        }
    }
}
