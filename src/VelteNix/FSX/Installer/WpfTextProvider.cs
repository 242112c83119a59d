/*
 * Fills WPF controls with localized text from DalsaraResourceManager. TextBlock content is
 * formatted with optional arguments and split on [b] and [/b] markers into alternating normal and
 * bold runs. Two static helpers measure whether text fits a TextBox and shorten long paths for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VelteNix.FSX.Installer
{
    public class WpfTextProvider
    {
        private DalsaraResourceManager m_xrm;

        public WpfTextProvider()
        {
            m_xrm = new DalsaraResourceManager();
        }

        /// <summary>
        /// Re-reads the current UI culture, so later lookups use its strings.
        /// </summary>
        public void SetLanguageSet()
        {
            m_xrm.SetLanguageSet();
        }

        #region STATIC METHODS

        /// <summary>
        /// Measures the text in the box's own font, size and brush. ActualWidth is 0 until the box
        /// has been laid out, so before then any text with width counts as bigger.
        /// </summary>
        public static bool IsContentBiggerThanTextBox(string content, TextBox tb)
        {
            // create typeface
            Typeface typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);

            FormattedText ft = new FormattedText(content,
                                                 CultureInfo.CurrentCulture,
                                                 FlowDirection.LeftToRight,
                                                 typeface,
                                                 tb.FontSize,
                                                 tb.Foreground);

            return ft.Width > tb.ActualWidth;
        }

        /// <summary>
        /// Example: C:\a\b\c\d.txt splits into five parts. Parts 1 and 2 become ..., the drive gets
        /// its separator back, and the result is C:\...\...\c\d.txt. Paths with fewer than five
        /// parts are returned unchanged.
        /// </summary>
        public static string GetShrinkedPath(string path)
        {
            string[] arr = path.Split(Path.DirectorySeparatorChar);
            if (arr.Length < 5)
            {
                return path;
            }

            // replace few middle entries with ellipsis
            for (int i = 1; i < arr.Length - 2; i++)
            {
                arr[i] = "...";
            }

            // special handling for drives
            if (Regex.IsMatch(arr[0], ".:"))
            {
                arr[0] = string.Format("{0}\\", arr[0]);
            }

            return Path.Combine(arr);
        }

        #endregion

        #region PUBLIC METHODS

        public void SetCheckBoxContent(CheckBox checkBox, string stringId)
        {
            checkBox.Content = GetString(stringId);
        }

        public void SetTexBlockContent(TextBlock textBlock, string stringId)
        {
            // Clearing Text also removes the existing inlines, so the new runs replace earlier
            // content rather than append to it.
            textBlock.Text = "";
            textBlock.Inlines.AddRange(GetFormatedText(stringId));
        }


        public void SetTexBlockContent(TextBlock textBlock, string stringId, params object[] args)
        {
            // Without arguments this overload leaves the block unchanged.
            if (args == null || args.Length == 0)
            {
                return;
            }
        
            textBlock.Text = "";
            textBlock.Inlines.AddRange(GetFormatedText(stringId, args));
        }

        public string GetString(string stringId)
        {
            return m_xrm.GetString(stringId);
        }

        private List<Run> GetFormatedText(string stringId,params object[] args)
        {
            string outString = "";
            try
            {
                outString = m_xrm.GetString(stringId);
                outString = string.Format(outString, args);
            }
            catch (System.FormatException)
            {
                MessageBox.Show($"String '{outString}' with ID '{stringId}' is not correct!");
                throw new Exception();
            }

            return GetInlines(outString);
        }

        private List<Run> GetFormatedText(string stringId)
        {
            return GetInlines(m_xrm.GetString(stringId));
        }
        
        /// <summary>
        /// Both markers split the same way, so each one simply toggles the weight, and [/b] does
        /// not have to close a [b].
        /// </summary>
        private static string[] c_inlineSeparators = new[] { "[b]", "[/b]" };

        private static List<Run> GetInlines(string sourceString)
        {
            return GetInlines(sourceString, FontWeights.Normal);
        }
        private static List<Run> GetInlines(string sourceString, FontWeight defaultWeight)
        {
            List<Run> runsList = new List<Run>();

            bool bold = false; // default state 

            // Segments alternate between normal and bold, starting with normal. Empty entries are
            // kept as empty runs, so text that begins with [b] starts on a bold segment.
            foreach (string s in sourceString.Split(c_inlineSeparators, StringSplitOptions.None))
            {
                // Example: "Go [b]now[/b]!" yields the runs "Go ", "now" in bold, and "!".
                Run run = new Run(s);

                if (bold)
                {
                    run.AllowDrop = false;
                    run.FontWeight = FontWeights.Bold;
                }

                bold = !bold;

                runsList.Add(run);
            }

            return runsList;
        }

        #endregion
    }
}
