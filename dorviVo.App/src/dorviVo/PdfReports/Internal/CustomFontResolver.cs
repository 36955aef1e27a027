/*
 * Supplies PdfSharp with font data from embedded resources. ResolveTypeface turns a family name
 * and bold/italic flags into a face key such as "OpenSans#b", and PdfSharp later hands that key to
 * GetFont, which returns the matching resource bytes. The keys in the two switches must therefore
 * match exactly. Families other than OpenSans and Orbitron go to the platform resolver first, and
 * fall back to OpenSans in the requested style.
 */
using PdfSharp.Fonts;
using dorviVo.App.Properties;

namespace dorviVo.PdfReports.Internal
{
    public class CustomFontResolver : IFontResolver
    {
        public byte[] GetFont(string faceName)
        {
            switch (faceName)
            {
                case "OpenSans#bi":
                    return Resources.OpenSans_BoldItalic;

                case "OpenSans#b":
                    return Resources.OpenSans_Bold;

                case "OpenSans#i":
                    return Resources.OpenSans_Italic;

                case "OpenSans#":
                    return Resources.OpenSans_Regular;

                case "Orbitron#":
                    return Resources.Orbitron_Regular;

                // Any key that ResolveTypeface never produces gets null.
                default:
                    return null;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // Lower-casing lets "OpenSans", "opensans" and "OPENSANS" all match, and it also ends
            // the fallback's recursive call after one step.
            switch (familyName.ToLowerInvariant())
            {
                case "opensans":
                    // Example: isBold and isItalic both true give "OpenSans#bi", which GetFont
                    // answers with the bold-italic resource.
                    if (isBold)
                    {
                        if (isItalic)
                        {
                            return new FontResolverInfo("OpenSans#bi");
                        }

                        return new FontResolverInfo("OpenSans#b");
                    }
                    else
                    {
                        if (isItalic)
                        {
                            return new FontResolverInfo("OpenSans#i");
                        }
                        else
                        {
                            return new FontResolverInfo("OpenSans#");
                        }
                    }

                // Orbitron has only one face, so the bold and italic flags are ignored.
                case "orbitron":
                    return new FontResolverInfo("Orbitron#");

                default:
                    // A font the system does not have (Arial, say, off Windows) is set in OpenSans.
                    return PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic)
                        ?? ResolveTypeface("OpenSans", isBold, isItalic);
            }
        }
    }
}
