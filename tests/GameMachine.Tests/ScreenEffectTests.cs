/*
 * Tests the full-screen effects run by the graphic processor's effects coprocessor: timed blinks
 * and one-frame colour overlays. Time moves forward only through cGraphicFXHelper.update in 0.1 s
 * steps. Each check clears the base target to black, draws all effects and samples the centre
 * pixel, so the sampled colour shows how strong the effect is at that time.
 */
using System;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("Game")]
public class ScreenEffectTests
{
    static readonly GameTime tenthOfSecond = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));

    /// <summary>
    /// Samples pixel (160, 120) of the 320-wide buffer after drawing every effect over black.
    /// </summary>
    static Color frame(cGraphicProcessor g)
    {
        g.setBaseRenderTarget();
        g.graphicsDevice.Clear(Color.Black);
        g.EFFECTS_COPROCESSOR.drawAllEffects(tenthOfSecond);
        return GameThread.Pixels(g.graphicsDevice)[120 * 320 + 160];
    }

    /// <summary>
    /// Advances the shared effect timers by 0.1 s per call.
    /// </summary>
    static void update(int times)
    {
        for (int i = 0; i < times; i++)
            cGraphicFXHelper.update(tenthOfSecond);
    }

    [Fact]
    public void ScreenBlinkRisesHoldsAndFades()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // Two steps, 0.2 s, into a 0.35 s rise give red ≈ 255 × 0.2 / 0.35 ≈ 146.
            cGraphicFXHelper.screenBlink(Color.Red, 0.35f, 0.25f, 0.35f);
            update(2);
            Assert.InRange(frame(g).R, 140, 150);
            // A second blink requested while the red one runs does not change the drawn colour.
            cGraphicFXHelper.screenBlink(Color.Blue, 0.1f, 0.1f, 0.1f);
            update(2);
            Assert.Equal(Color.Red, frame(g));
            update(3);
            Assert.Equal(Color.Red, frame(g));
            update(1);
            Assert.InRange(frame(g).R, 178, 187);
            update(3);
            Assert.Equal(Color.Black, frame(g));
        });
    }

    [Fact]
    public void ColourOverlayLastsOneFrame()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // Half-alpha blue over black gives blue ≈ 128. The next frame is black again because
            // the overlay is drawn only once.
            cGraphicFXHelper.colorOverlay(Color.Blue, 0.5f);
            Assert.InRange(frame(g).B, 120, 135);
            Assert.Equal(Color.Black, frame(g));
        });
    }

    [Fact]
    public void BlinkEffectRunsThroughItsPhasesAndIsRemoved()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            // Rise 0.2, hold 0.1 and fade 0.35 s. At 0.1 s green is about 128; at 0.3 s it is full
            // lime. At 0.4 s, 0.1 s into the fade, green ≈ 255 × (1 − 0.1 / 0.35) ≈ 182.
            var blink = new cFX_ScreenBlink(g.graphicsDevice, Color.Lime, 0.2f, 0.1f, 0.35f);
            g.EFFECTS_COPROCESSOR.addEffect(blink);
            update(1);
            Assert.InRange(frame(g).G, 120, 135);
            update(2);
            Assert.Equal(Color.Lime, frame(g));
            update(1);
            Assert.InRange(frame(g).G, 178, 187);
            update(2);
            // The blink lasts 0.65 s in all, so it is still alive at 0.6 s and removed by 0.7 s.
            Assert.True(blink.alive);
            update(1);
            Assert.False(blink.alive);
            update(1);
            Assert.Equal(Color.Black, frame(g));
        });
    }
}
