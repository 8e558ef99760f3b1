/*
 * Checks the HUD pieces by drawing them and reading the frame back as pixels. The pieces are bars
 * driven by a value, scrolling text and word wrapping. Each test runs its body through
 * GameThread.RunWithMachine. GameThread.Drawn returns the drawn frame as a row-major Color array
 * 320 pixels wide, so pixel (x, y) is at y * 320 + x.
 */
using System;
using System.Linq;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("Game")]
public class HudTests
{
    /// <summary>
    /// Builds a texture whose colour depends only on the row: pixel index i falls in row i / width.
    /// For example, with width 10, indexes 0 to 9 are row 0, so the frame texture below is red only
    /// along its top row.
    /// </summary>
    static Texture2D filled(GraphicsDevice device, int width, int height, Func<int, Color> colourOfRow)
    {
        var texture = new Texture2D(device, width, height);
        texture.SetData(Enumerable.Range(0, width * height).Select(i => colourOfRow(i / width)).ToArray());
        return texture;
    }

    [Fact]
    public void BarsFillFromTheirValue()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            Texture2D white = filled(g.graphicsDevice, 200, 100, row => Color.White);
            Texture2D frame = filled(g.graphicsDevice, 10, 100, row => row == 0 ? Color.Red : Color.Transparent);
            // The vertical bar covers x 10 to 20 and y 10 to 110 and gets value 120 and the
            // red-topped frame. The horizontal bar covers x 100 to 300 and y 150 to 160 and has no
            // frame.
            var bar = new cGraphicalBar(new Rectangle(10, 10, 10, 100), 120, frame, white, Color.Lime);
            var across = new cGraphicalBar_Horizontal(new Rectangle(100, 150, 200, 10), 120, null, white, Color.Orange);
            // Reads the read-back frame at (x, y), taking 320 pixels per row.
            Func<Color[], int, int, Color> at = (p, x, y) => p[y * 320 + x];

            // At value 120 both bars are full. The test expects lime inside the vertical bar, the
            // frame's red on its top row at y 10, orange near the right end of the horizontal bar,
            // and black between the bars.
            Color[] full = GameThread.Drawn(g, () => { bar.draw(g); across.draw(g); });
            Assert.Equal(Color.Lime, at(full, 15, 20));
            Assert.Equal(Color.Red, at(full, 15, 10));
            Assert.Equal(Color.Orange, at(full, 290, 155));
            Assert.Equal(Color.Black, at(full, 200, 100));

            // Value 30 is a quarter of 120. The vertical bar keeps lime only in its lowest
            // quarter, about y 85 to 110, so y 100 is lime and y 80 is black. The horizontal bar
            // keeps orange from x 100 to about 150, so x 145 is orange and x 155 is black. The
            // second value is set through the cGraphicalBar type.
            bar.value = 30;
            ((cGraphicalBar)across).value = 30;
            Color[] quarter = GameThread.Drawn(g, () => { bar.draw(g); across.draw(g); });
            Assert.Equal(Color.Lime, at(quarter, 15, 100));
            Assert.Equal(Color.Black, at(quarter, 15, 80));
            Assert.Equal(Color.Orange, at(quarter, 145, 155));
            Assert.Equal(Color.Black, at(quarter, 155, 155));

            // After moving to x 50, the bar's old column at x 15 is black. Drawn at alpha 0.5,
            // lime's green channel lands near half, between 120 and 135. The fill still stops at
            // the quarter line, so (55, 80) stays black.
            bar.changePosition(50, 10);
            Color[] moved = GameThread.Drawn(g, () => bar.drawWithAlpha(g, 0.5f));
            Assert.Equal(Color.Black, at(moved, 15, 100));
            Assert.InRange(at(moved, 55, 100).G, 120, 135);
            Assert.Equal(Color.Black, at(moved, 55, 80));
        });
    }

    [Fact]
    public void ScrollingTextLeavesTheScreenAndComesBackAfterItsDelay()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            var text = new cScrollingText(g.currentFont, "Scroll", 200, new Vector2(100, 100), 1.0f);
            // Returns the leftmost column that has a bright red channel in the text's rows 100 to
            // 124, or -1 when no such pixel is drawn.
            Func<int> left = () =>
            {
                Color[] p = GameThread.Drawn(g, () => text.draw(g, Color.White));
                for (int x = 0; x < 320; x++)
                    for (int y = 100; y < 125; y++)
                        if (p[y * 320 + x].R > 200)
                            return x;
                return -1;
            };
            // The text starts at x 100. After 0.25 s it has moved to about x 50. After 0.5 s more
            // it has left the screen, and it is still gone 0.5 s later. After another 0.5 s it is
            // drawn again from x 100.
            Assert.InRange(left(), 100, 103);
            text.update(0.25f);
            Assert.InRange(left(), 50, 53);
            text.update(0.5f);
            Assert.Equal(-1, left());
            text.update(0.5f);
            Assert.Equal(-1, left());
            text.update(0.5f);
            Assert.InRange(left(), 100, 103);
        });
    }

    [Fact]
    public void WrapTextBreaksAtTheWidthAndKeepsAccentedVowels()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            SpriteFont font = gm.graphicProcessor.currentFont;
            string text = "La città è più bella di quanto si può pensare quando però la sera arriva presto e tutto tace";
            string wrapped = GM_Utils.wrapText(font, text, 150);
            // Joining the lines with spaces must rebuild the input, so wrapping only turns spaces
            // into line breaks.
            string[] lines = wrapped.Split('\n');
            Assert.True(lines.Length > 3);
            Assert.Equal(text, string.Join(" ", lines));
            foreach (string line in lines)
            {
                // Each line is measured with its accented vowels replaced by plain ones, and every
                // line must fit the 150-pixel width.
                string plain = line.Replace('à', 'a').Replace('è', 'e').Replace('ù', 'u').Replace('ò', 'o');
                Assert.InRange(font.MeasureString(plain).X, 1, 150);
            }
            // A word wider than the limit goes whole onto its own line, and a lone word is
            // returned as it is even when the width is smaller than the word.
            Assert.Equal("one\nSupercalifragilistic", GM_Utils.wrapText(font, "one Supercalifragilistic", 60));
            Assert.Equal("word", GM_Utils.wrapText(font, "word", 10));
        });
    }
}
