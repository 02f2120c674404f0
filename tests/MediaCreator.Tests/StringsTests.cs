/*
 * Checks that every key the app reads has text in the Korean table and, through
 * LocalStringResource, in both English and Korean, with the tokens the pages replace. The second
 * test shows that one instance from GetInstance follows later LocalResources.ChangeCulture calls,
 * so culture is global state shared across lookups.
 */
using RentaZo.Helpers;
using System.Globalization;
using System.Resources;
using Xunit;

namespace RentaZo.Tests
{
    public class StringsTests
    {
        // Every key that the pages, the dialogs and App read.
        private static readonly string[] Keys = {
            "STR_TITLE_PU_UPDATE", "STR_TEXT_PU_UPDATE", "STR_BTN_CM_OK", "STR_BTN_CM_CANCEL", "STR_BTN_CM_RETRY",
            "STR_TITLE_PU_NETERROR", "STR_TEXT_PU_NETERROR", "ERROR_CODE", "STR_TEXT_PU_ERRORCODE",
            "STR_TITLE_PU_USBERROR", "STR_TEXT_PU_USBERROR", "STR_BTN_SF_LATEST",
            "STR_TITLE_DL_DOWNLOAD", "STR_TEXT_DL_DOWNLOAD", "STR_TITLE_DL_EXTRACT", "STR_TEXT_DL_EXTRACT",
            "STR_TITLE_DL_COPY", "STR_TEXT_DL_COPY", "STR_TEXT_SM_FORMAT", "IMG_STICK_01", "IMG_STICK_02", "IMG_STICK_03"
        };

        [Fact]
        public void EveryKeyHasTextInEnglishAndKoreanWithTheTokensThePagesReplace()
        {
            // With tryParents false, the set holds only the ko-KR table, so a key missing there
            // fails here instead of quietly falling back to English.
            ResourceSet korean = new ResourceManager("RentaZo.Resources.Strings", typeof(LocalStringResource).Assembly)
                .GetResourceSet(new CultureInfo("ko-KR"), true, false);
            foreach (string key in Keys)
            {
                Assert.False(string.IsNullOrEmpty(korean.GetString(key)), key);
            }
            foreach (string culture in new[] { "en-US", "ko-KR" })
            {
                LocalResources.ChangeCulture(culture);
                LocalStringResource strings = LocalStringResource.GetInstance();
                foreach (string key in Keys)
                {
                    Assert.False(string.IsNullOrEmpty(strings[key]), culture + " " + key);
                }
                Assert.Contains("[Error Code]", strings["ERROR_CODE"]);
                // The two tokens differ in case, "Code" versus "code", and each string must carry
                // its own exact form.
                Assert.Contains("[Error code]", strings["STR_TEXT_PU_ERRORCODE"]);
                Assert.DoesNotContain(".", strings["STR_BTN_SF_LATEST"]);
            }
        }

        [Fact]
        public void ChangeCultureSwitchesTheTableThatIsRead()
        {
            // The instance is taken before any culture change, yet each lookup below follows the
            // latest culture.
            LocalStringResource strings = LocalStringResource.GetInstance();

            LocalResources.ChangeCulture("ko-KR");
            Assert.Equal("ko-KR", strings.CurrentCulture);
            Assert.Equal("확인", strings["STR_BTN_CM_OK"]);

            // No table of its own: English.
            LocalResources.ChangeCulture("fr-FR");
            // CurrentCulture keeps the requested name even when the text falls back.
            Assert.Equal("fr-FR", strings.CurrentCulture);
            Assert.Equal("OK", strings["STR_BTN_CM_OK"]);
        }
    }
}
