using System.Collections.ObjectModel;
using EMApplication.Tools;
using Xunit;
using LicensePlateViewModel = PGHHGMMLEEMCANGAGCNEEEBGKLAMDKPDCGEL.LKKJMEKOHLHAHONAADINPBJOPIAHDJOKOOAA;

namespace SyreFen.Tests
{
    public class AddonsTests
    {
        [Fact]
        public void InitLicenses_ModelsOtherThanVersion4_KeepBothLists()
        {
            var plate = new LicensePlateViewModel(0, true);
            var model = new LicenseCommands
            {
                Licenses = new ObservableCollection<LicensePlateViewModel> { plate },
                Teasers = new ObservableCollection<LicensePlateViewModel>()
            };

            model.InitLicenses();

            Assert.Same(plate, Assert.Single(model.Licenses));
            Assert.Empty(model.Teasers);
        }

        [Fact]
        public void LicensePlate_BuyAndLearnMoreNeedALink()
        {
            var plate = new LicensePlateViewModel(0, false);
            Assert.False(plate.BuyCommand.CanExecute(null));
            Assert.False(plate.GetLearnMoreCommand().CanExecute(null));

            plate.BuyLink = "";
            plate.InfoLink = "";
            Assert.False(plate.BuyCommand.CanExecute(null));
            Assert.False(plate.GetLearnMoreCommand().CanExecute(null));
        }
    }
}
