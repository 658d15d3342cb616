namespace Ralbevel.Localization
{
    using System;
    using System.Threading;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// this extension allows to bind XAML elements to the CurrentUICulture of
    /// the CurrentThread object.
    /// </summary>
    public class CurrentUICultureExtension : MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentUICultureExtension"/> class.
        /// </summary>
        public CurrentUICultureExtension()
        {
        }
    
        /// <summary>
        /// Returns an <see cref="Binding"/> object bound to the CurrentUICulture property
        /// of the CurrentThread.
        /// </summary>
        /// <param name="serviceProvider">data context service</param>
        /// <returns>returns a binding</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The source is the thread current when ProvideValue runs; a thread raises no change
            // notification, so this binding does not follow a later change of its culture.
            Binding currentUICultureBinding = new Binding("CurrentUICulture");
            currentUICultureBinding.Source = Thread.CurrentThread;

            // Binding.ProvideValue yields a BindingExpression for a dependency property target,
            // and the Binding itself otherwise, such as inside templates.
            return currentUICultureBinding.ProvideValue(serviceProvider);
        }
    }
}
