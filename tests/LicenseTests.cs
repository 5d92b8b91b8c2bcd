/*
 * Asserts the refusals of every LicenseChecker query, including after network licences are
 * returned. It also times MessageBoxEx with a 500 ms limit.
 */
using System.Diagnostics;
using System.Windows.Forms;
using ArenaCommon.license;
using Xunit;

namespace ArenaTests
{
    /// <summary>
    /// No dongle or licence server is here: every check refuses, and the refusal holds.
    /// </summary>
    public class LicenseTests
    {
        [Fact]
        public void EveryLicenceCheckIsRefusedAndNetworkLicencesCanBeReturned()
        {
            Assert.False(LicenseChecker.hasValidLicense(false));
            Assert.False(LicenseChecker.hasValidLicense(true));
            Assert.False(LicenseChecker.licenseState());
            Assert.False(LicenseChecker.isJapanese());

            LicenseChecker.returnNetworkLicenses();
            Assert.False(LicenseChecker.licenseState());
        }

        [Fact]
        public void MessageBoxClosesItselfWhenItsTimeRunsOut()
        {
            Stopwatch watch = Stopwatch.StartNew();

            // The last argument is the timeout in milliseconds; when it runs out the box closes
            // itself and reports Cancel, not the OK button.
            DialogResult result = MessageBoxEx.Show("Performing License Check..", "Arena4D Licensing", MessageBoxButtons.OK, 500);

            Assert.Equal(DialogResult.Cancel, result);
            // The range allows 100 ms early and several seconds late for timer and thread
            // scheduling.
            Assert.InRange(watch.ElapsedMilliseconds, 400, 5000);
        }
    }
}
