/*
 * Checks the language lookup: integer codes from the error enum and the HALanguage enum both map
 * to text, ErrorInfo builds its message from that text, and SetLanguage falls back to the client
 * default.
 */
using System.Reflection;
using HAUtility.DataDefinition;
using HAUtility.LangLib;
using Xunit;

namespace HAUtility.Tests
{
    public class LangTests
    {
        [Fact]
        public void TransLanguageGivesTheTextOfTheFile()
        {
            // A code with no entry gives an empty string, not null.
            Assert.Equal("Redis connection error.", LangManager.TransLanguage((int)ERROR_CODE.ERROR_0003));
            Assert.Equal("New Password", LangManager.TransLanguage((int)LangManager.HALanguage.NEW_PASSWORD));
            Assert.Equal(string.Empty, LangManager.TransLanguage(99999));
        }

        [Fact]
        public void GetErrorMessageHoldsTheMethodTheTextAndTheMessage()
        {
            // The built message holds the name of the calling method, the code's text and the
            // extra string.
            string message = new ErrorInfo(ERROR_CODE.ERROR_0003, ErrorMessageType.STRING, "port 6379").GetErrorMessage();

            Assert.Contains(nameof(GetErrorMessageHoldsTheMethodTheTextAndTheMessage), message);
            Assert.Contains("Redis connection error.", message);
            Assert.Contains("port 6379", message);
        }

        [Fact]
        public void SetLanguageOfNothingFallsBackToTheDefaultLanguage()
        {
            // Reflection clears the private static currentLanguage, and MultilingualOperation is
            // cleared too, so SetLanguage starts with no language chosen in either place.
            typeof(LangManager).GetField("currentLanguage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            MultilingualOperation.Language = null;

            // Null falls back to DefaultClientConfig.LANGUAGE in both places.
            LangManager.SetLanguage(null);

            Assert.Equal(DefaultClientConfig.LANGUAGE, LangManager.GetCurrnetLanguage());
            Assert.Equal(DefaultClientConfig.LANGUAGE, MultilingualOperation.Language);
        }
    }
}
