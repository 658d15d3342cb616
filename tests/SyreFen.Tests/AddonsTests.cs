/*
 * Checks that a new LicensePlateViewModel cannot run its buy or learn-more command, both with its
 * links unset and with them set to empty strings.
 */
using Xunit;
using EMApplication.ViewModels;

namespace SyreFen.Tests
{
    public class AddonsTests
    {
        [Fact]
        public void LicensePlate_BuyAndLearnMoreNeedALink()
        {
            var plate = new LicensePlateViewModel(0, false);
            Assert.False(plate.BuyCommand.CanExecute(null));
            Assert.False(plate.GetLearnMoreCommand().CanExecute(null));

            // Empty strings must count as missing links.
            plate.BuyLink = "";
            plate.InfoLink = "";
            Assert.False(plate.BuyCommand.CanExecute(null));
            Assert.False(plate.GetLearnMoreCommand().CanExecute(null));
        }
    }
}
