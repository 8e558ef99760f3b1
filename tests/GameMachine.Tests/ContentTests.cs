/*
 * Exercises the content registry: lookups by id and by index, missing assets, and unloadAll.
 * Fonts, colours, textures and effects are added under ids and read back. Missing ids give null,
 * or black for colours. After unloadAll every lookup is empty, and a fresh load yields a new live
 * texture.
 */
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("Game")]
public class ContentTests
{
    [Fact]
    public void RegistryFindsAssetsByNameAndUnloads()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var content = gm.contentProcessor;
            // Adding the same asset under a new id gives the same font object, with "default_Font"
            // at index 0 and "second" at index 1.
            content.addFont("defaultFont", "second");
            Assert.Same(content.getFontById("default_Font"), content.getFontById("second"));
            Assert.Same(content.getFontById("second"), content.getFontByIndex(1));
            Assert.Null(content.getFontByIndex(2));
            Assert.Null(content.getFontById("title"));
            // Unlike textures and effects below, a missing font asset throws from addFont instead
            // of being skipped.
            Assert.Throws<ContentLoadException>(() => content.addFont("missingFont", "missing"));
            content.addFont("defaultFont", "third");
            // All three ids share one loaded font, so index 2 returns the same object as "second".
            Assert.Same(content.getFontById("second"), content.getFontByIndex(2));

            content.addColor(Color.Crimson, "danger");
            Assert.Equal(Color.Crimson, content.getColorById("danger"));
            // An unknown colour id gives black rather than throwing.
            Assert.Equal(Color.Black, content.getColorById("safe"));

            content.loadTexture("Textures/halves", "halves");
            content.loadTexture("Textures/missing", "missing");
            Texture2D halves = content.getTextureById("halves");
            Assert.Null(content.getTextureById("missing"));
            var pixels = new Color[64];
            // The halves texture is 8 by 8 (64 pixels), red on its left half and blue on its
            // right, so pixel 0 is red and pixel 7 is blue.
            halves.GetData(pixels);
            Assert.Equal(Color.Red, pixels[0]);
            Assert.Equal(Color.Blue, pixels[7]);
            // Loading the same path immediately hands back the very texture registered as
            // "halves", while a missing path throws here.
            Assert.Same(halves, content.loadTextureImmediately("Textures/halves"));
            Assert.Throws<ContentLoadException>(() => content.loadTextureImmediately("Textures/missing"));

            content.loadEffect("Effects\\BloomMerge", "merge");
            content.loadEffect("Effects\\Missing", "missing");
            Assert.Same(gm.graphicProcessor.bloomMergeEffect, content.getEffectById("merge"));
            Assert.Null(content.getEffectById("missing"));

            // Disposes the loaded assets and empties the id tables, so every lookup below returns
            // null.
            content.unloadAll();
            Assert.True(halves.IsDisposed);
            Assert.Null(content.getTextureById("halves"));
            Assert.Null(content.getFontById("default_Font"));
            Assert.Null(content.getEffectById("merge"));
            // The same path loads again as a new, undisposed texture with the same pixels.
            Texture2D again = content.loadTextureImmediately("Textures/halves");
            Assert.False(again.IsDisposed);
            again.GetData(pixels);
            Assert.Equal(Color.Red, pixels[0]);
        });
    }
}
