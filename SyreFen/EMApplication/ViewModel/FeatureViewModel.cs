using System.Windows.Input;
using EMApplication.ViewModels;

namespace EMApplication.ViewModel
{
    /// <summary>
    /// One add-on licence as EMAddonsLicenseElement shows it: buying opens the licence's buy link,
    /// managing its info link.
    /// </summary>
    class FeatureViewModel
    {
        public FeatureViewModel(LicensePlateViewModel plate)
        {
            Plate = plate;
        }

        public LicensePlateViewModel Plate { get; private set; }

        public ICommand BuyCommand
        {
            get { return Plate.BuyCommand; }
        }

        public ICommand ManageCommand
        {
            get { return Plate.GetLearnMoreCommand(); }
        }
    }
}
