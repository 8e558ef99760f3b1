/*
 * Checks the graphic processor's post-processing by drawing a known scene and reading back the
 * pixels. The scene is a grey 64 background with a white rectangle. The tests check bloom in the
 * final image, the one-shot switch that turns it off, gamma correction, and edge detection limited
 * by a drawn mask. Pixels come from GameThread.Pixels and are read as a row-major buffer 320
 * pixels wide.
 */
using System;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("Game")]
public class PostProcessTests
{
    /// <summary>
    /// Draws the test scene onto the base render target: grey 64 everywhere and white over x
    /// 100–159, y 100–139.
    /// </summary>
    static void drawScene(cGraphicProcessor g)
    {
        g.setBaseRenderTarget();
        g.graphicsDevice.Clear(new Color(64, 64, 64));
        g.spriteBatchBegin();
        g.drawColoredRectangle(new Rectangle(100, 100, 60, 40), Color.White);
        g.spriteBatchEnd();
    }

    /// <summary>
    /// Row-major index for a 320-wide buffer, for example (97, 120) is 120 × 320 + 97 = 38497.
    /// </summary>
    static Color at(Color[] pixels, int x, int y)
    {
        return pixels[y * 320 + x];
    }

    [Fact]
    public void FinalImageBloomsUntilSwitchedOffAndFollowsTheGamma()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            drawScene(g);
            // Bloom is on by default. The rectangle stays white, a pixel 3 left of its edge
            // brightens above 80, and a far pixel stays close to the background.
            g.renderFinalImage();
            Color[] bloomed = GameThread.Pixels(g.graphicsDevice);
            Assert.Equal(Color.White, at(bloomed, 120, 120));
            Assert.True(at(bloomed, 97, 120).R > 80);
            Assert.InRange(at(bloomed, 20, 20).R, 64, 70);

            // The switch flag is acted on during the next render: that frame is still bloomed and
            // the flag is cleared. The frame after it is plain, so the pixel beside the edge keeps
            // the background value 64.
            g.switchPostProcessorStatus = true;
            drawScene(g);
            g.renderFinalImage();
            Assert.False(g.switchPostProcessorStatus);
            Assert.True(at(GameThread.Pixels(g.graphicsDevice), 97, 120).R > 80);

            drawScene(g);
            g.renderFinalImage();
            Color[] plain = GameThread.Pixels(g.graphicsDevice);
            Assert.Equal(64, at(plain, 97, 120).R);
            Assert.Equal(Color.White, at(plain, 120, 120));

            // Gamma levels -10 and 20 both lift the plain grey 64 pixel into the 124–132 range.
            g.setGammaCorrectionLevel(-10);
            drawScene(g);
            g.renderFinalImage();
            Assert.InRange(at(GameThread.Pixels(g.graphicsDevice), 97, 120).R, 124, 132);
            g.setGammaCorrectionLevel(20);
            drawScene(g);
            g.renderFinalImage();
            Assert.InRange(at(GameThread.Pixels(g.graphicsDevice), 97, 120).R, 124, 132);
        });
    }

    [Fact]
    public void EdgeDetectionDarkensEdgesWhereTheMaskAllows()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // White drawn between begin and stop forms the mask, here covering x 0–129. Drawing
            // after stopPostProcessingMaskCreation goes back to the scene.
            g.beginPostProcessingMaskCreation();
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(0, 0, 130, 240), Color.White);
            g.spriteBatchEnd();
            g.stopPostProcessingMaskCreation();
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(100, 100, 60, 40), Color.White);
            g.spriteBatchEnd();

            // Rectangle edges inside the masked area stay white, while edges to its right turn
            // dark. The pixel at x 130 lies inside the rectangle rather than on an edge, so it
            // keeps its colour.
            g.applyEdgeDetectionPostProcess();
            Color[] masked = GameThread.Pixels(g.graphicsDevice);
            Assert.Equal(Color.White, at(masked, 110, 100));
            Assert.Equal(Color.White, at(masked, 100, 120));
            Assert.True(at(masked, 150, 100).R < 40);
            Assert.True(at(masked, 159, 120).R < 40);
            Assert.Equal(Color.White, at(masked, 130, 120));

            // Without a mask the frame drawn is left as it is.
            drawScene(g);
            // The lime bar gives the unchanged frame an extra colour to compare with, not just
            // grey and white.
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(200, 20, 40, 10), Color.Lime);
            g.spriteBatchEnd();
            Color[] scene = GameThread.Pixels(g.graphicsDevice);
            g.applyEdgeDetectionPostProcess();
            Assert.Equal(scene, GameThread.Pixels(g.graphicsDevice));
            Assert.Equal(Color.Lime, at(scene, 220, 25));
        });
    }
}
