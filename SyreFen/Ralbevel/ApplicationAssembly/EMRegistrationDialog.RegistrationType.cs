/*
 * Declares a private enum of registration kinds nested in the dialog window class.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Ralbevel.ApplicationUtils;
using Ralbevel.Registration;
using System.Windows.Controls;
using EMApplication.EMAssemblyDialogs;
using System.Windows;
using EMApplication;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMRegistrationDialog : Window
    {
        private enum RegistrationType
        {
            /// <summary>
            /// Set to -1, so the next members take 0, 1 and 2 implicitly and -1 stays outside that
            /// range.
            /// </summary>
            e_NOT_DEFINED = -1,
            e_FREE_VERSION,
            e_FULL_WITH_DEMO,
            e_FULL_WITHOUT_DEMO
        }
    }
}
