/*
 * Keeps a flat list of menu items, each tagged with a depth, and shows only the items at the
 * current depth. Input goes to the selected item; back pops a stack of earlier depths that
 * changeDepth pushes onto, so navigation returns along the same path. Items are chained to their
 * neighbours through setLinks, either in a ring by buildSimpleMenu or per depth by buildLinks.
 * Drawing renders every visible item in plain form, then redraws the selected one over its row in
 * the selected color, optionally with a pulsing scale; createTexture renders the same output into
 * a reusable render target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameMachine
{
    public class cMenu
    {
        public enum SelectedMenuItemEffect
        {
            none,
            bounce,
        }

        public enum MenuInput
        {
            up,
            down,
            left,
            right,
            enter,
            back,
        }

        public enum MenuAlignment
        {
            left,
            center,
        }

        #region members
        public cMenuItem selectedItem { get; set; }

        public SpriteFont baseFont { get; set; }

        private Color _fontColor;
        public Color Color { get { return _fontColor; } }

        private Color selectedFontColor;

        private Rectangle area;
        public Rectangle menuArea { get { return area; } }

        /// <summary>
        /// Every item of every depth lives here in insertion order; lookups and drawing filter it
        /// by depth.
        /// </summary>
        List<cMenuItem> components = new List<cMenuItem>();

        private SelectedMenuItemEffect selectedEffect;

        public MenuAlignment alignment { get; set; }

        private float timer;

        /// <summary>
        /// Next GUID to hand out; buildSimpleMenu and addItem both advance it.
        /// </summary>
        public int GUIDcount;

        public string returnMessage { get; set; }

        public short currentDepth { get; set; }

        /// <summary>
        /// Depths left by forward changeDepth calls, most recent last; back and reset consume it.
        /// </summary>
        private List<short> depthHistory = new List<short>();

        /// <summary>
        /// Ping-pong position between 0 and 1 used by cycleColor; its direction is +1 or -1.
        /// </summary>
        private float cycleProgress;
        private short cycleProgressDirection = 1;

        /// <summary>
        /// Same ping-pong state, kept separately so cycleSelectedColor runs independently of
        /// cycleColor.
        /// </summary>
        private float cycleProgress_selected;
        private short cycleProgressDirection_selected = 1;
        #endregion

        public cMenu(Rectangle menuArea, SpriteFont font, Color fontColor, Color selectedFontColor, SelectedMenuItemEffect effect)
        {
            _fontColor = fontColor;
            this.selectedFontColor = selectedFontColor;
            area = menuArea;
            selectedEffect = effect;
            baseFont = font;
            currentDepth = 0;
            alignment = MenuAlignment.center;
        }

        /// <summary>
        /// Appends one basic text item per string at the given depth, taking the return type and
        /// message from the same index, so both arrays need at least strings.Length entries. The
        /// new items are then linked into a ring, earlier neighbour first and later second.
        /// Example: with 3 existing items and 2 strings, item 3 gets (4, 4) and item 4 gets (3, 3).
        /// </summary>
        public void buildSimpleMenu(int depth, string[] strings, cMenuItem.ReturnType[] returnTypes, string[] returnMessages)
        {
            int componentsCount = components.Count;
            for (int i = 0; i < strings.Length; i++)
            {
                components.Add(new cMenuItem_BasicText(GUIDcount, this, depth,
                    strings[i], returnTypes[i], returnMessages[i]));
                GUIDcount++;
            }
            for (int i = componentsCount; i < components.Count; i++)
            {
                // A single string makes i the first and last at once, so it is linked to itself.
                if (i == componentsCount || i == components.Count - 1)
                {
                    if (i == componentsCount)
                    {
                        ((cMenuItem_BasicText)components[i]).setLinks(
                            components[components.Count - 1], components[i == components.Count - 1 ? componentsCount : i + 1]);
                    }
                    else
                    {
                        ((cMenuItem_BasicText)components[i]).setLinks(components[i - 1], components[componentsCount]);
                    }
                }
                else
                {
                    ((cMenuItem_BasicText)components[i]).setLinks(components[i - 1], components[i + 1]);
                }
            }
            // This selects the first item of the whole list, not the first of the items just
            // added; with no items at all the index throws.
            selectedItem = components[0];
        }

        public void updateTimer(GameTime gameTime)
        {
            // The accumulated seconds drive the bounce pulse in draw and drawHorizontal.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public void cycleColor(GameTime gameTime, Color startColor, Color endColor, float speed)
        {
            // The color is blended from the progress before it advances; alpha is left untouched
            // and the byte cast truncates. Example: start (0,0,0) and end (200,100,0) at progress
            // 0.25 give R 50 and G 25.
            _fontColor.R = (byte)(startColor.R + (endColor.R - startColor.R) * cycleProgress);
            _fontColor.G = (byte)(startColor.G + (endColor.G - startColor.G) * cycleProgress);
            _fontColor.B = (byte)(startColor.B + (endColor.B - startColor.B) * cycleProgress);

            // Progress moves by speed units per second and reverses at 1 and at 0, where it is
            // clamped; with speed 2 one leg takes half a second.
            cycleProgress += (float)gameTime.ElapsedGameTime.TotalSeconds * speed * cycleProgressDirection;
            if (cycleProgressDirection == 1 && cycleProgress >= 1)
            {
                cycleProgress = 1;
                cycleProgressDirection = -1;
            }
            if (cycleProgressDirection == -1 && cycleProgress <= 0)
            {
                cycleProgress = 0;
                cycleProgressDirection = 1;
            }

            // After this, selected and unselected items share one color until cycleSelectedColor
            // or modifySelectionEffect sets selectedFontColor again.
            selectedFontColor = _fontColor;
        }

        public void cycleSelectedColor(GameTime gameTime, Color startColor, Color endColor, float speed)
        {
            // Same interpolation and reversal as cycleColor, applied to the selected-item color
            // with its own progress.
            selectedFontColor.R = (byte)(startColor.R + (endColor.R - startColor.R) * cycleProgress_selected);
            selectedFontColor.G = (byte)(startColor.G + (endColor.G - startColor.G) * cycleProgress_selected);
            selectedFontColor.B = (byte)(startColor.B + (endColor.B - startColor.B) * cycleProgress_selected);

            cycleProgress_selected += (float)gameTime.ElapsedGameTime.TotalSeconds * speed * cycleProgressDirection_selected;
            if (cycleProgressDirection_selected == 1 && cycleProgress_selected >= 1)
            {
                cycleProgress_selected = 1;
                cycleProgressDirection_selected = -1;
            }
            if (cycleProgressDirection_selected == -1 && cycleProgress_selected <= 0)
            {
                cycleProgress_selected = 0;
                cycleProgressDirection_selected = 1;
            }
        }

        public void addItem(cMenuItem item)
        {
            // The counter advances even though the item's GUID comes from the caller, so callers
            // read GUIDcount before building the item, as the OK popup does.
            components.Add(item);
            GUIDcount++;
        }

        public void applyInput(MenuInput input)
        {
            switch (input)
            {
                case MenuInput.up:
                    selectedItem.upInput();
                    break;
                case MenuInput.down:
                    selectedItem.downInput();
                    break;
                case MenuInput.left:
                    selectedItem.leftInput();
                    break;
                case MenuInput.right:
                    selectedItem.rightInput();
                    break;
                case MenuInput.enter:
                    selectedItem.enterInput();
                    break;
                case MenuInput.back:
                    // Back with an empty history does nothing. Otherwise it returns to the most
                    // recent depth without pushing it again, then drops that entry.
                    if (depthHistory.Count > 0)
                    {
                        returnMessage = "";
                        changeDepth(depthHistory[depthHistory.Count - 1], true);
                        depthHistory.RemoveAt(depthHistory.Count - 1);
                    }
                    break;
            }
        }

        public void modifySelectionEffect(SelectedMenuItemEffect effect, Color selectedColor)
        {
            selectedEffect = effect;
            selectedFontColor = selectedColor;
        }

        /// <summary>
        /// Forward moves push the depth being left so that back can return to it. The first
        /// selectable item at the new depth, in list order, becomes selected; if there is none, a
        /// blank placeholder with depth -1 and GUID 0 is selected instead, and it is never added to
        /// the list.
        /// </summary>
        public void changeDepth(Int16 depthLevel, bool goingBack)
        {
            if (!goingBack)
            {
                depthHistory.Add(currentDepth);
            }
            currentDepth = depthLevel;
            int i = 0;
            bool changeHasBeenPerformed = false;
            while (!changeHasBeenPerformed && i < components.Count)
            {
                if (components[i].depth == depthLevel && components[i].returnType != cMenuItem.ReturnType.nonSelectable)
                {
                    changeHasBeenPerformed = true;
                    selectedItem = components[i];
                }
                i++;
            }
            if (!changeHasBeenPerformed)
            {
                selectedItem = new cMenuItem_BasicText(0, this, -1, "", cMenuItem.ReturnType.normal, "");
            }
        }

        /// <summary>
        /// Chains the selectable items of one depth in list order, each pair through two setLinks
        /// calls, then joins the last and first into a ring. At least one selectable item must
        /// exist at that depth; otherwise firstElement stays null and the final calls throw.
        /// </summary>
        public void buildLinks(int depth)
        {
            cMenuItem firstElement = null;
            cMenuItem lastElement = null;
            cMenuItem previousItem = null;
            cMenuItem secondToLastElement = null;
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].depth == depth && components[i].returnType != cMenuItem.ReturnType.nonSelectable)
                {
                    if (firstElement == null)
                    {
                        firstElement = components[i];
                    }
                    lastElement = components[i];
                    if (previousItem != null)
                    {
                        components[i].setLinks(previousItem, null);
                        previousItem.setLinks(null, components[i]);
                    }
                    secondToLastElement = previousItem;
                    previousItem = components[i];
                }
            }
            firstElement.setLinks(lastElement, null);
            lastElement.setLinks(secondToLastElement, firstElement);
        }

        /// <summary>
        /// Matches by entry text at the current depth only; the first match wins, and with no match
        /// the selection stays as it was.
        /// </summary>
        public void forceSelection(string menuEntry)
        {
            bool elementFound = false;
            int i = 0;
            while (!elementFound && i < components.Count)
            {
                if (components[i].menuEntry == menuEntry && components[i].depth == currentDepth)
                {
                    elementFound = true;
                    selectedItem = components[i];
                }
                i++;
            }
        }

        /// <summary>
        /// Searches every depth and returns the first item whose entry text matches, or null.
        /// </summary>
        public cMenuItem getMenuElement(string menuEntry)
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].menuEntry == menuEntry)
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list on each call, including non-selectable items.
        /// </summary>
        public List<cMenuItem> getMenuElements(int depth)
        {
            List<cMenuItem> elements = new List<cMenuItem>();
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].depth == depth)
                {
                    elements.Add(components[i]);
                }
            }
            return elements;
        }

        public cMenuItem getFirstElementOfType(cMenuItem.MenuItemClass type, int depth)
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].depth == depth && components[i].itemClass == type)
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reinitialises the menu, in case it is recalled twice receiving no input.
        /// </summary>
        public void reset()
        {
            // Going to depth 0 as a back move keeps depth 0 off the history, which is then
            // emptied.
            returnMessage = "";
            changeDepth(0, true);
            depthHistory.Clear();
        }

        public int getEffectiveHeight()
        {
            // Counts every item at the current depth, selectable or not.
            int nbrMenuEntry = 0;
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i].depth == currentDepth)
                {
                    nbrMenuEntry++;
                }
            }
            // One line's height is the measured height of "a", truncated before multiplying.
            // Example: 18.6 pixels and 4 entries give 72.
            return (int)baseFont.MeasureString("a").Y * nbrMenuEntry;
        }

        /// <summary>
        /// Draw this bitch.
        /// </summary>
        public void draw(cGraphicProcessor gProcessor)
        {
            int i;
            // Every item is told it is unselected before the selected one is flagged, so only the
            // selected item is left flagged.
            for (i = 0; i < components.Count; i++)
            {
                components[i].comunicateSelection(false);
            }
            selectedItem.comunicateSelection(true);
            int yOffset = 0;
            int selectedYoffset = 0;
            float fontOffset;
            string text;
            // The first pass draws each item at the current depth in unselected form, one
            // LineSpacing per row down from the top of the area, and records the selected item's
            // row by GUID; if no row matches, the selected text lands on the first row.
            for (int k = 0; k < components.Count; k++)
            {
                if (components[k].depth == currentDepth)
                {
                    // draw this crazy ass element.
                    text = components[k].getTextToDisplay(false, out fontOffset);
                    // Each item passes back an offset that is subtracted from the area's center;
                    // the OK popup returns half its text width, which centers it.
                    Vector2 pos = new Vector2(area.Center.X - fontOffset, area.Top + baseFont.LineSpacing * yOffset);
                    gProcessor.spriteBatch.DrawString(baseFont, text, pos, _fontColor);
                    if (components[k].GUID == selectedItem.GUID)
                    {
                        selectedYoffset = yOffset;
                    }
                    yOffset++;
                }
            }
            // The second pass draws the selected form over its recorded row in the selected color.
            text = selectedItem.getTextToDisplay(true, out fontOffset);
            switch (selectedEffect)
            {
                case SelectedMenuItemEffect.none:
                    gProcessor.spriteBatch.DrawString(baseFont, text,
                        new Vector2(area.Center.X - fontOffset, area.Top + baseFont.LineSpacing * selectedYoffset), selectedFontColor);
                    break;
                case SelectedMenuItemEffect.bounce:
                    // Scale pulses between 1.2 and 1.4 following the absolute sine of four times
                    // the timer, repeating about every 0.79 seconds; the offset is scaled along
                    // with the text so the text stays around the center.
                    float offset = (float)Math.Abs(Math.Sin(timer * 4)) * 0.2f;
                    gProcessor.spriteBatch.DrawString(baseFont, text,
                        new Vector2(area.Center.X - fontOffset * (1.2f + offset), area.Top + baseFont.LineSpacing * selectedYoffset), selectedFontColor,
                        0, Vector2.Zero, 1.2f + offset, SpriteEffects.None, 0);
                    yOffset++;
                    break;
            }
    
        }

        /// <summary>
        /// Draw the menu in an horizontal way, the text will be displayed horizontally instead of vertically.
        /// </summary>
        /// <param name="gProcessor">Graphic processor used for rendering</param>
        public void drawHorizontal(cGraphicProcessor gProcessor)
        {
            // Lays out the items of the current depth in one row, centered on the area, 20 pixels
            // apart, along the area's top edge.
            int i;
            for (i = 0; i < components.Count; i++)
            {
                components[i].comunicateSelection(false);
            }
            int xOffset = 0;
            float selectedXoffset = 0;
            string text;
            float localOffset;
            float totalOffset = 0;
            // Total row width is the sum of the unselected text widths plus a 20 pixel gap for
            // each item, minus the trailing gap. Example: widths 50 and 70 give 140, so the row
            // starts 70 pixels left of center.
            for (int k = 0; k < components.Count; k++)
            {
                if (components[k].depth == currentDepth)
                {
                    totalOffset += baseFont.MeasureString(components[k].getTextToDisplay(false, out localOffset)).X + 20;
                }
            }
            totalOffset -= 20;
            float elapsedOffset = 0;
            // Selection is flagged only after measuring, so the total above uses every item's
            // unselected text.
            selectedItem.comunicateSelection(true);
            for (int k = 0; k < components.Count; k++)
            {
                if (components[k].depth == currentDepth)
                {
                    // draw this crazy ass element.
                    text = components[k].getTextToDisplay(false, out localOffset);
                    Vector2 pos = new Vector2(area.Center.X - totalOffset / 2 + elapsedOffset, area.Top);
                    gProcessor.spriteBatch.DrawString(baseFont, text, pos, _fontColor);
                    if (components[k].GUID == selectedItem.GUID)
                    {
                        selectedXoffset = elapsedOffset;
                    }
                    // The advance uses each item's selected-form width, which can differ from the
                    // width summed above.
                    elapsedOffset += baseFont.MeasureString(components[k].getTextToDisplay(true, out localOffset)).X + 20;
                }
            }
            text = selectedItem.getTextToDisplay(true, out localOffset);
            switch (selectedEffect)
            {
                case SelectedMenuItemEffect.none:
                    gProcessor.spriteBatch.DrawString(baseFont, text,
                        new Vector2(area.Center.X - totalOffset / 2 + selectedXoffset, area.Top), selectedFontColor);
                    break;
                case SelectedMenuItemEffect.bounce:
                    // Same pulse as in draw, but here the text grows from its left edge instead of
                    // around a center.
                    float offset = (float)Math.Abs(Math.Sin(timer * 4)) * 0.2f;
                    gProcessor.spriteBatch.DrawString(baseFont, text,
                        new Vector2(area.Center.X - totalOffset / 2 + selectedXoffset, area.Top), selectedFontColor,
                        0, Vector2.Zero, 1.2f + offset, SpriteEffects.None, 0);
                    xOffset++;
                    break;
            }
        }

        /// <summary>
        /// Render target reused by createTexture; it is created on first use.
        /// </summary>
        RenderTarget2D textureCreator;
        /// <summary>
        /// Create a texture based on the parameters given, texture is deliberatly not transparent.
        /// </summary>
        public Texture2D createTexture(cGraphicProcessor gProcessor, Color backgroundColor, int width, int height)
        {
            // The render target is reused and only rebuilt, the old one disposed, when the size
            // changes. The same object is returned each time, so a later call draws over an
            // earlier result.
            if (textureCreator == null || textureCreator.Width != width || textureCreator.Height != height)
            {
                if (textureCreator != null)
                    textureCreator.Dispose();
                textureCreator = new RenderTarget2D(gProcessor.graphicsDevice, width, height);
            }
            // The target is set before clearing so the clear fills the texture, and the batch is
            // ended before switching back so its drawing is flushed into it.
            gProcessor.graphicsDevice.SetRenderTarget(textureCreator);
            gProcessor.graphicsDevice.Clear(backgroundColor);
            gProcessor.spriteBatchBegin();
            draw(gProcessor);
            gProcessor.spriteBatchEnd();
            gProcessor.setBaseRenderTarget();
            return textureCreator;
        }
    }
}
