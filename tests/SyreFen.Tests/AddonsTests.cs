using System;
using System.Collections.ObjectModel;
using EMApplication.Tools;
using SyreFen.Utils;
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
        public void LicensePlate_AnnouncesChangesThroughBaseViewModel()
        {
            var plate = new LicensePlateViewModel(2, true);
            int raised = 0;
            plate.PropertyChanged += (sender, e) => { Assert.Same(plate, sender); raised++; };

            plate.Price = "9.99";
            // Position also announces IsEven.
            plate.Position = 3;

            Assert.Equal(3, raised);
            Assert.False(plate.IsEven);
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

        [Fact]
        public void MathHelpers_SliderRules()
        {
            // Snapped to the step from the minimum, then kept within the range.
            Assert.Equal(3.5, MathHelpers.ValueInTickFrequencyAndRange(0, 10, 0.5, 3.3));
            Assert.Equal(10.0, MathHelpers.ValueInTickFrequencyAndRange(0, 10, 3, 11));
            Assert.Equal(1.0, MathHelpers.ValueInTickFrequencyAndRange(1, 10, 0.5, -4));
            Assert.Equal(3.3, MathHelpers.ValueInTickFrequencyAndRange(0, 10, 0, 3.3));

            // The range maps onto a full turn.
            Assert.Equal(0.0, MathHelpers.ValueAsAngle(10, 20, 10));
            Assert.Equal(90.0, MathHelpers.ValueAsAngle(10, 20, 12.5));
            Assert.Equal(360.0, MathHelpers.ValueAsAngle(10, 20, 20));
            Assert.Equal(0.0, MathHelpers.ValueAsAngle(5, 5, 5));
        }

        [Fact]
        public void GetTypesInNamespace_MatchesTheNamespaceExactly()
        {
            Type[] types = WPFHelpers.GetTypesInNamespace(typeof(object).Assembly, "System.Collections");

            Assert.Contains(typeof(System.Collections.ArrayList), types);
            Assert.DoesNotContain(typeof(System.Collections.Generic.List<int>).GetGenericTypeDefinition(), types);
        }
    }
}
