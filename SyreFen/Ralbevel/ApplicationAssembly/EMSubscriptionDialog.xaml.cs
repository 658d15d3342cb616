/*
 * Shows a modal window that lists the subscription's quantity entries read from RegSys4 and lets
 * the user buy more, cancel one, reactivate a cancelled one, or create or open the project tied to
 * an entry. On load, two semicolon-separated strings from RegSys4 are paired by position into list
 * items. The buy, cancel and reactivate handlers each read the current total and two XML price
 * quotes, fill the confirmation grid and swap it in for the overview grid. The pending action
 * waits in fields (listFeatures, listVats, subscriptionQuantityTotal) and runs only in the confirm
 * handler, once the checkbox is ticked. Error dialogs are parented to the WPF owner or, when the
 * dialog was built from a native handle, to that handle.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys4;
using System.Xml;
using System.Globalization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Structure of Subscription Purchase Pop-up Window
    /// </summary>
	public partial class EMSubscriptionDialog : Window
	{
      /// <summary>
      /// Non-null only when the dialog was built with a native owner handle. Every error dialog
      /// tests it to choose between that handle and the WPF Owner.
      /// </summary>
      private WindowInteropHelper helper;
      /// <summary>
      /// Host object that the create and open project handlers call. It may be null, and then those
      /// buttons only close the dialog.
      /// </summary>
      private EMApplicationAssembly appAssembly;
      private EMREGSYSMODEL model;

      /// <summary>
      /// Quantity IDs parsed in OnWindowLoaded from the numbers string. It stays null when that
      /// string is empty, and then the list box is not filled.
      /// </summary>
      private IList<string> lastFeatures;
      /// <summary>
      /// Display texts parsed from the features string and matched to lastFeatures by position. A
      /// "-" entry marks an ID that has no project.
      /// </summary>
      private IList<string> newFeatures;
      /// <summary>
      /// IDs queued for cancellation. Each cancel click clears it first, so it holds at most one
      /// ID. While it is non-empty, confirm removes rather than reactivates or adds.
      /// </summary>
      private IList<string> listFeatures;
      private IList<string> listPrices;
      /// <summary>
      /// IDs queued for reactivation. Confirm uses only its first entry, and only when listFeatures
      /// is empty.
      /// </summary>
      private IList<string> listVats;

      private int totalAmounts;
      /// <summary>
      /// Count entered for a purchase. Confirm adds this many quantities when neither queue above
      /// holds an ID.
      /// </summary>
      private int subscriptionQuantityTotal;

		/// <summary>
		/// Builds the dialog for a native owner window. It chains to the Window constructor with a
		/// null owner so layout and lists are set up first, then attaches the handle through a
		/// WindowInteropHelper.
		/// </summary>
		public EMSubscriptionDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, EMApplicationAssembly appAssembly = null)
			: this((Window)null, demodays, trialdays, emRegSysModel, appAssembly)
		{
			this.helper = new WindowInteropHelper(this) { Owner = owner };
		}

		public EMSubscriptionDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, EMApplicationAssembly appAssembly = null)
		{
			// InitializeComponent must run first so the named grids, checkbox and text elements
			// exist before the lines below set them.
			this.InitializeComponent();

         this.Owner = owner;

         this.model = emRegSysModel;
         this.appAssembly = appAssembly;

         // The dialog always opens on the overview grid. The confirmation grid appears only after
         // a buy, cancel or reactivate click has fetched prices.
         this.gridSubscriptionOverview.Visibility = Visibility.Visible;
         this.gridSubscriptionConfirmation.Visibility = Visibility.Collapsed;

         // Black is the normal state. The confirm handler turns both red when it is pressed with
         // the box unchecked.
         chkBoxConfirmation.BorderBrush = Brushes.Black;
         txtConfirmation.Foreground = Brushes.Black;

         this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

         this.MessageBoxImage.Visibility = Visibility.Visible;
         this.MessageBoxImage.Source = new BitmapImage(new Uri(EMApplicationAssembly.RESWBUY));

         // The lists start empty so the confirm handler can test their Count without a null check.
         this.listFeatures = new List<string>();
         this.listPrices = new List<string>();
         this.listVats = new List<string>();

         // Registers for language changes and also calls the handler once directly. It therefore
         // runs for the language active at construction as well as for later switches.
         TranslationManager.Instance.LanguageChanged += this.TranslateMessages;
         this.TranslateMessages(this, null);
		}

      #region Private Functions

      /// <summary>
      /// Handler for TranslationManager.LanguageChanged. The constructor also calls it directly
      /// with null event arguments.
      /// </summary>
      private void TranslateMessages(object sender, EventArgs e)
      {
      }

      #endregion

      #region Private Event Handlers

      /// <summary>
      /// Fills the list box when the window loads. Example: numbers "4;7" and features "Alpha;-"
      /// give item 4 labelled Alpha with an open button, and item 7 in gray with the no-project
      /// text and a create button. Each item's cancel and reactivate buttons then depend on whether
      /// RegSys4 reports the ID as removed, removable or neither.
      /// </summary>
      private void OnWindowLoaded(object sender, RoutedEventArgs e)
      {
         string subscriptionFeatures;
         string subscriptionNumbers;

         EMMessageDialog msgDialog;
         EMMessageDialog msgDialogWithOwner;

         // The wait cursor covers the blocking RegSys4 calls and is cleared before the list is
         // built.
         Mouse.OverrideCursor = Cursors.Wait;

         // The subscription ID is read before the try block, so an exception from this call is not
         // caught by the handler below.
         this.txtBlockSubscriptionID.Text = RegSys4.Instance.GetSubscriptionId();

         subscriptionFeatures = "";
         subscriptionNumbers = "";

         // Only a missing internet connection shows a message. Any other RegSys4Exception is
         // swallowed and leaves both strings empty, so nothing is listed. Exceptions of other
         // types are not caught here.
         try
         {
            subscriptionFeatures = RegSys4.Instance.GetSubscriptionQuantityFeatures();
            subscriptionNumbers = RegSys4.Instance.GetSubscriptionQuantityNumbers();
         }
         catch(RegSys4Exception exception)
         {
            if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
            {
               Mouse.OverrideCursor = null;

               // helper is null when the dialog got a WPF owner, so the message is parented to
               // Owner. Otherwise it is parented to the native handle.
               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }
            }
         }
         // Cleared again here because the catch clears the cursor only in the no-connection case.
         Mouse.OverrideCursor = null;

         if(subscriptionFeatures != null && subscriptionFeatures.Length > 0)
         {
            // RemoveEmptyEntries drops blank segments: "a;;b" yields two entries, and a trailing
            // semicolon adds none.
            this.newFeatures = new List<string>(subscriptionFeatures.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
         }

         if(subscriptionNumbers != null && subscriptionNumbers.Length > 0)
         {
            this.lastFeatures = new List<string>(subscriptionNumbers.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
         }

         // Without IDs there is nothing to show, and newFeatures is not consulted.
         if(this.lastFeatures == null)
         {
            return;
         }

         for(int i = 0; i < this.lastFeatures.Count; ++i)
         {
            ListBoxSubscriptionItem item = new ListBoxSubscriptionItem();
            item.IsButtonReactivateVisible = true;
            item.IsButtonCancelVisible = true;
            // int.Parse throws on any entry that is not a plain integer.
            item.ID = int.Parse(this.lastFeatures[i]);

            // The text is taken at the same index as the ID, so the two strings must list their
            // entries in the same count and order.
            string featureText = this.newFeatures[i];

            if(featureText == "-")
            {
               item.IsButtonOpenVisible = false;
               item.IsButtonCreateVisible = true;
               item.Text = TranslationManager.Instance.Translate("EM_SUBSCRIPTIONNOPROJECT").ToString();
               item.TextColor = Brushes.Gray;
            }
            else
            {
               item.IsButtonOpenVisible = true;
               item.IsButtonCreateVisible = false;
               item.Text = featureText;
               item.TextColor = Brushes.Black;
            }

            // Three states: removed shows reactivate and appends the end date, removable shows
            // cancel, and anything else hides both. The defaults set above are always overwritten
            // here.
            if(RegSys4.Instance.IsSubscriptionQuantityRemoved(item.ID.ToString()))
            {
               DateTime? endDate = RegSys4.Instance.GetSubscriptionQuantityEndDate(item.ID.ToString());

               item.IsButtonCancelVisible = false;
               item.IsButtonReactivateVisible = true;
               // The end date uses the short date pattern "d" of the current UI language and is
               // inserted into the translated template.
               item.Text = item.Text + " (" + string.Format(TranslationManager.Instance.Translate("EM_SUBSCRIPTIONENDDATE").ToString(), endDate.Value.ToString("d", TranslationManager.Instance.CurrentLanguage.DateTimeFormat)) + ")";
            }
            else if(RegSys4.Instance.IsSubscriptionQuantityRemovable(item.ID.ToString()))
            {
               item.IsButtonCancelVisible = true;
               item.IsButtonReactivateVisible = false;
            }
            else
            {
               item.IsButtonCancelVisible = false;
               item.IsButtonReactivateVisible = false;
            }

            this.listBoxFeatures.Items.Add(item);
         }
      }

      /// <summary>
      /// Lets the custom title bar move the window. DragMove needs the left button held down, which
      /// this handler guarantees.
      /// </summary>
      private void GridWindowTitleBarDragMoveMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         this.DragMove();
      }

      /// <summary>
      /// Also minimizes the WPF owner, so the owner and the dialog go down together. With a
      /// native-handle owner, Owner is null and only this window is minimized.
      /// </summary>
      private void OnButtonMinimizeClick(object sender, RoutedEventArgs e)
      {
         this.WindowState = System.Windows.WindowState.Minimized;

         if(this.Owner != null)
         {
            this.Owner.WindowState = System.Windows.WindowState.Minimized;
         }
      }

      /// <summary>
      /// Setting DialogResult closes the window with false. WPF throws when the window was not
      /// shown with ShowDialog, and the empty catch ignores that.
      /// </summary>
      private void OnButtonCloseClick(object sender, RoutedEventArgs e)
      {
         try
         {
            this.DialogResult = false;
         }
         catch
         {
         }
      }

      /// <summary>
      /// Behaves exactly like the close button and closes with false.
      /// </summary>
      private void OnButtonNewClick(object sender, RoutedEventArgs e)
      {
         try
         {
            this.DialogResult = false;
         }
         catch
         {
         }
      }

		/// <summary>
		/// Prepares a purchase of the entered count. Example: a current total of 3 and an entry of
		/// 2 quote prices for 3 and 5 quantities, show 3 and 5 as amounts, and switch to the
		/// confirmation grid. Nothing is bought until confirm.
		/// </summary>
		private void OnButtonBuySubscriptionClick(object sender, RoutedEventArgs e)
		{
         int countFeatures;
         double lastAmount;
         string lastSubscriptionPrice;
         string newSubscriptionPrice;

         EMMessageDialog msgDialog;
         EMMessageDialog msgDialogWithOwner;

         // An empty box does nothing. PreviewTextInput lets only digits in, so int.Parse normally
         // sees digits only, but it still throws when they exceed the int range.
         if(this.textBoxCountFeatures.Text == null || this.textBoxCountFeatures.Text.Length == 0)
         {
            return;
         }

         countFeatures = int.Parse(this.textBoxCountFeatures.Text);
         // Stored for the confirm handler, which adds this many quantities.
         this.subscriptionQuantityTotal = countFeatures;

         lastAmount = 0;
         lastSubscriptionPrice = "";
         newSubscriptionPrice = "";

         Mouse.OverrideCursor = Cursors.Wait;

         try
         {
            lastAmount = RegSys4.Instance.GetSubscriptionQuantityTotal();
            RegSys4.Instance.GetSubscriptionQuantityAvailable();
            // The current quote is for the current total, and the new quote is for that total plus
            // the entered count.
            lastSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice(RegSys4.Instance.GetSubscriptionQuantityTotal());
            newSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice((int)lastAmount + countFeatures);
         }
         catch(RegSys4Exception exception)
         {
            // Only the no-connection code shows a message and aborts. Other RegSys4Exception codes
            // fall through with empty quotes, which the check below reports as a subscription
            // error.
            if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
            {
               Mouse.OverrideCursor = null;

               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               return;
            }
         }

         // Kept only after the RegSys4 calls returned without a no-connection error.
         this.totalAmounts = (int)lastAmount;
         Mouse.OverrideCursor = null;

         // An empty quote from either call stops here with a subscription error and leaves the
         // overview grid showing.
         if(string.IsNullOrEmpty(lastSubscriptionPrice) || string.IsNullOrEmpty(newSubscriptionPrice))
         {
            if(this.helper == null)
            {
               msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
               msgDialog.ShowDialog();
            }
            else
            {
               msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
               msgDialogWithOwner.ShowDialog();
            }

            return;
         }


         // Current subscription price

         XmlDocument lastSubscriptionXMLDoc = new XmlDocument();
         // A null resolver keeps the parser from loading external resources such as DTDs. LoadXml
         // throws XmlException on malformed text, which is not caught here.
         lastSubscriptionXMLDoc.XmlResolver = null;
         lastSubscriptionXMLDoc.LoadXml(lastSubscriptionPrice);
         lastSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
         // Only direct children of the root are read. They are matched by LocalName, so a
         // namespace prefix does not matter, and if an element repeats, the last one wins.
         XmlNodeList lastSubscriptionXMLElemNodes = lastSubscriptionXMLDoc.DocumentElement.ChildNodes;

         // A missing price or vat element leaves its string null, and Convert.ToDecimal turns null
         // into 0.
         string s_lastPrice = null;
         string s_lastVat = null;

         for(int i = 0; i < lastSubscriptionXMLElemNodes.Count; ++i)
         {
            if(lastSubscriptionXMLElemNodes.Item(i).LocalName == "price")
            {
               s_lastPrice = lastSubscriptionXMLElemNodes.Item(i).InnerText;
            }
            else if(lastSubscriptionXMLElemNodes.Item(i).LocalName == "vat")
            {
               s_lastVat = lastSubscriptionXMLElemNodes.Item(i).InnerText;
            }
         }


         // New subscription price

         XmlDocument newSubscriptionXMLDoc = new XmlDocument();
         newSubscriptionXMLDoc.XmlResolver = null;
         newSubscriptionXMLDoc.LoadXml(newSubscriptionPrice);
         newSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
         XmlNodeList newSubscriptionXMLElemNodes = newSubscriptionXMLDoc.DocumentElement.ChildNodes;

         string s_newPrice = null;
         string s_newVat = null;

         for(int i = 0; i < newSubscriptionXMLElemNodes.Count; ++i)
         {
            if(newSubscriptionXMLElemNodes.Item(i).LocalName == "price")
            {
               s_newPrice = newSubscriptionXMLElemNodes.Item(i).InnerText;
            }
            else if(newSubscriptionXMLElemNodes.Item(i).LocalName == "vat")
            {
               s_newVat = newSubscriptionXMLElemNodes.Item(i).InnerText;
            }
         }

         // Amounts shown are the current total and the total plus the entered count, for example 3
         // and 5.
         this.textFieldLastAmount.Text = ((int)lastAmount).ToString();
         this.textFieldNewAmount.Text = ((int)lastAmount + countFeatures).ToString();

         // Quotes are parsed with en-US number rules but displayed in the culture that matches the
         // subscription currency, falling back to the UI language. Example: "12.50" parses to
         // 12.50 and shows as 12,50 in a culture that uses a comma as decimal separator.
         System.Globalization.CultureInfo priceLanguage = new System.Globalization.CultureInfo("en-US");
         System.Globalization.CultureInfo currentLanguage = TranslationManager.Instance.CurrentLanguage;
         string subscriptionCurrency = RegSys4.Instance.GetSubscriptionCurrency();

         if(subscriptionCurrency != null && subscriptionCurrency.Length > 0)
         {
            currentLanguage = this.GetMatchingLanguage(subscriptionCurrency);
         }

         decimal lastVat = Convert.ToDecimal(s_lastVat, priceLanguage.NumberFormat);
         decimal lastPrice = Convert.ToDecimal(s_lastPrice, priceLanguage.NumberFormat);
         decimal newVat = Convert.ToDecimal(s_newVat, priceLanguage.NumberFormat);
         decimal newPrice = Convert.ToDecimal(s_newPrice, priceLanguage.NumberFormat);
         // Each sum is net price plus VAT, for example 10.00 + 1.90 = 11.90.
         decimal lastSum = lastPrice + lastVat;
         decimal newSum = newPrice + newVat;

         // The "n" format adds group separators and uses the culture's default number of decimal
         // digits.
         this.textFieldLastVat.Text = lastVat.ToString("n", currentLanguage.NumberFormat);
         this.textFieldLastPrice.Text = lastPrice.ToString("n", currentLanguage.NumberFormat);
         this.textFieldNewVat.Text = newVat.ToString("n", currentLanguage.NumberFormat);
         this.textFieldNewPrice.Text = newPrice.ToString("n", currentLanguage.NumberFormat);
         this.textFieldLastSum.Text = lastSum.ToString("n", currentLanguage.NumberFormat);
         this.textFieldNewSum.Text = newSum.ToString("n", currentLanguage.NumberFormat);

         // Swapping the grids hands the flow to the confirm button.
         this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
         this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
      }
      
      /// <summary>
      /// Runs the pending action once the checkbox is ticked. The order decides which action runs:
      /// a queued cancellation first, else a queued reactivation, else a purchase of
      /// subscriptionQuantityTotal. With none of these, the dialog just closes with true.
      /// </summary>
      private void OnButtonConfirmBuySubscriptionClick(object sender, RoutedEventArgs e)
		{
         EMMessageDialog msgDialog;
         EMMessageDialog msgDialogWithOwner;


         // Checks if Subscription Confirmation has been checked

         if(this.chkBoxConfirmation.IsChecked == null || !(bool)this.chkBoxConfirmation.IsChecked)
         {
            // The red border and text flag the missing confirmation. The user can tick the box and
            // press again.
            this.chkBoxConfirmation.BorderBrush = Brushes.Red;
            this.txtConfirmation.Foreground = Brushes.Red;
            return;
         }

         Mouse.OverrideCursor = Cursors.Wait;

         if(this.listFeatures.Count > 0)
         {
            string[] tmpFeaturesArray = this.listFeatures.ToArray();
            bool removed = false;


            // Removing cancelled features

            try
            {
               // One ID goes through the single-item call and more through the batch call. Because
               // each cancel click clears listFeatures, the single call is the one normally
               // reached.
               if (tmpFeaturesArray.Length == 1)
               {
                  removed = RegSys4.Instance.RemoveSusbscriptionQuantity(tmpFeaturesArray[0]);
               }
               else
               {
                  removed = RegSys4.Instance.RemoveSusbscriptionQuantities(tmpFeaturesArray);
               }
            }
            catch(RegSys4Exception exception)
            {
               // Any RegSys4Exception leaves removed false. After the optional network message,
               // the subscription error below is therefore shown as well.
               Mouse.OverrideCursor = null;
               if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
               {
                  if(this.helper == null)
                  {
                     msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialog.ShowDialog();
                  }
                  else
                  {
                     msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialogWithOwner.ShowDialog();
                  }
               }
            }
            Mouse.OverrideCursor = null;

            // A failed removal shows the subscription error and sets DialogResult to false.
            if(!removed)
            {
               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               try
               {
                  this.DialogResult = false;
               }
               catch
               {
               }
            }
         }
         else if(this.listVats.Count > 0)
         {
            // Only the first queued ID is reactivated, even if several reactivate clicks added
            // more.
            string[] tmpFeaturesArray = this.listVats.ToArray();
            bool reactivated = false;


            // Reactivation of cancelled features

            try
            {
               reactivated = RegSys4.Instance.ReactivateSubscriptionQuantity(tmpFeaturesArray[0]);
            }
            catch(RegSys4Exception exception)
            {
               // As in the removal branch, any RegSys4Exception leaves reactivated false, so the
               // subscription error follows the optional network message.
               Mouse.OverrideCursor = null;
               if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
               {
                  if(this.helper == null)
                  {
                     msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialog.ShowDialog();
                  }
                  else
                  {
                     msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialogWithOwner.ShowDialog();
                  }
               }
            }
            Mouse.OverrideCursor = null;

            if(!reactivated)
            {
               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               try
               {
                  this.DialogResult = false;
               }
               catch
               {
               }
            }
         }
         else if(subscriptionQuantityTotal > 0)
         {
            // Registering new features

            if(!RegSys4.Instance.AddSubscriptionQuantity(this.subscriptionQuantityTotal))
            {
               // Reached when AddSubscriptionQuantity returns false. That call sits outside any
               // try block, so an exception from it leaves this handler.
               Mouse.OverrideCursor = null;

               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               try
               {
                  this.DialogResult = false;
               }
               catch
               {
               }
            }
         }

         // Clears the cursor for every branch before closing with true.
         Mouse.OverrideCursor = null;

         // The empty catch ignores the throw WPF raises when the window was not shown as a dialog,
         // as in the close button.
         try
         {
            this.DialogResult = true;
         }
         catch
         {
         }
		}

      /// <summary>
      /// Filters each text input event. Anything int.TryParse rejects, such as a minus sign or a
      /// letter, is blocked, and a lone zero is blocked too. Because each keystroke arrives as its
      /// own event, a zero cannot be typed anywhere, so 10 must be reached with the up button.
      /// </summary>
      private void OnTextBoxCountFeaturesPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
      {
         // Only allow real Numbers into QuantityBox textfield.
         int result;
         if(!int.TryParse(e.Text, out result))
         {
            e.Handled = true;
            return;
         }

         if(e.Text == "0")
         {
            e.Handled = true;
         }
      }

      /// <summary>
      /// Decrements but never below 1: 5 becomes 4, and 1 stays 1. An empty box becomes 1.
      /// </summary>
      private void OnButtonCountFeaturesNumericDownClick(object sender, RoutedEventArgs e)
      {
         int fieldValue;

         if(this.textBoxCountFeatures.Text != null && this.textBoxCountFeatures.Text.Length != 0)
         {
            fieldValue = int.Parse(this.textBoxCountFeatures.Text);

            if(fieldValue - 1 != 0)
            {
               this.textBoxCountFeatures.Text = (--fieldValue).ToString();
            }
         }
         else
         {
            this.textBoxCountFeatures.Text = "1";
            return;
         }
      }

      /// <summary>
      /// Increments the count, so 4 becomes 5. An empty box becomes 1 instead.
      /// </summary>
      private void OnButtonCountFeaturesNumericUpClick(object sender, RoutedEventArgs e)
      {
         int fieldValue;

         if(this.textBoxCountFeatures.Text != null && this.textBoxCountFeatures.Text.Length != 0)
         {
            fieldValue = int.Parse(this.textBoxCountFeatures.Text);
            this.textBoxCountFeatures.Text = (++fieldValue).ToString();
         }
         else
         {
            this.textBoxCountFeatures.Text = "1";
            return;
         }
      }

      /// <summary>
      /// Finds the item by comparing the clicked button's Uid with each item's ElementId as text,
      /// the same key OnListBoxFeaturesMouseDoubleClick puts on its button. The first match has its
      /// ID passed to the host's create-project call.
      /// </summary>
      private void OnButtonCreateProjectClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;

         // Find ListItem where user clicked create project button.
         for(int i = 0; i < this.listBoxFeatures.Items.Count; ++i)
         {
            // The cast throws if the list holds anything other than ListBoxSubscriptionItem.
            ListBoxSubscriptionItem tmpIterItem = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];

            if(tmpIterItem == null)
            {
               continue;
            }

            if(tmpIterItem.ElementId.ToString() != btn.Uid)
            {
               continue;
            }

            if(this.appAssembly != null)
            {
               this.appAssembly.ExecuteSubscriptionCreateProject(tmpIterItem.ID.ToString());
            }
            break;
         }

         // Closes with true whether or not a match was found or a host was set.
         this.DialogResult = true;
      }

      /// <summary>
      /// Same lookup as the create handler, but it calls the host's open-project command under a
      /// wait cursor.
      /// </summary>
      private void OnButtonOpenProjectClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;

         Mouse.OverrideCursor = Cursors.Wait;

         // Find ListItem where user clicked open project button.
         for(int i = 0; i < this.listBoxFeatures.Items.Count; ++i)
         {
            ListBoxSubscriptionItem tmpIterItem = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];

            if(tmpIterItem == null)
            {
               continue;
            }

            if(tmpIterItem.ElementId.ToString() != btn.Uid)
            {
               continue;
            }

            // With no host there is nothing to call, and the loop moves on to the next item.
            if(this.appAssembly == null)
            {
               continue;
            }

            this.appAssembly.ExecuteSubscriptionOpenProject(tmpIterItem.ID.ToString());
            break;
         }

         Mouse.OverrideCursor = null;
         // Closes with true whatever the loop found.
         this.DialogResult = true;
      }

      /// <summary>
      /// Queues the clicked entry for cancellation and prepares the confirmation grid. listFeatures
      /// is cleared first, so exactly one ID is queued. With a total of 3, the quotes are for 3 and
      /// 2 quantities.
      /// </summary>
      private void OnButtonCancelFeatureClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;

         double lastAmount;
         string lastSubscriptionPrice;
         string newSubscriptionPrice;

         EMMessageDialog msgDialog;
         EMMessageDialog msgDialogWithOwner;

         this.listFeatures.Clear();

         // Find ListItem where user clicked cancel button.
         for(int i = 0; i < this.listBoxFeatures.Items.Count; ++i)
         {
            ListBoxSubscriptionItem tmpIterItem = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];

            if(tmpIterItem == null)
            {
               continue;
            }

            if(tmpIterItem.ElementId.ToString() != btn.Uid)
            {
               continue;
            }

            this.listFeatures.Add(tmpIterItem.ID.ToString());

            Mouse.OverrideCursor = Cursors.Wait;

            lastAmount = 0;
            lastSubscriptionPrice = "";
            newSubscriptionPrice = "";

            try
            {
               // As in the buy handler, the current quote uses the current total and the new quote
               // uses that total minus the queued count.
               lastAmount = RegSys4.Instance.GetSubscriptionQuantityTotal();
               RegSys4.Instance.GetSubscriptionQuantityAvailable();
               lastSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice(RegSys4.Instance.GetSubscriptionQuantityTotal());
               newSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice((int)lastAmount - this.listFeatures.Count);
            }
            catch(RegSys4Exception exception)
            {
               // Only the no-connection code returns here. Other codes fall through with empty
               // quotes and are reported by the check below. The ID stays queued in listFeatures
               // after either return.
               if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
               {
                  Mouse.OverrideCursor = null;

                  if(this.helper == null)
                  {
                     msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialog.ShowDialog();
                  }
                  else
                  {
                     msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialogWithOwner.ShowDialog();
                  }

                  return;
               }
            }
            Mouse.OverrideCursor = null;

            if(string.IsNullOrEmpty(lastSubscriptionPrice) || string.IsNullOrEmpty(newSubscriptionPrice))
            {
               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               return;
            }

            this.totalAmounts = (int)lastAmount;


            // Current subscription price

            XmlDocument lastSubscriptionXMLDoc = new XmlDocument();
            lastSubscriptionXMLDoc.XmlResolver = null;
            lastSubscriptionXMLDoc.LoadXml(lastSubscriptionPrice);
            lastSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
            XmlNodeList lastSubscriptionXMLElemNodes = lastSubscriptionXMLDoc.DocumentElement.ChildNodes;

            string s_lastPrice = null;
            string s_lastVat = null;

            for(int i2 = 0; i2 < lastSubscriptionXMLElemNodes.Count; ++i2)
            {
               if(lastSubscriptionXMLElemNodes.Item(i2).LocalName == "price")
               {
                  s_lastPrice = lastSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
               else if(lastSubscriptionXMLElemNodes.Item(i2).LocalName == "vat")
               {
                  s_lastVat = lastSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
            }


            // New subscription price

            XmlDocument newSubscriptionXMLDoc = new XmlDocument();
            newSubscriptionXMLDoc.XmlResolver = null;
            newSubscriptionXMLDoc.LoadXml(newSubscriptionPrice);
            newSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
            XmlNodeList newSubscriptionXMLElemNodes = newSubscriptionXMLDoc.DocumentElement.ChildNodes;

            string s_newPrice = null;
            string s_newVat = null;

            for(int i2 = 0; i2 < newSubscriptionXMLElemNodes.Count; ++i2)
            {
               if(newSubscriptionXMLElemNodes.Item(i2).LocalName == "price")
               {
                  s_newPrice = newSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
               else if(newSubscriptionXMLElemNodes.Item(i2).LocalName == "vat")
               {
                  s_newVat = newSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
            }

            this.textFieldLastAmount.Text = ((int)lastAmount).ToString();
            // New amount is the total minus the queued count, for example 3 - 1 = 2.
            this.textFieldNewAmount.Text = ((int)lastAmount - this.listFeatures.Count).ToString();

            System.Globalization.CultureInfo priceLanguage = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo currentLanguage = TranslationManager.Instance.CurrentLanguage;
            string subscriptionCurrency = RegSys4.Instance.GetSubscriptionCurrency();

            if(subscriptionCurrency != null && subscriptionCurrency.Length > 0)
            {
               currentLanguage = this.GetMatchingLanguage(subscriptionCurrency);
            }

            decimal lastVat = Convert.ToDecimal(s_lastVat, priceLanguage.NumberFormat);
            decimal lastPrice = Convert.ToDecimal(s_lastPrice, priceLanguage.NumberFormat);
            decimal newVat = Convert.ToDecimal(s_newVat, priceLanguage.NumberFormat);
            decimal newPrice = Convert.ToDecimal(s_newPrice, priceLanguage.NumberFormat);
            decimal lastSum = lastPrice + lastVat;
            decimal newSum = newPrice + newVat;

            this.textFieldLastVat.Text = lastVat.ToString("n", currentLanguage.NumberFormat);
            this.textFieldLastPrice.Text = lastPrice.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewVat.Text = newVat.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewPrice.Text = newPrice.ToString("n", currentLanguage.NumberFormat);
            this.textFieldLastSum.Text = lastSum.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewSum.Text = newSum.ToString("n", currentLanguage.NumberFormat);

            this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
            this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
            // Returns after the first matching item, so one click handles one entry.
            return;
         }
      }

      /// <summary>
      /// Queues the clicked entry for reactivation and prepares the confirmation grid. listVats is
      /// not cleared here, so the new amount counts every ID queued so far in this dialog. With a
      /// total of 3 and two reactivate clicks, the second click quotes for 3 and 5.
      /// </summary>
      private void OnButtonReactivateFeatureClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;

         double lastAmount;
         string lastSubscriptionPrice;
         string newSubscriptionPrice;

         EMMessageDialog msgDialog;
         EMMessageDialog msgDialogWithOwner;

         // Find ListItem where user clicked reactivate button.
         for(int i = 0; i < this.listBoxFeatures.Items.Count; ++i)
         {
            ListBoxSubscriptionItem tmpIterItem = (ListBoxSubscriptionItem)this.listBoxFeatures.Items[i];

            if(tmpIterItem == null)
            {
               continue;
            }

            if(tmpIterItem.ElementId.ToString() != btn.Uid)
            {
               continue;
            }

            // Appends, so earlier reactivate clicks in the same dialog stay queued.
            this.listVats.Add(tmpIterItem.ID.ToString());

            Mouse.OverrideCursor = Cursors.Wait;

            lastAmount = 0;
            lastSubscriptionPrice = "";
            newSubscriptionPrice = "";

            try
            {
               lastAmount = RegSys4.Instance.GetSubscriptionQuantityTotal();
               RegSys4.Instance.GetSubscriptionQuantityAvailable();
               // The current quote reuses the total already read, while the new quote adds every
               // queued ID.
               lastSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice((int)lastAmount);
               newSubscriptionPrice = RegSys4.Instance.GetSubscriptionQuantityPrice((int)lastAmount + this.listVats.Count);
            }
            catch(RegSys4Exception exception)
            {
               // Here any RegSys4Exception aborts the preparation, not only a missing connection.
               // The message appears only for that code.
               Mouse.OverrideCursor = null;

               if(exception.Error == RegSys4Exception.REGSYS4_ERRORCODES.NO_INTERNET_CONNECTION)
               {
                  if(this.helper == null)
                  {
                     msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialog.ShowDialog();
                  }
                  else
                  {
                     msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_NETWORKERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                     msgDialogWithOwner.ShowDialog();
                  }
               }

               return;
            }
            Mouse.OverrideCursor = null;

            if(string.IsNullOrEmpty(lastSubscriptionPrice) || string.IsNullOrEmpty(newSubscriptionPrice))
            {
               if(this.helper == null)
               {
                  msgDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialog.ShowDialog();
               }
               else
               {
                  msgDialogWithOwner = new EMMessageDialog(this.helper.Owner, TranslationManager.Instance.Translate("EM_SUBSCRIPTIONERROR").ToString(), EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, EMApplicationAssembly.EMMessageBoxImage.Error);
                  msgDialogWithOwner.ShowDialog();
               }

               return;
            }

            this.totalAmounts = (int)lastAmount;


            // Current subscription price

            XmlDocument lastSubscriptionXMLDoc = new XmlDocument();
            lastSubscriptionXMLDoc.XmlResolver = null;
            lastSubscriptionXMLDoc.LoadXml(lastSubscriptionPrice);
            lastSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
            XmlNodeList lastSubscriptionXMLElemNodes = lastSubscriptionXMLDoc.DocumentElement.ChildNodes;

            string s_lastPrice = null;
            string s_lastVat = null;

            for(int i2 = 0; i2 < lastSubscriptionXMLElemNodes.Count; ++i2)
            {
               if(lastSubscriptionXMLElemNodes.Item(i2).LocalName == "price")
               {
                  s_lastPrice = lastSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
               else if(lastSubscriptionXMLElemNodes.Item(i2).LocalName == "vat")
               {
                  s_lastVat = lastSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
            }


            // New subscription price

            XmlDocument newSubscriptionXMLDoc = new XmlDocument();
            newSubscriptionXMLDoc.XmlResolver = null;
            newSubscriptionXMLDoc.LoadXml(newSubscriptionPrice);
            newSubscriptionXMLDoc.DocumentElement.SetAttribute("xmlns", "");
            XmlNodeList newSubscriptionXMLElemNodes = newSubscriptionXMLDoc.DocumentElement.ChildNodes;

            string s_newPrice = null;
            string s_newVat = null;

            for(int i2 = 0; i2 < newSubscriptionXMLElemNodes.Count; ++i2)
            {
               if(newSubscriptionXMLElemNodes.Item(i2).LocalName == "price")
               {
                  s_newPrice = newSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
               else if(newSubscriptionXMLElemNodes.Item(i2).LocalName == "vat")
               {
                  s_newVat = newSubscriptionXMLElemNodes.Item(i2).InnerText;
               }
            }

            this.textFieldLastAmount.Text = ((int)lastAmount).ToString();
            // New amount is the total plus all queued reactivations, for example 3 + 2 = 5.
            this.textFieldNewAmount.Text = ((int)lastAmount + this.listVats.Count).ToString();

            System.Globalization.CultureInfo priceLanguage = new System.Globalization.CultureInfo("en-US");
            System.Globalization.CultureInfo currentLanguage = TranslationManager.Instance.CurrentLanguage;
            string subscriptionCurrency = RegSys4.Instance.GetSubscriptionCurrency();

            if(subscriptionCurrency != null && subscriptionCurrency.Length > 0)
            {
               currentLanguage = this.GetMatchingLanguage(subscriptionCurrency);
            }

            decimal lastVat = Convert.ToDecimal(s_lastVat, priceLanguage.NumberFormat);
            decimal lastPrice = Convert.ToDecimal(s_lastPrice, priceLanguage.NumberFormat);
            decimal newVat = Convert.ToDecimal(s_newVat, priceLanguage.NumberFormat);
            decimal newPrice = Convert.ToDecimal(s_newPrice, priceLanguage.NumberFormat);
            decimal lastSum = lastPrice + lastVat;
            decimal newSum = newPrice + newVat;

            this.textFieldLastVat.Text = lastVat.ToString("n", currentLanguage.NumberFormat);
            this.textFieldLastPrice.Text = lastPrice.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewVat.Text = newVat.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewPrice.Text = newPrice.ToString("n", currentLanguage.NumberFormat);
            this.textFieldLastSum.Text = lastSum.ToString("n", currentLanguage.NumberFormat);
            this.textFieldNewSum.Text = newSum.ToString("n", currentLanguage.NumberFormat);

            this.gridSubscriptionOverview.Visibility = Visibility.Collapsed;
            this.gridSubscriptionConfirmation.Visibility = Visibility.Visible;
            return;
         }
      }

      /// <summary>
      /// Opens the project of a double-clicked entry. It builds an unattached button whose Uid is
      /// the item's ElementId and passes it to the open handler, which matches items by that value.
      /// Entries that show the create button are ignored.
      /// </summary>
      private void OnListBoxFeaturesMouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         object selectedItem = this.listBoxFeatures.SelectedItem;

         if(selectedItem == null)
         {
            return;
         }

         ListBoxSubscriptionItem item = (ListBoxSubscriptionItem)selectedItem;

         if(!item.IsButtonOpenVisible)
         {
            return;
         }

         System.Windows.Controls.Button btn = new System.Windows.Controls.Button();
         btn.Uid = item.ElementId.ToString();
         this.OnButtonOpenProjectClick(btn, e);
      }
		#endregion

      /// <summary>
      /// Returns the first specific culture whose region uses the given ISO currency code, else the
      /// current UI language. The region's symbol is upper-cased but the argument is not, so "EUR"
      /// can match while "eur" always falls back. When several cultures share a currency, the
      /// enumeration order of GetCultures decides which one wins.
      /// </summary>
      private System.Globalization.CultureInfo GetMatchingLanguage(string currency)
      {
         IList<System.Globalization.CultureInfo> availableCultures;

         availableCultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).ToList();

         System.Globalization.CultureInfo matchingCulture = null;
         foreach(System.Globalization.CultureInfo culture in availableCultures)
         {
            try
            {
               // RegionInfo can throw for some cultures, and the catch skips those.
               System.Globalization.RegionInfo region = new System.Globalization.RegionInfo(culture.LCID);

               if(region.ISOCurrencySymbol.ToUpper() == currency)
               {
                  matchingCulture = culture;
                  break;
               }
               else
               {
                  continue;
               }
            }
            catch
            {
               continue;
            }
         }

         // No culture matched, so prices are shown in the UI language.
         if(matchingCulture == null)
         {
            return TranslationManager.Instance.CurrentLanguage;
         }

         return matchingCulture;
      }
	}
}
