/*
 * Checks that SetupLanguage.T picks the column for the chosen Preference, gives English to
 * languages without a column and returns unknown text unchanged; Preference is reset to null
 * afterwards.
 */
using Xunit;

namespace CalbeRix.Tests
{
    public class SetupLanguageTests
    {
        [Fact]
        public void PreferencePicksTheColumnAndOtherLanguagesGetEnglish()
        {
            try
            {
                SetupLanguage.Preference = "uk";
                Assert.Equal("Встановити", SetupLanguage.T("Установить"));
                SetupLanguage.Preference = "de";
                Assert.Equal("Install", SetupLanguage.T("Установить"));
                Assert.Equal("Не ключ", SetupLanguage.T("Не ключ"));
            }
            finally { SetupLanguage.Preference = null; }
        }
    }
}
