/*
 * Checks the 3D side of the graphic processor: camera view and projection matrices, custom
 * primitives, models, the model batch with its outline mask, and a skinned model. Each drawing
 * test clears the base target with clear3D, draws near the origin with the camera at z 4, and
 * samples single pixels through pixels. Matrices are compared element by element to three
 * decimals. sharedBufferModel builds a mesh whose two parts share their buffers, so the tests can
 * see whether each part's vertex offset and start index are honoured.
 */
using System;
using System.Collections.Generic;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Xunit;

[Collection("Game")]
public class Graphics3DTests
{
    static void assertMatrix(Matrix expected, Matrix actual)
    {
        // Compares all 16 elements to 3 decimals, so rounding from sines and cosines does not fail
        // a test.
        for (int i = 0; i < 16; i++)
            Assert.Equal(expected[i], actual[i], 3);
    }

    /// <summary>
    /// The base target cleared to black, with the states a game sets for 3D drawing.
    /// </summary>
    static void clear3D(cGraphicProcessor g)
    {
        g.setBaseRenderTarget();
        g.graphicsDevice.Clear(Color.Black);
        // A sprite batch changes blend, depth and rasterizer states, so each 3D draw sets opaque
        // blending, depth testing and back-face culling first.
        g.graphicsDevice.BlendState = BlendState.Opaque;
        g.graphicsDevice.DepthStencilState = DepthStencilState.Default;
        g.graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    static Func<int, int, Color> pixels(cGraphicProcessor g)
    {
        // Reads the target once; the returned function indexes that snapshot, so every later draw
        // needs a new call.
        Color[] p = GameThread.Pixels(g.graphicsDevice);
        return (x, y) => p[y * 320 + x];
    }

    static bool lit(Color c)
    {
        // Counts a pixel as drawn when its channels sum past 60, whatever its shading.
        return c.R + c.G + c.B > 60;
    }

    /// <summary>
    /// One mesh of two parts that share a vertex buffer and an index buffer: a unit square from x
    /// -2 and one from x 1, facing the camera; the second part's indices count from its vertex
    /// offset.
    /// </summary>
    static Model sharedBufferModel(GraphicsDevice device)
    {
        var vertices = new VertexPositionNormalTexture[8];
        // Vertices 0 to 3 form the left square (x -2 to -1) and 4 to 7 the right one (x 1 to 2).
        // An i % 4 of 1 or 2 adds 1 to x, and an i % 4 below 2 puts y at 0.5, otherwise -0.5. All
        // normals are +z, facing a camera on +z.
        for (int i = 0; i < 8; i++)
            vertices[i] = new VertexPositionNormalTexture(new Vector3((i < 4 ? -2 : 1) + (i % 4 == 1 || i % 4 == 2 ? 1 : 0), i % 4 < 2 ? 0.5f : -0.5f, 0), Vector3.Backward, Vector2.Zero);
        var vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), 8, BufferUsage.None);
        vertexBuffer.SetData(vertices);
        var indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, 12, BufferUsage.None);
        // Both halves of the index buffer hold the same local indices 0 to 3, so only VertexOffset
        // 4 makes the second part use vertices 4 to 7.
        indexBuffer.SetData(new short[] { 0, 1, 2, 0, 2, 3, 0, 1, 2, 0, 2, 3 });
        var parts = new List<ModelMeshPart>();
        for (int p = 0; p < 2; p++)
            parts.Add(new ModelMeshPart { VertexBuffer = vertexBuffer, IndexBuffer = indexBuffer, VertexOffset = p * 4, NumVertices = 4, StartIndex = p * 6, PrimitiveCount = 2 });
        var mesh = new ModelMesh(device, parts);
        foreach (ModelMeshPart part in parts)
            part.Effect = new BasicEffect(device);
        return new Model(device, new List<ModelBone> { new ModelBone() }, new List<ModelMesh> { mesh });
    }

    [Fact]
    public void CameraBuildsTheViewAndProjectionItDescribes()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            float aspect = 320f / 240f;
            // false replaces the position and true adds to it: (0,0,5), then +(1,0,0), gives
            // (1,0,5).
            g.cameraModifyPosition(new Vector3(0, 0, 5), false);
            g.cameraModifyPosition(new Vector3(1, 0, 0), true);
            Assert.Equal(new Vector3(1, 0, 5), g.cameraPosition);
            // The starting view looks along -z with +y up.
            assertMatrix(Matrix.CreateLookAt(new Vector3(1, 0, 5), new Vector3(1, 0, 4), Vector3.Up), g.cameraView);

            // An absolute pi/2 in the second angle turns the view from -z to -x.
            g.cameraRotateView(0, MathHelper.PiOver2, false);
            assertMatrix(Matrix.CreateLookAt(new Vector3(1, 0, 5), new Vector3(0, 0, 5), Vector3.Up), g.cameraView);
            // Facing -x, left is +z, so strafing 2 takes z from 5 to 7, and moving forward 3 then
            // takes x from 1 to -2.
            g.cameraStrafeLeft(2);
            Assert.Equal(1, g.cameraPosition.X, 3);
            Assert.Equal(7, g.cameraPosition.Z, 3);
            g.cameraMoveForward(3);
            Assert.Equal(-2, g.cameraPosition.X, 3);
            // A relative -pi/2 faces -z again, so strafing left 1 now moves along -x, from -2 to
            // -3.
            g.cameraRotateView(0, -MathHelper.PiOver2, true);
            g.cameraStrafeLeft(1);
            Assert.Equal(-3, g.cameraPosition.X, 3);
            Assert.Equal(7, g.cameraPosition.Z, 3);

            // A third angle of pi/2 rolls the camera: it still looks along -z, but its up becomes
            // -x.
            g.cameraRotateView(0, 0, MathHelper.PiOver2, false);
            assertMatrix(Matrix.CreateLookAt(g.cameraPosition, g.cameraPosition + Vector3.Forward, Vector3.Left), g.cameraView);
            g.cameraRotateView(MathHelper.PiOver2, 0, -MathHelper.PiOver2, true);
            // After this relative turn the camera looks straight along +y.
            Assert.Equal(1, g.cameraForward.Y, 3);

            // An absolute move to (0,2,0) with an angle of pi faces +z. The relative call then
            // adds (0,0,3) and undoes the turn, leaving the camera at (0,2,3) facing -z.
            g.cameraMoveAndRotateView(new Vector3(0, 2, 0), 0, MathHelper.Pi, false);
            assertMatrix(Matrix.CreateLookAt(new Vector3(0, 2, 0), new Vector3(0, 2, 1), Vector3.Up), g.cameraView);
            g.cameraMoveAndRotateView(new Vector3(0, 0, 3), 0, -MathHelper.Pi, true);
            assertMatrix(Matrix.CreateLookAt(new Vector3(0, 2, 3), new Vector3(0, 2, 2), Vector3.Up), g.cameraView);

            g.cameraLookAt(new Vector3(5, 2, 3));
            assertMatrix(Matrix.CreateLookAt(new Vector3(0, 2, 3), new Vector3(5, 2, 3), Vector3.Up), g.cameraView);
            Assert.Equal(1, g.cameraForward.X, 3);
            // Moving forward keeps the looked-at point, so from (1,2,3) the view still aims at
            // (5,2,3).
            g.cameraMoveForward(1);
            assertMatrix(Matrix.CreateLookAt(new Vector3(1, 2, 3), new Vector3(5, 2, 3), Vector3.Up), g.cameraView);
            g.cameraLookAt(new Vector3(1, 5, -1));
            // From (1,2,3) to (1,5,-1) the offset is (0,3,-4), of length 5, so the forward is
            // (0,0.6,-0.8).
            Assert.Equal(0, Vector3.Distance(new Vector3(0, 0.6f, -0.8f), g.cameraForward), 3);

            g.cameraChangeFieldOfView(60);
            // The aspect is 320/240 and the defaults are a near plane of 0.1 and a far plane of
            // 4000. Setting near and far to 1 and 100, then only the angle, keeps near at 1 but
            // returns far to 4000.
            assertMatrix(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), aspect, 0.1f, 4000f), g.cameraProjection);
            g.cameraChangeFieldOfView(45, 1, 100);
            assertMatrix(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspect, 1, 100), g.cameraProjection);
            g.cameraChangeFieldOfView(50);
            assertMatrix(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50), aspect, 1, 4000f), g.cameraProjection);
        });
    }

    [Fact]
    public void CustomPrimitivesDrawTexturedPlainAndCached()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            var device = g.graphicsDevice;
            Texture2D halves = game.Content.Load<Texture2D>("Textures/halves");
            g.cameraModifyPosition(new Vector3(0, 0, 4), false);
            // A 2 by 2 quad at the origin textured with the halves tile. Seen from z 4, its red
            // half lands left of centre and its blue half right of it.
            var quad = new cQuad(device, 2, 2, halves);

            clear3D(g);
            g.drawCustomPrimitive(quad);
            var at = pixels(g);
            Assert.Equal(Color.Red, at(140, 120));
            Assert.Equal(Color.Blue, at(180, 120));
            Assert.Equal(Color.Black, at(20, 120));

            // With no texture the quad draws plain white.
            var plain = new cQuad(device, 2, 2, null);
            clear3D(g);
            g.drawCustomPrimitive(plain);
            Assert.Equal(Color.White, pixels(g)(140, 120));

            var gone = new Texture2D(device, 1, 1);
            gone.Dispose();
            // The cube's texture is already disposed, yet the cube still draws lit at the centre.
            var cube = new cSmoothCube(device, gone, 2);
            cube.worldMatrix = Matrix.CreateRotationY(0.5f);
            clear3D(g);
            g.drawCustomPrimitive(cube);
            at = pixels(g);
            Assert.True(lit(at(160, 120)));
            Assert.Equal(Color.Black, at(20, 120));

            clear3D(g);
            // Between begin and end, the cached quad is drawn once per position. Copies at x -2.5
            // and 2.5 land at x 50 and 270, leaving the centre black.
            g.setCustomPrimitiveCache(quad);
            g.drawCachedCustomPrimitiveBegin();
            g.drawCachedCustomPrimitive(new[] { new Vector3(-2.5f, 0, 0), new Vector3(2.5f, 0, 0) });
            g.drawCachedCustomPrimitiveEnd();
            at = pixels(g);
            Assert.Equal(Color.Black, at(160, 120));
            Assert.Equal(Color.Red, at(50, 120));
            Assert.Equal(Color.Blue, at(270, 120));

            clear3D(g);
            // Drawn with the normal-depth effect, the quad reads red near 128 and blue 255, as a
            // +z normal mapped from -1..1 to 0..255 would give.
            g.drawCachedCustomPrimitive(new[] { new Vector3(0, 0, 0) }, g.normalDepthRenderEffect);
            Color normal = pixels(g)(160, 120);
            Assert.InRange(normal.R, 120, 135);
            Assert.Equal(255, normal.B);

            clear3D(g);
            // A ray of length 2 from the origin along +x shows red near row 120 at x 200 and
            // nothing at x 120, left of the origin.
            g.drawRay(new Ray(Vector3.Zero, Vector3.Right), 2);
            at = pixels(g);
            Assert.Contains(new[] { 118, 119, 120, 121, 122 }, y => at(200, y) == Color.Red);
            Assert.All(new[] { 118, 119, 120, 121, 122 }, y => Assert.Equal(Color.Black, at(120, y)));
        });
    }

    [Fact]
    public void ModelsLoadAndDrawWithTheirEffects()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // A separate ContentManager, so these models load apart from the machine's own
            // registry.
            var content = new cContentProcessor(new ContentManager(game.Services, "Content"));
            content.loadModel("Models/cube", "cube");
            // A missing model is skipped and reads back as null.
            content.loadModel("Models/missing", "missing");
            Model cube = content.getModelById("cube");
            Assert.NotNull(cube);
            Assert.Null(content.getModelById("missing"));
            g.cameraModifyPosition(new Vector3(0, 0, 4), false);

            clear3D(g);
            // Places the cube two ways, by position, rotation and scale or by a world matrix, at x
            // -1.5 and 1.5 with black between them.
            g.drawModel(cube, new Vector3(-1.5f, 0, 0), new Vector3(0.3f, 0.6f, 0), 1);
            g.drawModel(cube, Matrix.CreateTranslation(1.5f, 0, 0));
            var at = pixels(g);
            Assert.True(lit(at(100, 120)));
            Assert.True(lit(at(220, 120)));
            Assert.Equal(Color.Black, at(160, 120));

            clear3D(g);
            g.drawModelsNormals(cube, Vector3.Zero, Vector3.Zero, 1);
            // The cube's front face, drawn as normals, reads red about 128 and blue 255 at the
            // centre.
            Color front = pixels(g)(160, 120);
            Assert.InRange(front.R, 120, 135);
            Assert.Equal(255, front.B);

            clear3D(g);
            // Both parts of the shared-buffer model show, at x 100 and 220, so the second part's
            // offsets are applied; the gap between them stays black.
            g.drawModelsNormals(sharedBufferModel(g.graphicsDevice), Vector3.Zero, Vector3.Zero, 1);
            at = pixels(g);
            Assert.Equal(255, at(100, 120).B);
            Assert.Equal(255, at(220, 120).B);
            Assert.Equal(Color.Black, at(160, 120));

            Model withEffect = content.loadModelImmediatelyWithEffect("Models/cube", g.normalDepthRenderEffect);
            // Loading the same path returns the already loaded Model, and every part of that
            // shared object now carries the new effect, cube included.
            Assert.Same(cube, withEffect);
            Assert.All(withEffect.Meshes[0].MeshParts, part => Assert.Same(g.normalDepthRenderEffect, part.Effect));
        });
    }

    [Fact]
    public void ModelBatchDrawsItsModelsAndOutlinesThemWithAMask()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // Loaded straight from a fresh ContentManager, with its own effects.
            Model cube = new ContentManager(game.Services, "Content").Load<Model>("Models/cube");
            g.cameraModifyPosition(new Vector3(0, 0, 4), false);
            cModelBatch batch = g.modelBatch;

            clear3D(g);
            batch.begin(g.normalDepthRenderEffect);
            batch.draw(cube, new Vector3(-1.5f, 0, 0), Vector3.Zero, 1);
            batch.draw(cube, Matrix.CreateTranslation(1.5f, 0, 0));
            // Draws are pooled until end, which draws them and empties the pool from 2 models to
            // 0.
            Assert.Equal(2, batch.ModelsInPool);
            batch.end();
            Assert.Equal(0, batch.ModelsInPool);
            var at = pixels(g);
            Assert.Equal(255, at(100, 120).B);
            Assert.Equal(255, at(220, 120).B);
            Assert.Equal(Color.Black, at(160, 120));

            clear3D(g);
            // A second effect switches on the outline mask. Scanning row 120 from the left finds
            // the cube's edge between x 135 and 150, dimmer than the full-blue interior.
            batch.begin(g.normalDepthRenderEffect, g.normalDepthRenderEffect);
            batch.draw(cube, Vector3.Zero, Vector3.Zero, 1);
            batch.end();
            at = pixels(g);
            int left = 0;
            while (at(left, 120).B < 100)
                left++;
            Assert.InRange(left, 135, 150);
            Assert.True(at(left, 120).B < 200);
            Assert.Equal(255, at(160, 120).B);

            // Both parts of a shared buffer are drawn and masked alike, so their left edges match.
            Model shared = sharedBufferModel(g.graphicsDevice);
            clear3D(g);
            batch.begin(g.normalDepthRenderEffect);
            batch.draw(shared, Matrix.Identity);
            batch.end();
            // Without the mask, the second part at x 220 draws in full blue.
            Assert.Equal(255, pixels(g)(220, 120).B);
            clear3D(g);
            batch.begin(g.normalDepthRenderEffect, g.normalDepthRenderEffect);
            batch.draw(shared, Matrix.Identity);
            batch.end();
            at = pixels(g);
            Func<int, Color> firstLit = x =>
            {
                while (at(x, 120).B <= 100)
                    x++;
                return at(x, 120);
            };
            // The first lit pixel of each part, scanning from x 0 and from x 160, must match and
            // be an outline blue between 150 and 220.
            Assert.Equal(firstLit(0), firstLit(160));
            Assert.InRange(firstLit(160).B, 150, 220);
        });
    }

    [Fact]
    public void AnimatedModelFollowsItsSkeletonPose()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            var content = new cContentProcessor(new ContentManager(game.Services, "Content"));
            Effect skinned = content.contentManager.Load<Effect>("Effects\\SkinnedTest");
            // The cube drawn with the SkinnedTest effect, and skinning data built by hand below.
            Model cube = content.loadModelImmediatelyWithEffect("Models/cube", skinned);
            // Bone 1 hangs 1 up from bone 0, which the bind pose moves 1.5 to the right.
            cube.Tag = new SkinningData(
                new List<Matrix> { Matrix.CreateTranslation(1.5f, 0, 0), Matrix.CreateTranslation(0, 1, 0) },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(-1.5f, -1, 0) },
                new List<int> { -1, 0 });
            // Wraps the cube, whose Tag now holds that SkinningData.
            var animator = new cModelAnimator(cube);
            Assert.Same(cube, animator.getModel());
            g.cameraModifyPosition(new Vector3(0, 0, 4), false);

            clear3D(g);
            g.drawAnimatedModel(animator, Vector3.Zero, Vector3.Zero, 1);
            var at = pixels(g);
            // The bind pose puts bone 0 at x 1.5, so the cube appears right of centre, in lime at
            // x 225, with nothing at the centre or at the mirrored x 95.
            Assert.Equal(Color.Lime, at(225, 120));
            Assert.Equal(Color.Black, at(160, 120));
            Assert.Equal(Color.Black, at(95, 120));
            // Bone 1's skin transform is its inverse bind pose (-1.5,-1,0) followed by its world
            // pose: its own (0,1,0) then bone 0's (1.5,0,0), giving (1.5,1,0). The two cancel to
            // identity.
            assertMatrix(Matrix.Identity, animator.getAnimationPlayer().GetSkinTransforms()[1]);
        });
    }
}
