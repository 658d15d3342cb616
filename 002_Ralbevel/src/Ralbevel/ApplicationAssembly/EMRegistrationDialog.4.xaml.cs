using EMApplication.EMAssemblyDialogs;
using EMApplication.ViewModels;
using EMApplicationAssemblyNamespace;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys4;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Net.Sockets;

namespace Ralbevel.ApplicationAssembly {
    /// <summary>
    /// Interaction logic for EMRegistrationDialog.xaml
    /// </summary>
    public partial class EMRegistrationDialog : Window {

        /// <summary>
        /// Holds this dialog itself; Loaded and Closing are wired through it.
        /// </summary>
        internal EMRegistrationDialog Window;
        internal Grid LayoutRoot;
        internal Border shadow;
        internal Grid gridHeader;
        internal Image imgHeaderLogo;
        internal Grid gridHeaderText;
        internal TextBlock txtHeaderCompany;
        internal TextBlock txtHeaderProduct;
        internal TextBlock txtHeaderInformation;
        internal StackPanel stackButtons;
        internal Button btnMinimize;
        internal Button btnClose;
        internal Grid gridMain;
        internal Grid gridHolder;
        internal Border borderStart;
        internal TextBlock txtRegisterStatus;
        internal Button btnStartDemoVersion;
        internal Button btnBuyFullVersion;
        internal Button btnGetDemoLicense;
        internal Button btnGetFreeLicense;
        internal Button btnStartFullVersion;
        internal Button btnEnterAddons;
        internal Button btnEnterLicenseKey;
        internal Grid gridMessages;
        internal TextBlock txtNewsCount;
        internal StackPanel stackNewsButtons;
        /// <summary>
        /// The button's content is txtNews1, so news text is set through that TextBlock.
        /// </summary>
        internal Button btnNews1;
        internal TextBlock txtNews1;
        internal Button btnNews2;
        internal TextBlock txtNews2;
        internal Button btnNews3;
        internal TextBlock txtNews3;
        internal Border borderLicense;
        internal TextBlock RegisterHeaderText;
        internal Button btnCopyFromClipboard;
        /// <summary>
        /// All five key parts and the e-mail box share one KeyDown handler. Key presses then bubble
        /// to borderLicense's own KeyDown unless marked handled.
        /// </summary>
        internal TextBox txtKey1;
        internal TextBox txtKey2;
        internal TextBox txtKey3;
        internal TextBox txtKey4;
        internal TextBox txtKey5;
        /// <summary>
        /// A StackPanel holding the e-mail TextBox, not a text element itself.
        /// </summary>
        internal StackPanel txtEmailForExistingSerial;
        internal TextBox txtEmailForExistingSerialText;
        internal Button btnCheckKey;
        internal DockPanel dockKeyInfo;
        internal Image imgKeyInfo;
        internal TextBlock txtKeyInfo;
        internal TextBlock txtLICENSETypeLabel;
        internal TextBlock txtLICENSEType;
        internal DockPanel panelDate;
        internal TextBlock txtKeyExpireDate;
        internal Button btnCloseLicense;
        /// <summary>
        /// AccessText lets an underscore in the caption define the access key.
        /// </summary>
        internal AccessText btnCloseLicenseText;
        internal Border borderAddons;
        internal EMAddonsView addonsView;
        /// <summary>
        /// No handlers are attached to these toggles here.
        /// </summary>
        internal ToggleButton btnKey;
        internal ToggleButton btnKeyAddons;
        internal ToggleButton btnMessage;

        #region private methods

        /// <summary>
        /// Builds the whole visual tree in code and assigns every field below, so it must run
        /// before any of them is used. Handlers are attached here, so a second call would subscribe
        /// them twice.
        /// </summary>
        private void InitializeComponent() {
            Window = this;
            Window.Loaded += Window_Loaded;
            Window.Closing += Window_Closing;

            LayoutRoot = new Grid();
            shadow = new Border();
            LayoutRoot.Children.Add(shadow);

            // header
            gridHeader = new Grid();
            gridHeader.MouseLeftButtonDown += GridHeader_MouseLeftButtonDown;
            imgHeaderLogo = new Image();
            gridHeader.Children.Add(imgHeaderLogo);
            gridHeaderText = new Grid();
            txtHeaderCompany = new TextBlock();
            txtHeaderProduct = new TextBlock();
            txtHeaderInformation = new TextBlock();
            gridHeaderText.Children.Add(txtHeaderCompany);
            gridHeaderText.Children.Add(txtHeaderProduct);
            gridHeaderText.Children.Add(txtHeaderInformation);
            gridHeader.Children.Add(gridHeaderText);
            stackButtons = new StackPanel { Orientation = Orientation.Horizontal };
            btnMinimize = new Button();
            btnMinimize.Click += BtnMinimize_Click;
            btnClose = new Button();
            btnClose.Click += BtnClose_Click;
            stackButtons.Children.Add(btnMinimize);
            stackButtons.Children.Add(btnClose);
            gridHeader.Children.Add(stackButtons);
            LayoutRoot.Children.Add(gridHeader);

            // main area
            gridMain = new Grid();
            gridHolder = new Grid();

            // start page
            borderStart = new Border();
            var startPanel = new StackPanel();
            txtRegisterStatus = new TextBlock();
            startPanel.Children.Add(txtRegisterStatus);
            btnStartDemoVersion = new Button();
            btnStartDemoVersion.Click += BtnStartDemoVersion_Click;
            startPanel.Children.Add(btnStartDemoVersion);
            btnBuyFullVersion = new Button();
            btnBuyFullVersion.Click += BtnBuyFullVersion_Click;
            startPanel.Children.Add(btnBuyFullVersion);
            btnGetDemoLicense = new Button();
            btnGetDemoLicense.Click += BtnGetDemoLicense_Click;
            startPanel.Children.Add(btnGetDemoLicense);
            btnGetFreeLicense = new Button();
            btnGetFreeLicense.Click += BtnGetFreeLicense_Click;
            startPanel.Children.Add(btnGetFreeLicense);
            btnStartFullVersion = new Button();
            btnStartFullVersion.Click += BtnStartFullVersion_Click;
            startPanel.Children.Add(btnStartFullVersion);
            btnEnterAddons = new Button();
            btnEnterAddons.Click += BtnEnterAddons_Click;
            startPanel.Children.Add(btnEnterAddons);
            btnEnterLicenseKey = new Button();
            btnEnterLicenseKey.Click += BtnEnterLicenseKey_Click;
            startPanel.Children.Add(btnEnterLicenseKey);

            // news messages
            gridMessages = new Grid();
            txtNewsCount = new TextBlock();
            gridMessages.Children.Add(txtNewsCount);
            stackNewsButtons = new StackPanel();
            txtNews1 = new TextBlock();
            btnNews1 = new Button { Content = txtNews1 };
            btnNews1.Click += BtnNews1_Click;
            stackNewsButtons.Children.Add(btnNews1);
            txtNews2 = new TextBlock();
            btnNews2 = new Button { Content = txtNews2 };
            btnNews2.Click += BtnNews2_Click;
            stackNewsButtons.Children.Add(btnNews2);
            txtNews3 = new TextBlock();
            btnNews3 = new Button { Content = txtNews3 };
            btnNews3.Click += BtnNews3_Click;
            stackNewsButtons.Children.Add(btnNews3);
            gridMessages.Children.Add(stackNewsButtons);
            startPanel.Children.Add(gridMessages);
            borderStart.Child = startPanel;
            gridHolder.Children.Add(borderStart);

            // licence key page
            borderLicense = new Border();
            borderLicense.KeyDown += BorderLicense_KeyDown;
            var licensePanel = new StackPanel();
            RegisterHeaderText = new TextBlock();
            licensePanel.Children.Add(RegisterHeaderText);
            btnCopyFromClipboard = new Button();
            btnCopyFromClipboard.Click += BtnCopyFromClipboard_Click;
            licensePanel.Children.Add(btnCopyFromClipboard);
            var keyPanel = new StackPanel { Orientation = Orientation.Horizontal };
            txtKey1 = new TextBox();
            txtKey1.KeyDown += TxtKey_KeyDown;
            keyPanel.Children.Add(txtKey1);
            txtKey2 = new TextBox();
            txtKey2.KeyDown += TxtKey_KeyDown;
            keyPanel.Children.Add(txtKey2);
            txtKey3 = new TextBox();
            txtKey3.KeyDown += TxtKey_KeyDown;
            keyPanel.Children.Add(txtKey3);
            txtKey4 = new TextBox();
            txtKey4.KeyDown += TxtKey_KeyDown;
            keyPanel.Children.Add(txtKey4);
            txtKey5 = new TextBox();
            txtKey5.KeyDown += TxtKey_KeyDown;
            keyPanel.Children.Add(txtKey5);
            licensePanel.Children.Add(keyPanel);
            txtEmailForExistingSerial = new StackPanel();
            txtEmailForExistingSerialText = new TextBox();
            txtEmailForExistingSerialText.KeyDown += TxtKey_KeyDown;
            txtEmailForExistingSerial.Children.Add(txtEmailForExistingSerialText);
            licensePanel.Children.Add(txtEmailForExistingSerial);
            btnCheckKey = new Button();
            btnCheckKey.Click += BtnCheckKey_Click;
            licensePanel.Children.Add(btnCheckKey);
            dockKeyInfo = new DockPanel();
            imgKeyInfo = new Image();
            dockKeyInfo.Children.Add(imgKeyInfo);
            txtKeyInfo = new TextBlock();
            dockKeyInfo.Children.Add(txtKeyInfo);
            licensePanel.Children.Add(dockKeyInfo);
            txtLICENSETypeLabel = new TextBlock();
            licensePanel.Children.Add(txtLICENSETypeLabel);
            txtLICENSEType = new TextBlock();
            licensePanel.Children.Add(txtLICENSEType);
            panelDate = new DockPanel();
            txtKeyExpireDate = new TextBlock();
            panelDate.Children.Add(txtKeyExpireDate);
            licensePanel.Children.Add(panelDate);
            btnCloseLicenseText = new AccessText();
            btnCloseLicense = new Button { Content = btnCloseLicenseText };
            btnCloseLicense.Click += BtnCloseLicense_Click;
            licensePanel.Children.Add(btnCloseLicense);
            borderLicense.Child = licensePanel;
            gridHolder.Children.Add(borderLicense);

            // add-ons page
            borderAddons = new Border();
            addonsView = new EMAddonsView();
            borderAddons.Child = addonsView;
            gridHolder.Children.Add(borderAddons);

            gridMain.Children.Add(gridHolder);

            var togglePanel = new StackPanel();
            btnKey = new ToggleButton();
            togglePanel.Children.Add(btnKey);
            btnKeyAddons = new ToggleButton();
            togglePanel.Children.Add(btnKeyAddons);
            btnMessage = new ToggleButton();
            togglePanel.Children.Add(btnMessage);
            gridMain.Children.Add(togglePanel);

            LayoutRoot.Children.Add(gridMain);

            Content = LayoutRoot;
        }

        #endregion
    }
}
