/*
 * Builds a menu tree spread over several depths and drives it with applyInput, as a player's input
 * would. The tests follow the selected item, the current depth and the return message. They also
 * cover lookups, forced selection, reset and colour cycling, and drawing the menu, laid out
 * vertically and horizontally, to the screen or to a texture. Every menu comes from build, which
 * the tests rebuild fresh each time because navigation changes the menu's state.
 */
using System;
using System.Linq;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using RT = GameMachine.cMenuItem.ReturnType;

[Collection("Game")]
public class MenuTests
{
    /// <summary>
    /// Depth 0: Play, Options (to depth 1), Quit. Depth 1: Sound on/off, Level selection, Music
    /// selection of two, Reset (to depth 3). Depth 3: a yes/no question (no goes to depth 2).
    /// Depth 2: an OK popup.
    /// </summary>
    static cMenu build(SpriteFont font, cMenu.SelectedMenuItemEffect effect)
    {
        var menu = new cMenu(new Rectangle(0, 0, 320, 200), font, Color.White, Color.Yellow, effect);
        // The three arrays run in parallel. Options has the menuDepth type with message "1", and
        // entering it later moves the menu to depth 1.
        menu.buildSimpleMenu(0, new[] { "Play", "Options", "Quit" }, new[] { RT.normal, RT.menuDepth, RT.normal }, new[] { "play", "1", "quit" });
        menu.addItem(new cMenuItem_OnOff(menu.GUIDcount, menu, 1, "Sound"));
        menu.addItem(new cMenuItem_Selection(menu.GUIDcount, menu, 1, "Level", new[] { "Easy", "Hard", "Expert" }, new[] { "e", "h", "x" }, 3));
        menu.addItem(new cMenuItem_Selection(menu.GUIDcount, menu, 1, "Background music", new[] { "On", "Off" }, new[] { "m1", "m0" }, 1));
        menu.addItem(new cMenuItem_BasicText(menu.GUIDcount, menu, 1, "Reset", RT.menuDepth, "3"));
        menu.addItem(new cMenuItem_YesNo(menu.GUIDcount + 1, menu, 3, "Reset?", RT.normal, "reset", RT.menuDepth, "2"));
        menu.addItem(new cMenuItem_OKPopup(menu.GUIDcount + 2, menu, 2, "Done\nAll clear"));
        // Links are built for depths 1 to 3 once all their items exist. Depth 0 is navigated in
        // the tests with only buildSimpleMenu called for it.
        menu.buildLinks(1);
        menu.buildLinks(2);
        menu.buildLinks(3);
        return menu;
    }

    [Fact]
    public void InputMovesThroughItemsAndDepths()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            cMenu menu = build(gm.graphicProcessor.currentFont, cMenu.SelectedMenuItemEffect.none);
            Assert.Equal("Play", menu.selectedItem.menuEntry);
            // Up from the first item wraps round to the last one, Quit. Down then wraps back to
            // Play, and enter on that normal item sets the menu's return message to "play".
            menu.applyInput(cMenu.MenuInput.up);
            Assert.Equal("Quit", menu.selectedItem.menuEntry);
            menu.applyInput(cMenu.MenuInput.down);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal("play", menu.returnMessage);
            // Entering Options changes to depth 1, clears the return message to "", and selects
            // the first item at that depth.
            menu.applyInput(cMenu.MenuInput.down);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal(1, menu.currentDepth);
            Assert.Equal("", menu.returnMessage);

            var sound = (cMenuItem_OnOff)menu.selectedItem;
            Assert.Equal("Sound", sound.menuEntry);
            // Right turns the on/off item off, with return message "off". Enter turns it back on.
            menu.applyInput(cMenu.MenuInput.right);
            Assert.False(sound.getSelection());
            Assert.Equal("off", sound.returnMessage);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.True(sound.getSelection());

            menu.applyInput(cMenu.MenuInput.down);
            var level = (cMenuItem_Selection)menu.selectedItem;
            float offset;
            // On the Level item, left gives "e". Right, enter and right then end on Expert, with
            // message "x" and display text "Level   <Expert>".
            menu.applyInput(cMenu.MenuInput.left);
            Assert.Equal("e", level.returnMessage);
            menu.applyInput(cMenu.MenuInput.right);
            menu.applyInput(cMenu.MenuInput.enter);
            menu.applyInput(cMenu.MenuInput.right);
            Assert.Equal("x", level.returnMessage);
            Assert.Equal("Level   <Expert>", level.getTextToDisplay(true, out offset));
            // setSelection with "z", a message that no option has, leaves the earlier "h"
            // selected.
            level.setSelection("h");
            level.setSelection("z");
            Assert.Equal("h", level.returnMessage);

            menu.applyInput(cMenu.MenuInput.down);
            var music = (cMenuItem_Selection)menu.selectedItem;
            // On the music item, left gives "m0" and right gives "m1".
            menu.applyInput(cMenu.MenuInput.left);
            Assert.Equal("m0", music.returnMessage);
            menu.applyInput(cMenu.MenuInput.right);
            Assert.Equal("m1", music.returnMessage);
            // The second selection item's marker lines up with the first one's.
            var font = gm.graphicProcessor.currentFont;
            string levelText = level.getTextToDisplay(true, out offset), musicText = music.getTextToDisplay(true, out offset);
            // Compares the widths of the text before each '<' marker: the music label must be at
            // least as wide as the Level label.
            Assert.True(font.MeasureString(musicText.Substring(0, musicText.IndexOf('<'))).X >= font.MeasureString(levelText.Substring(0, levelText.IndexOf('<'))).X);

            // Reset leads to depth 3, where the yes/no item is selected. Left then enter takes the
            // yes branch and returns "reset". Right then enter takes the no branch to depth 2.
            menu.applyInput(cMenu.MenuInput.down);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal(3, menu.currentDepth);
            Assert.Equal(cMenuItem.MenuItemClass.yesNo, menu.selectedItem.itemClass);
            menu.applyInput(cMenu.MenuInput.left);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal("reset", menu.returnMessage);
            menu.applyInput(cMenu.MenuInput.right);
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal(2, menu.currentDepth);
            Assert.IsType<cMenuItem_OKPopup>(menu.selectedItem);
            // Enter on the OK popup goes back to depth 3. Back from depth 3 then lands on depth 1,
            // not on depth 2, with the first item selected.
            menu.applyInput(cMenu.MenuInput.enter);
            Assert.Equal(3, menu.currentDepth);
            menu.applyInput(cMenu.MenuInput.back);
            Assert.Equal(1, menu.currentDepth);
            Assert.Equal("Sound", menu.selectedItem.menuEntry);
            // Four downs over the four items at depth 1 wrap back to Sound, and one up wraps to
            // the last item, Reset.
            for (int i = 0; i < 4; i++)
                menu.applyInput(cMenu.MenuInput.down);
            Assert.Equal("Sound", menu.selectedItem.menuEntry);
            menu.applyInput(cMenu.MenuInput.up);
            Assert.Equal("Reset", menu.selectedItem.menuEntry);

            // Back from depth 1 returns to depth 0 and selects Play. At depth 0, back leaves the
            // depth unchanged.
            menu.applyInput(cMenu.MenuInput.back);
            Assert.Equal(0, menu.currentDepth);
            Assert.Equal("Play", menu.selectedItem.menuEntry);
            menu.applyInput(cMenu.MenuInput.back);
            Assert.Equal(0, menu.currentDepth);
        });
    }

    [Fact]
    public void MenuFindsResetsAndMeasuresItsItems()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var font = gm.graphicProcessor.currentFont;
            cMenu menu = build(font, cMenu.SelectedMenuItemEffect.none);
            // forceSelection changes the selection only for an entry at the current depth. Sound
            // is at depth 1, so the second call leaves Quit selected.
            menu.forceSelection("Quit");
            Assert.Equal("Quit", menu.selectedItem.menuEntry);
            menu.forceSelection("Sound");
            Assert.Equal("Quit", menu.selectedItem.menuEntry);
            // getMenuElement finds an entry at any depth, here Sound at depth 1, and returns null
            // for an unknown one.
            Assert.IsType<cMenuItem_OnOff>(menu.getMenuElement("Sound"));
            Assert.Null(menu.getMenuElement("Credits"));
            Assert.Equal(new[] { "Sound", "Level", "Background music", "Reset" }, menu.getMenuElements(1).Select(i => i.menuEntry));
            // The lists show the yes/no item counted twice at depth 3. At depth 2, the popup's two
            // text lines come before the popup's own entry.
            Assert.Equal(new[] { "Reset?", "Reset?" }, menu.getMenuElements(3).Select(i => i.menuEntry));
            Assert.Equal(new[] { "Done", "All clear", "Done\nAll clear" }, menu.getMenuElements(2).Select(i => i.menuEntry));
            Assert.Equal("Level", menu.getFirstElementOfType(cMenuItem.MenuItemClass.selection, 1).menuEntry);
            Assert.Null(menu.getFirstElementOfType(cMenuItem.MenuItemClass.yesNo, 1));
            // Depth 0 holds three items, so its effective height is three rows of the font's
            // height.
            Assert.Equal((int)font.MeasureString("a").Y * 3, menu.getEffectiveHeight());

            var lone = new cMenu(new Rectangle(0, 0, 320, 200), font, Color.White, Color.Yellow, cMenu.SelectedMenuItemEffect.none);
            lone.buildSimpleMenu(0, new[] { "Continue" }, new[] { RT.normal }, new[] { "go" });
            // A menu with one item keeps that item through up and down, and enter still returns
            // its message.
            lone.applyInput(cMenu.MenuInput.down);
            lone.applyInput(cMenu.MenuInput.up);
            lone.applyInput(cMenu.MenuInput.enter);
            Assert.Equal("Continue", lone.selectedItem.menuEntry);
            Assert.Equal("go", lone.returnMessage);
            var notice = new cMenu(new Rectangle(0, 0, 320, 200), font, Color.White, Color.Yellow, cMenu.SelectedMenuItemEffect.none);
            // A nonSelectable item ignores enter: the depth and selection stay the same.
            notice.buildSimpleMenu(0, new[] { "Saved" }, new[] { RT.nonSelectable }, new[] { "note" });
            notice.applyInput(cMenu.MenuInput.enter);
            Assert.Equal(0, notice.currentDepth);
            Assert.Equal("Saved", notice.selectedItem.menuEntry);

            // At depth 7, which has no items, the selected item reports depth -1.
            menu.changeDepth(7, false);
            Assert.Equal(-1, menu.selectedItem.depth);
            menu.changeDepth(1, false);
            menu.returnMessage = "level";
            // reset goes back to depth 0, clears the return message and selects Play, even after
            // the message was set by hand.
            menu.reset();
            Assert.Equal(0, menu.currentDepth);
            Assert.Equal("", menu.returnMessage);
            Assert.Equal("Play", menu.selectedItem.menuEntry);
            menu.applyInput(cMenu.MenuInput.back);
            Assert.Equal(0, menu.currentDepth);

            // Each call passes 0.5 s elapsed with the last argument 1. Four calls give Black, R
            // 127, White and R 127 again, so the colour ramps from Black to White and back by half
            // the range per call.
            var cycle = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
            menu.cycleColor(cycle, Color.Black, Color.White, 1);
            Assert.Equal(Color.Black, menu.Color);
            menu.cycleColor(cycle, Color.Black, Color.White, 1);
            Assert.Equal(127, menu.Color.R);
            menu.cycleColor(cycle, Color.Black, Color.White, 1);
            Assert.Equal(Color.White, menu.Color);
            menu.cycleColor(cycle, Color.Black, Color.White, 1);
            Assert.Equal(127, menu.Color.R);
        });
    }

    /// <summary>
    /// The thresholds are loose so that edge pixels of drawn text still count by their colour.
    /// </summary>
    static readonly Func<Color, bool> yellow = c => c.R > 200 && c.G > 200 && c.B < 60;
    static readonly Func<Color, bool> white = c => c.R > 200 && c.G > 200 && c.B > 200;
    static readonly Func<Color, bool> red = c => c.R > 200 && c.G < 60 && c.B < 60;

    [Fact]
    public void MenuDrawsRowsAndTheSelectionInItsColour()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            int line = g.currentFont.LineSpacing;
            cMenu menu = build(g.currentFont, cMenu.SelectedMenuItemEffect.none);
            // Row 0 holds the selected item, Play, drawn in the selection colour yellow. Row 1
            // holds Options in white, and neither row shows the other's colour.
            Color[] pixels = GameThread.Drawn(g, () => menu.draw(g));
            var row0 = new Rectangle(0, 0, 320, line);
            var row1 = new Rectangle(0, line, 320, line);
            Assert.True(GameThread.Count(pixels, row0, yellow) > 20);
            Assert.Equal(0, GameThread.Count(pixels, row0, white));
            Assert.True(GameThread.Count(pixels, row1, white) > 20);
            Assert.Equal(0, GameThread.Count(pixels, row1, yellow));
            // The yellow pixel count of the plain selection is the baseline that the bounce effect
            // must beat.
            int plainWidth = GameThread.Count(pixels, row0, yellow);

            // A cycle of 1 s with the same period lands the selection colour on red.
            menu.cycleSelectedColor(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)), Color.Red, Color.Blue, 1);
            Assert.True(GameThread.Count(GameThread.Drawn(g, () => menu.draw(g)), row0, red) > 20);

            cMenu bouncing = build(g.currentFont, cMenu.SelectedMenuItemEffect.bounce);
            // After 0.4 s of bounce, the selection yields more than 1.3 times the plain yellow
            // pixel count, counted in a strip 8 pixels taller than a row.
            bouncing.updateTimer(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.4)));
            Assert.True(GameThread.Count(GameThread.Drawn(g, () => bouncing.draw(g)), new Rectangle(0, 0, 320, line + 8), yellow) > plainWidth * 1.3);

            // drawHorizontal lays every item on the first row. The unselected items are white and
            // the selection is still red from the earlier cycle, and nothing is drawn from line +
            // 4 down.
            Color[] horizontal = GameThread.Drawn(g, () => menu.drawHorizontal(g));
            Assert.True(GameThread.Count(horizontal, row0, white) > 40);
            Assert.True(GameThread.Count(horizontal, row0, red) > 20);
            Assert.Equal(0, GameThread.Count(horizontal, new Rectangle(0, line + 4, 320, line), c => c != Color.Black));
            Assert.True(GameThread.Count(GameThread.Drawn(g, () => bouncing.drawHorizontal(g)), new Rectangle(0, 0, 320, line + 8), yellow) > plainWidth * 1.3);

            // The texture's bottom-right pixel is the Navy background and the menu text shows in
            // white. A second call with the same arguments returns the same texture object.
            Texture2D texture = menu.createTexture(g, Color.Navy, 200, 100);
            var data = new Color[200 * 100];
            texture.GetData(data);
            Assert.Equal(Color.Navy, data[99 * 200 + 199]);
            Assert.Contains(data, c => white(c));
            Assert.Same(texture, menu.createTexture(g, Color.Navy, 200, 100));
            // After createTexture, the first render target is the 320-pixel-wide one again.
            Assert.Equal(320, ((Texture2D)g.graphicsDevice.GetRenderTargets()[0].RenderTarget).Width);
        });
    }
}
