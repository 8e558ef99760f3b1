/*
 * Static helpers: a seeded boolean that is true for about two fifths of seeds, a bool-to-int
 * conversion, and word wrapping that inserts line breaks so each line fits a pixel width measured
 * with a SpriteFont.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Text;

namespace GameMachine
{
    public static class GM_Utils
    {
        public static bool generateRandomBool(int seed)
        {
            // A new generator is made on every call, so the same seed always gives the same
            // answer; Next(100) returns 0 to 99, and 40 of those 100 values give true.
            var random = new Random(seed);

            if (random.Next(100) < 40)
            {
                return true;
            }
            return false;
        }

        public static int convertBoolToInt(bool value)
        {
            if (value)
            {
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Words are split on single spaces. A second space in a row makes an empty word, and that
        /// empty word still adds a separator to the output.
        /// </summary>
        public static string wrapText(SpriteFont font, string text, int width)
        {
            int i = 0;

            // line holds the pending word after a one-character separator slot, copy holds the
            // output line being built plus that word, and result collects what is emitted.
            StringBuilder line = new StringBuilder();
            StringBuilder result = new StringBuilder();
            StringBuilder copy = new StringBuilder();
            line.Append(' ');
            // The end of the text closes the last word like a space, so it is measured too.
            for (i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] != ' ')
                {
                    line.Append(text[i]);
                }
                else
                {
                    copy.Append(line);
                    
                    try  // for language characters
                    {
                        // The measured text is the current line including the new word. On
                        // overflow, the new word starts the next line and its measure.
                        if ((int)font.MeasureString(copy.ToString()).X > width)
                        {
                            // The separator slot becomes a newline, which moves the word down, and
                            // copy restarts as just the word. For example, if ' red fox' is too
                            // wide, result gets '\nfox' and copy becomes 'fox'.
                            line[0] = '\n';
                            copy.Length = 0;
                            copy.Append(line, 1, line.Length - 1);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // MeasureString throws ArgumentException for characters the font lacks.
                        // Here the grave-accented vowels in copy are swapped for plain ones and
                        // the measure is retried, while result still gets the original characters
                        // from line.
                        for (int k = 0; k < copy.Length; k++)
                        {
                            switch (copy[k])
                            {
                                case 'à':
                                    copy[k] = 'a';
                                    break;
                                case 'è':
                                    copy[k] = 'e';
                                    break;
                                case 'ì':
                                    copy[k] = 'i';
                                    break;
                                case 'ò':
                                    copy[k] = 'o';
                                    break;
                                case 'ù':
                                    copy[k] = 'u';
                                    break;
                            }
                        }

                        if ((int)font.MeasureString(copy.ToString()).X > width)
                        {
                            line[0] = '\n';
                            copy.Length = 0;
                            copy.Append(line, 1, line.Length - 1);
                        }
                    }

                    result.Append(line);
                    line.Length = 0;
                    line.Append(' ');
                }
            }
            // This drops the separator in front of the first word.
            result.Remove(0, 1);

            return result.ToString();
        }
    }
}
