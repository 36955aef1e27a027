/*
 * Measures text for a MigraDoc Font through PdfSharp and wraps text into lines that fit a given
 * width and, optionally, a given height. Realize builds a measuring XGraphics and an XFont lazily
 * on first use and reuses them. Assigning a different Font discards only the cached XFont, so the
 * next measurement rebuilds it from the new font. MeasureString returns a size in points or
 * converts it to the requested unit. MeasureTextBlock calls MeasureString again and again on
 * growing prefixes of each line to find where that line must break.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using PdfSharp.Drawing;

namespace MigraDoc.DocumentObjectModel
{
    public sealed class TextMeasurement
    {
        /// <summary>
        /// The font is required from the start because Realize reads its name, size, bold and
        /// italic flags without a null check.
        /// </summary>
        public TextMeasurement(Font font)
        {
            if (font == null)
                throw new ArgumentNullException(nameof(font));

            _font = font;
        }

        /// <summary>
        /// The size is always measured in points (72 per inch) and then scaled. Point, and any
        /// defined unit not listed in the switch, returns the raw point values unchanged.
        /// </summary>
        public XSize MeasureString(string text, UnitType unitType)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (!Enum.IsDefined(typeof(UnitType), unitType))
                throw new InvalidEnumArgumentException();

            // Realize must run before _gdiFont is read, because it creates the XFont on the first
            // call or after a font change.
            var value = Realize().MeasureString(text, _gdiFont);

            // Example for a width of 144 pt: Inch gives 144 / 72 = 2, Centimeter gives 144 * 2.54
            // / 72 = 5.08, Millimeter gives 50.8, and Pica gives 144 / 12 = 12.
            switch (unitType)
            {
                case UnitType.Centimeter:
                    value.Width = (float)(value.Width * 2.54 / 72);
                    value.Height = (float)(value.Height * 2.54 / 72);
                    break;

                case UnitType.Inch:
                    value.Width = value.Width / 72;
                    value.Height = value.Height / 72;
                    break;

                case UnitType.Millimeter:
                    value.Width = (float)(value.Width * 25.4 / 72);
                    value.Height = (float)(value.Height * 25.4 / 72);
                    break;

                case UnitType.Pica:
                    value.Width = value.Width / 12;
                    value.Height = value.Height / 12;
                    break;
            }
            return value;
        }

        public XSize MeasureString(string text)
        {
            return MeasureString(text, UnitType.Point);
        }

        public Font Font
        {
            get { return _font; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Assigning the same instance keeps the cached XFont. A different instance clears
                // it, and the shared measuring context is kept.
                if (!ReferenceEquals(_font, value))
                {
                    _font = value;
                    _gdiFont = null;
                }
            }
        }

        /// <summary>
        /// Returns the block size and the lines. The width is the widest line and the height is the
        /// sum of the line heights. A NaN height means no height limit.
        /// </summary>
        public (XSize,List<string>) MeasureTextBlock(string text, double width, double height, UnitType unitType)
        {
            Console.WriteLine($"MeasureTextBlock constraints: {width} x {height}");
            List<string> LinesOut = new List<string>();

            // If the whole text, measured as one string, fits the width, it is returned as a
            // single line without splitting at line breaks and without checking the height.
            XSize textsize = MeasureString(text, unitType);
            if (textsize.Width > width)
            {
                // Wrap Text Into Lines
                var textlines = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                double maxWidthReached = 0;
                double maxHeightReached = 0;

                for (int i = 0; i < textlines.Length; i++)
                {
                    string ausgabe = "";
                    int letzteTrennstelleStart = 0;
                    int letzteTrennstelleEnde = 0;
                    string lineToConsider = textlines[i];
                    // Characters are appended one at a time and the prefix is re-measured after
                    // each one. The first character that makes the prefix too wide triggers a line
                    // break.
                    for (int pos = 0; pos < lineToConsider.Length; pos++)
                    {
                        char zeichen = lineToConsider[pos];
                        ausgabe += zeichen.ToString();
                        textsize = MeasureString(ausgabe, unitType);
                        if (textsize.Width > width)
                        {
                            // No break position has been seen since the current line began, so the
                            // line is cut just before the overflowing character. Math.Max keeps at
                            // least one character, so a single character wider than the limit
                            // still makes progress.
                            if (letzteTrennstelleEnde <= letzteTrennstelleStart)
                            {
                                letzteTrennstelleEnde = Math.Max(pos - 1, letzteTrennstelleStart);
                            }
                            // The end index is inclusive, so a breaking space, hyphen or soft
                            // hyphen stays at the end of the emitted line. Example: with a limit
                            // that fits "ab c" and the line "ab cd", the space at index 2 is the
                            // break, and "ab " is emitted.
                            string LineText = lineToConsider.Substring(letzteTrennstelleStart, letzteTrennstelleEnde - letzteTrennstelleStart + 1);
                            textsize = MeasureString(LineText, unitType);
                            // Lines are only added while the running height stays within the
                            // limit. The lines accepted so far are returned, together with their
                            // size.
                            if (!double.IsNaN(height) && (maxHeightReached + textsize.Height > height))
                            {
                                // height doesn't fit anymore
                                return (new XSize(maxWidthReached, maxHeightReached), LinesOut);
                            }

                            Console.WriteLine($"maxWidth: {maxWidthReached} -> {Math.Max(maxWidthReached, textsize.Width)}");
                            maxWidthReached = Math.Max(maxWidthReached, textsize.Width);
                            Console.WriteLine($"maxHeight: {maxHeightReached} -> {maxHeightReached + textsize.Height}");
                            maxHeightReached += textsize.Height;

                            Console.WriteLine("LinesOut += " + LineText);
                            LinesOut.Add(LineText);
                            // The loop rewinds to the break position, and the loop increment moves
                            // it to the start of the next line. Characters read past the break are
                            // then accumulated again for that next line.
                            pos = letzteTrennstelleEnde;
                            letzteTrennstelleStart = letzteTrennstelleEnde + 1;//zeichen nicht übernehmen
                            ausgabe = "";
                        }
                        else
                        {
                            // A whitespace, control, soft hyphen or '-' character that still fits
                            // becomes the latest candidate break position.
                            if (
                                  char.IsWhiteSpace(zeichen) ||
                                  char.IsControl(zeichen) ||
                                  zeichen == UInt16.Parse("00AD", NumberStyles.HexNumber, CultureInfo.InvariantCulture) || //Soft Hyphen
                                  zeichen == '-'
                                )
                            {
                                letzteTrennstelleEnde = pos;
                            }
                        }
                    }

                    // Flush last line
                    if (ausgabe.Length > 0 || lineToConsider.Length == 0)
                    {
                        // The remaining characters form the final line. An empty source line is
                        // still emitted, with the height of an empty string, so blank lines take
                        // up vertical space.
                        textsize = MeasureString(ausgabe, unitType);
                        if (!double.IsNaN(height) && (maxHeightReached + textsize.Height > height))
                        {
                            // height doesn't fit anymore
                            return (new XSize(maxWidthReached, maxHeightReached), LinesOut);
                        }

                        Console.WriteLine($"maxWidth: {maxWidthReached} -> {Math.Max(maxWidthReached, textsize.Width)}");
                        maxWidthReached = Math.Max(maxWidthReached, textsize.Width);
                        Console.WriteLine($"maxHeight: {maxHeightReached} -> {maxHeightReached + textsize.Height}");
                        maxHeightReached += textsize.Height;

                        Console.WriteLine("LinesOut += " + ausgabe);
                        LinesOut.Add(ausgabe);
                    }
                }

                return (new XSize(maxWidthReached, maxHeightReached), LinesOut);
            }
            
            Console.WriteLine("LinesOut += " + text);
            LinesOut.Add(text);
            return (textsize, LinesOut);
        }

        /// <summary>
        /// Creates the 2000 x 2000 point measuring context once and rebuilds the XFont only when it
        /// was cleared. Bold and Italic are combined as flags on top of Regular.
        /// </summary>
        XGraphics Realize()
        {
            if (_graphics == null)
                _graphics = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

            if (_gdiFont == null)
            {
                var fontStyle = XFontStyleEx.Regular;
                if (_font.Bold)
                    fontStyle |= XFontStyleEx.Bold;
                if (_font.Italic)
                    fontStyle |= XFontStyleEx.Italic;
                _gdiFont = new XFont(_font.Name, _font.Size, fontStyle);
            }
            return _graphics;
        }

        /// <summary>
        /// Always non-null, because both the constructor and the setter reject null.
        /// </summary>
        Font _font;
        /// <summary>
        /// A cache derived from _font. Null means it must be rebuilt on the next Realize call.
        /// </summary>
        XFont _gdiFont;
        /// <summary>
        /// Created once and kept for the lifetime of the instance, independent of font changes.
        /// </summary>
        XGraphics _graphics;
    }
}
