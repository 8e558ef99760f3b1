/*
 * Draws sprites, rectangles and text into the machine's 320 by 240 base target and reads the
 * pixels back. It checks where each item lands, how colour correction with a gamma shifts sprite
 * colours, and how a tiled texture repeats its tile. Drawing happens between spriteBatchBegin and
 * spriteBatchEnd; the first test calls each twice and also draws text with no batch open, to show
 * both cases are tolerated.
 */
using System;
using System.Linq;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("Game")]
public class DrawingTests
{
    [Fact]
    public void SpritesTextAndRectanglesLandInTheBaseTarget()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            var device = game.GraphicsDevice;
            g.setBaseRenderTarget();
            device.Clear(Color.Black);
            // Text drawn before any batch is open is dropped, which the all-black check of rows
            // 195 onward confirms.
            g.drawText("skipped", new Vector2(10, 200), Color.White);
            g.spriteBatchBegin();
            // A second begin while the batch is open must not throw, and likewise the second end
            // below.
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(10, 10, 20, 20), Color.Red);
            // Above the lime fill, pixels read yellow, blue and yellow at y 3, 5 and 8, and blue
            // at x 95 on its left, so the frame lies outside the 40 by 40 fill.
            g.drawFramedRectangle(new Rectangle(100, 10, 40, 40), Color.Lime, 4, Color.Blue, 2, Color.Yellow);
            g.drawText("Hello", new Vector2(10, 100), Color.White);
            g.drawShadowedText(g.currentFont, "Hello", new Vector2(160, 100), 3, Color.White, Color.Red);
            // Debug strings are queued and appear only when drawDebugText runs, in their own
            // colour, with no white in their area.
            g.addDebugString("Debug", 10, 150, Color.Red);
            g.drawDebugText();
            g.spriteBatchEnd();
            g.spriteBatchEnd();

            Color[] pixels = GameThread.Pixels(device);
            // Indexes the 320-wide base target by x and y.
            Func<int, int, Color> at = (x, y) => pixels[y * 320 + x];
            Assert.Equal(Color.Red, at(15, 15));
            Assert.Equal(Color.Lime, at(120, 30));
            Assert.Equal(Color.Yellow, at(120, 3));
            Assert.Equal(Color.Blue, at(120, 5));
            Assert.Equal(Color.Yellow, at(120, 8));
            Assert.Equal(Color.Blue, at(95, 30));
            Assert.Equal(Color.Black, at(120, 60));
            Func<Color, bool> white = c => c.R > 200 && c.G > 200 && c.B > 200;
            Func<Color, bool> red = c => c.R > 200 && c.G < 60;
            // Glyph shapes depend on the font, so only loose counts of text-coloured pixels are
            // checked in each area.
            Assert.InRange(GameThread.Count(pixels, new Rectangle(10, 100, 60, 25), white), 30, 800);
            // The shadowed text shows both its red shadow and its white face.
            Assert.InRange(GameThread.Count(pixels, new Rectangle(160, 100, 70, 30), red), 10, 800);
            Assert.InRange(GameThread.Count(pixels, new Rectangle(160, 100, 70, 30), white), 30, 800);
            Assert.InRange(GameThread.Count(pixels, new Rectangle(10, 150, 70, 25), red), 30, 800);
            Assert.Equal(0, GameThread.Count(pixels, new Rectangle(10, 150, 70, 25), white));
            Assert.Equal(0, GameThread.Count(pixels, new Rectangle(0, 195, 320, 30), c => c != Color.Black));

            // Once cleared, drawDebugText draws nothing and the whole target stays black.
            g.clearDebugStrings();
            device.Clear(Color.Black);
            g.spriteBatchBegin();
            g.drawDebugText();
            g.spriteBatchEnd();
            Assert.All(GameThread.Pixels(device), c => Assert.Equal(Color.Black, c));
        });
    }

    [Fact]
    public void ColourCorrectionAppliesTheGammaToSprites()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            var device = game.GraphicsDevice;
            // The correction uses a clone set to the second technique, so the shared
            // bloomMergeEffect keeps its own technique.
            Effect correction = g.bloomMergeEffect.Clone();
            correction.CurrentTechnique = correction.Techniques[1];
            g.setColorCorrectionEffect(correction);
            g.setGammaCorrection(2.0f);
            g.setBaseRenderTarget();
            device.Clear(Color.Black);
            g.spriteBatchBeginWithColorCorrection();
            // With gamma 2.0 the grey 64 drawn through the correcting batch reads between 124 and
            // 132. The same rectangle drawn in a plain batch stays at 64.
            g.drawColoredRectangle(new Rectangle(0, 0, 10, 10), new Color(64, 64, 64));
            g.spriteBatchEnd();
            g.spriteBatchBegin();
            g.drawColoredRectangle(new Rectangle(10, 0, 10, 10), new Color(64, 64, 64));
            g.spriteBatchEnd();
            Color[] pixels = GameThread.Pixels(device);
            Assert.InRange(pixels[5 * 320 + 5].R, 124, 132);
            Assert.Equal(64, pixels[5 * 320 + 15].R);
        });
    }

    [Fact]
    public void TiledTextureRepeatsTheTile()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            Texture2D tile = game.Content.Load<Texture2D>("Textures/halves");
            // Builds a 16 by 16 texture from a 2 by 2 grid of the 8-pixel halves tile: red at x 1
            // and 9, blue at x 6 and 14, on rows 1 and 14.
            Texture2D tiled = g.generateTiledTexture(16, 16, 2, 2, tile);
            Assert.Equal(16, tiled.Width);
            var pixels = new Color[256];
            tiled.GetData(pixels);
            foreach (int y in new[] { 1, 14 })
            {
                Assert.Equal(Color.Red, pixels[y * 16 + 1]);
                Assert.Equal(Color.Blue, pixels[y * 16 + 6]);
                Assert.Equal(Color.Red, pixels[y * 16 + 9]);
                Assert.Equal(Color.Blue, pixels[y * 16 + 14]);
            }
            // Once the texture is built, a 320-wide render target is bound, so later drawing goes
            // there rather than into the tiled texture.
            Assert.Equal(320, ((Texture2D)game.GraphicsDevice.GetRenderTargets()[0].RenderTarget).Width);
        });
    }
}
