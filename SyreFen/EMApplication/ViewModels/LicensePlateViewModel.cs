/*
 * A single purchasable list entry: it holds display values and raises change notifications for
 * them, and it exposes two commands that open the entry's buy or info link. Notification names and
 * the tokens that links are checked and rewritten against all come from DecryptString by numeric
 * id, so each id must match what bindings and link templates expect. Some setters also raise the
 * notification of a computed property, which keeps InfoExists and IsEven bindings in step with
 * their sources.
 */
using SyreFen.ViewModels;
using Ralbevel.Localization;
using System.Diagnostics;
using System.Windows.Input;
using EMApplication.Tools;

namespace EMApplication.ViewModels {
    internal class LicensePlateViewModel : BaseViewModel {
        #region Constructors
        /// <summary>
        /// Position in its list and whether it is the last entry; shown until its condition says
        /// otherwise.
        /// </summary>
        public LicensePlateViewModel(int position, bool isLast) {
            _position = position;
            // IsFirstItem is derived from the position only here; a later Position change leaves
            // it and IsLastItem as they were.
            _isFirstItem = position == 0;
            _isLastItem = isLast;
            _visibilty = true;
        }
        #endregion

        #region Properties
        public string Id {
            get {
                return _id;
            }
            set {
                _id = value;
                OnPropertyChanged(DecryptString(21738));
            }
        }

        public string Price {
            get {
                return _price;
            }
            set {
                _price = value;
                OnPropertyChanged(DecryptString(21746));
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                // Stores the translation of the incoming key rather than the key itself, so
                // reading Name back returns the translated text.
                _name = TranslationManager.Instance.GetString(value);
                OnPropertyChanged(DecryptString(21760));
            }
        }

        public bool Bought {
            get {
                return _bought;
            }
            set {
                _bought = value;
                OnPropertyChanged(DecryptString(21772));
            }
        }

        public string BuyLink {
            get {
                return _buyLink;
            }
            set {
                _buyLink = value;
                OnPropertyChanged(DecryptString(21788));
            }
        }

        public string InfoLink {
            get {
                return _infoLink;
            }
            set {
                _infoLink = value;
                OnPropertyChanged(DecryptString(21806));
                // Also raises the notification used by InfoExists, because that value is computed
                // from InfoLink and has no field of its own.
                OnPropertyChanged(DecryptString(21826));
            }
        }

        public bool InfoExists {
            get {
                // Short-circuiting makes a null or empty link false before Contains runs;
                // otherwise the link must contain at least one of the two looked-up substrings.
                return InfoLink != null && InfoLink.Length > 0 && (InfoLink.Contains(DecryptString(10038)) || InfoLink.Contains(DecryptString(21850)));
            }
            // The assigned value is ignored; setting this only re-raises its notification.
            set {
                OnPropertyChanged(DecryptString(21826));
            }
        }

        public bool Visibilty {
            get {
                return _visibilty;
            }
            set {
                _visibilty = value;
                OnPropertyChanged(DecryptString(21860));
            }
        }

        public int Position {
            get {
                return _position;
            }
            set {
                _position = value;
                OnPropertyChanged(DecryptString(21884));
                // The second notification is the one IsEven raises, so parity bindings refresh
                // when the position moves.
                OnPropertyChanged(DecryptString(21904));
            }
        }

        public bool IsEven {
            get {
                // Position 3 gives 3 % 2 == 1, so false; position 0 gives true.
                return Position % 2 == 0;
            }
            set {
                OnPropertyChanged(DecryptString(21904));
            }
        }

        public bool IsFirstItem {
            get {
                return _isFirstItem;
            }
            set {
                _isFirstItem = value;
                OnPropertyChanged(DecryptString(21920));
            }
        }

        public bool IsLastItem {
            get {
                return _isLastItem;
            }
            set {
                _isLastItem = value;
                OnPropertyChanged(DecryptString(21946));
            }
        }
        #endregion

        #region Commands
        public virtual ICommand BuyCommand {
            get {
                // Created on first access and cached, so every later read returns the same command
                // instance.
                return _buyCommand ?? (_buyCommand = new StackCommand(ExecuteBuyCommand, CanBuyCommand));
            }
        }

        private void ExecuteBuyCommand(object parameter) {
            // Each step overwrites BuyLink itself and raises its notification, so the tokens are
            // gone after the first run and later runs have nothing left to replace. The ten steps
            // put the current language into the link as its string form, its three- and two-letter
            // ISO names and its LCID, each name in its own, lower- and upper-case form.
            BuyLink = BuyLink.Replace(DecryptString(21970), TranslationManager.Instance.CurrentLanguage.ToString());
            BuyLink = BuyLink.Replace(DecryptString(22000), TranslationManager.Instance.CurrentLanguage.ToString().ToLower());
            BuyLink = BuyLink.Replace(DecryptString(22032), TranslationManager.Instance.CurrentLanguage.ToString().ToUpper());
            BuyLink = BuyLink.Replace(DecryptString(22064), TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName);
            BuyLink = BuyLink.Replace(DecryptString(22124), TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName.ToLower());
            BuyLink = BuyLink.Replace(DecryptString(22186), TranslationManager.Instance.CurrentLanguage.ThreeLetterISOLanguageName.ToUpper());
            BuyLink = BuyLink.Replace(DecryptString(22248), TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName);
            BuyLink = BuyLink.Replace(DecryptString(22304), TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName.ToLower());
            BuyLink = BuyLink.Replace(DecryptString(22362), TranslationManager.Instance.CurrentLanguage.TwoLetterISOLanguageName.ToUpper());
            BuyLink = BuyLink.Replace(DecryptString(22420), TranslationManager.Instance.CurrentLanguage.LCID.ToString());
            // Opens the rewritten link, which still holds any tokens that matched none of the
            // lookups.
            Process.Start(BuyLink);
        }

        private bool CanBuyCommand(object parameter) {
            // Same check as InfoExists, applied to BuyLink; the command cannot run when the link
            // is missing, empty or matches neither substring.
            return BuyLink != null && BuyLink.Length > 0 && (BuyLink.Contains(DecryptString(10038)) || BuyLink.Contains(DecryptString(21850)));
        }

        public virtual ICommand GetLearnMoreCommand() {
            // Exposed as a method, not a property, but it caches its command the same way as
            // BuyCommand.
            return _learnMoreCommand ?? (_learnMoreCommand = new StackCommand(ExecuteLearnMoreCommand, CanLearnMoreCommand));
        }

        private void ExecuteLearnMoreCommand(object parameter) {
            // Passes InfoLink as stored, with no language tokens replaced.
            Process.Start(InfoLink);
        }

        private bool CanLearnMoreCommand(object parameter) {
            return InfoLink != null && InfoLink.Length > 0 && (InfoLink.Contains(DecryptString(10038)) || InfoLink.Contains(DecryptString(21850)));
        }
        #endregion

        #region Methods
        internal static string DecryptString(int id) {
            // Returns the entry stored under the id, cast to string.
            return (string)Obfuscator.HiddenStrings.Get(id);
        }
        #endregion

        #region Fields
        private string _id;
        private string _price;
        private string _name;
        private bool _bought;
        private string _buyLink;
        private string _infoLink;
        /// <summary>
        /// Starts as true in the constructor, so new entries are visible.
        /// </summary>
        private bool _visibilty;
        private int _position;
        private bool _isFirstItem;
        private bool _isLastItem;
        private ICommand _buyCommand;
        private ICommand _learnMoreCommand;
        #endregion
    }
}
