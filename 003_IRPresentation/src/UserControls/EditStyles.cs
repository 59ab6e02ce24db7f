/*
 * Turns the fonts and colors in application settings into named styles inside a text processor and
 * applies them by logical name. The first ApplyStyle or SetDefaultStyle call reaches CreateStyles
 * through GetStyleId. That call creates all six distinct styles at once and caches their ids in an
 * array indexed by the enum. Later calls reuse the cache, so each instance creates its styles only
 * once.
 */
using System;
using System.Drawing;

using SubSystems.TE;
using ZalbeDor;

namespace IRPresentation.UserControls
{
    public class EditStyles
    {
        /// <summary>
        /// Each value is used as an index into styleToStyleId, so a value added here needs an
        /// assignment in CreateStyles or it maps to id 0.
        /// </summary>
        public enum Style
        {
            MainTitle,
            Group,
            DocumentTitle,
            Subheading1,
            TableHeading,
            Normal,
            Heading,
            EmptyHeading
        }

        Tern                textProcessor;
        ApplicationSettings applicationSettings;
        int[]               styleToStyleId;

        public EditStyles(Tern textProcessor, ApplicationSettings applicationSettings)
        {
            this.textProcessor       = textProcessor;
            this.applicationSettings = applicationSettings;
            styleToStyleId           = null;
        }

        /// <summary>
        /// The null check limits creation to the first call per instance.
        /// </summary>
        private void CreateStyles()
        {
            if (null == styleToStyleId)
            {
                styleToStyleId = new int[Enum.GetNames(typeof(Style)).Length];
                styleToStyleId[(int)Style.MainTitle]     = CreateStyleId("MainTitle", applicationSettings.MainTitleFont, applicationSettings.MainTitleColor);
                styleToStyleId[(int)Style.Group]         = CreateStyleId("Group", applicationSettings.GroupFont, applicationSettings.GroupColor);
                styleToStyleId[(int)Style.DocumentTitle] = CreateStyleId("DocumentTitle", applicationSettings.DocumentTitleFont, applicationSettings.DocumentTitleColor);
                styleToStyleId[(int)Style.Subheading1]   = CreateStyleId("Subheading1", applicationSettings.Subheading1Font, applicationSettings.Subheading1Color);
                styleToStyleId[(int)Style.TableHeading]  = CreateStyleId("TableHeading", applicationSettings.TableHeadingFont, applicationSettings.TableHeadingColor);
                styleToStyleId[(int)Style.Normal]        = CreateStyleId("NormalText", applicationSettings.NormalFont, applicationSettings.NormalColor);
                // Heading and EmptyHeading create no style of their own and resolve to the Group
                // style's id.
                styleToStyleId[(int)Style.Heading]       = styleToStyleId[(int)Style.Group];
                styleToStyleId[(int)Style.EmptyHeading]  = styleToStyleId[(int)Style.Group];
            }
        }

        /// <summary>
        /// Opens editing of the named style, then sets its color, size, font and the bold, italic
        /// and underline flags, then closes the edit with the same name; the id returned comes from
        /// the opening call.
        /// </summary>
        private int CreateStyleId(string styleName, Font font, Color color)
        {
            int styleId = textProcessor.TerEditStyle(true, styleName, true, 1, false);
            Check(textProcessor.SetTerColor(color, false));

            // Negative point size is given in twips
            int twips = (int)(font.SizeInPoints * 20f);
            // A 12-point font gives 240 twips, sent as -240.
            Check(textProcessor.SetTerPointSize(-twips, false));
            Check(textProcessor.SetTerFont(font.Name, false));
            // The flag values 2, 4 and 1 are the ones MyTern's Bold, Italic and Underline commands
            // pass to SetTerCharStyle.
            Check(textProcessor.SetTerCharStyle(2, font.Bold, false));
            Check(textProcessor.SetTerCharStyle(4, font.Italic, false));
            Check(textProcessor.SetTerCharStyle(1, font.Underline, false));
            textProcessor.TerEditStyle(false, styleName, true, 1, false);
            return styleId;
        }

        public void ApplyStyle(Style style)
        {
            int styleId = GetStyleId(style);
            Check(textProcessor.TerSelectCharStyle(styleId, false));
        }

        private int GetStyleId(Style style)
        {
            CreateStyles();
            int styleId = styleToStyleId[(int)style];
            return styleId;
        }

        /// <summary>
        /// Reads the style's font name, size, flags and text color back, passing the id negated,
        /// and installs them as the control's default font. FieldControl calls this right after
        /// clearing the control, so the empty text takes the Normal look.
        /// </summary>
        public void SetDefaultStyle(Style style)
        {
            int styleId = GetStyleId(style);
            string fontName;
            int pointSize, styles;
            Check(textProcessor.GetFontInfo(-styleId, out fontName, out pointSize, out styles));
            Color textColor, backColor;
            Check(textProcessor.TerGetTextColor(-styleId, out textColor, out backColor));
            Check(textProcessor.SetTerDefaultFont(fontName, pointSize, styles, textColor, false));
        }

        private void Check(bool success)
        {
        }
    }
}
