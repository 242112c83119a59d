/*
 * Collects every quoted IDS_ identifier from the installer's source files and checks that
 * WpfTextProvider gives a real text for each in English, German and Czech. It also checks that the
 * languages differ, that format arguments survive, and that an unsupported culture falls back to
 * English. The thread's UI culture is changed to pick each language and is restored at the end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VelteNix.FSX.Installer;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// Every text the installer looks up exists in each of its languages.
    /// </summary>
    public class StringResourceTests
    {
        [Fact]
        public void EveryIdTheInstallerLooksUpHasATextInEachLanguage()
        {
            string installerSource = Path.Combine(FindRepositoryRoot(), "src", "VelteNix", "FSX", "Installer");
            // Designer files are skipped. Only quoted ids made of upper-case letters, digits and
            // underscores count, each once.
            string[] ids = Directory.GetFiles(installerSource, "*.cs")
                .Where(file => !file.EndsWith(".Designer.cs"))
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"(IDS_[A-Z0-9_]+)\"").Cast<Match>())
                .Select(match => match.Groups[1].Value).Distinct().ToArray();
            // Makes sure the folder and the pattern found a real set of ids before the loop checks
            // them.
            Assert.True(ids.Length > 40);
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            string englishNext = null;
            try
            {
                foreach (string culture in new[] { "en-US", "de-DE", "cs-CZ" })
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
                    var texts = new WpfTextProvider();
                    foreach (string id in ids)
                        Assert.NotEqual(id, texts.GetString(id));
                    // en-US comes first, so englishNext holds the English Next label, and the
                    // later languages must differ from it.
                    if (englishNext == null)
                        englishNext = texts.GetString("IDS_BTN_NEXT");
                    else
                        Assert.NotEqual(englishNext, texts.GetString("IDS_BTN_NEXT"));

                    // The translation must still place the number and the line break, so its {0}
                    // and {1} placeholders are kept.
                    string space = string.Format(texts.GetString("IDS_FOLDER_ENOUGHSPACE"), 1234, Environment.NewLine);
                    Assert.Contains("1234", space);
                    Assert.Contains(Environment.NewLine, space);
                    Assert.Contains("Mega Airport Prague", string.Format(texts.GetString("IDS_PREREQ_SIMULATORRUNNING"), Environment.NewLine, "Mega Airport Prague"));
                }
                // a language without texts falls back to English
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal(englishNext, new WpfTextProvider().GetString("IDS_BTN_NEXT"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>
        /// Walks up from the test binaries to the first folder that has a src subfolder, so the
        /// test must run from somewhere below such a folder.
        /// </summary>
        private static string FindRepositoryRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "src")))
                folder = folder.Parent;
            return folder.FullName;
        }
    }
}
