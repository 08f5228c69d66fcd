/*
 * Checks the language that LanguageEngine.Read picks when no saved language settings exist: the UI
 * culture's language where there is a file for it, otherwise English. Each case deletes the
 * settings file before and after and puts back the thread's UI culture, so no case leaks into
 * another.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using RENNOTIX.LanguageEngineLib;
using Xunit;

namespace ButtonMonitor.Tests
{
    public class LanguageEngineTests
    {
        [Theory]
        [InlineData("de-DE", "DE_German.xml", "Info")]
        [InlineData("fr-FR", "EN_English.xml", "About")]
        public void A_first_start_takes_the_language_of_the_UI_culture_else_English(string culture, string file, string about)
        {
            CultureInfo was = Thread.CurrentThread.CurrentUICulture;
            File.Delete(TestProgram.LanguageSettings);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            try
            {
                LanguageEngine le = LanguageEngine.Read();
                Assert.Equal(file, le.CurrentLanguage.FileName);
                // String "0001" must hold the About text of the chosen language.
                Assert.Equal(about, le.GetLanguageString("0001"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = was;
                File.Delete(TestProgram.LanguageSettings);
            }
        }
    }
}
