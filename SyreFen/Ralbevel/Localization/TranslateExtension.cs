namespace Ralbevel.Localization
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Markup.Primitives;

    /// <summary>
    /// translation extension
    /// 
    /// this extension is special. It provides a single property for each
    /// interface element by binding to the translation data of the given key.
    /// 
    /// The current design mode state is passed on to the TranslationManager.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        /// <summary>
        /// dummy object used for referring to a markup property. This is required
        /// as Reflection does not seem to work for this.
        /// </summary>
        private static readonly DependencyObject dummy = new DependencyObject();

        /// <summary>
        /// translation key.
        /// </summary>
        private string key;

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslateExtension"/> class.
        /// </summary>
        /// <param name="key">translation key</param>
        public TranslateExtension(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Gets or sets the translation key. This property has been marked as ConstructorArgument
        /// and can be set via the constructor.
        /// </summary>
        [ConstructorArgument("Key")]
        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Provides a value
        /// </summary>
        /// <param name="serviceProvider">serviceProvider</param>
        /// <returns>value providing</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            bool newDesignMode;
            Binding binding;
            PropertyMetadata metaData;
            
            // try to get dependency information about the IsInDesignMode
            // DependencyProperty
            metaData = DesignerProperties.IsInDesignModeProperty.GetMetadata(dummy.GetType());

            // retrieve default value of dependency property
            newDesignMode = (bool)metaData.DefaultValue;
            
            // The flag is the property's type default, not a value read from the target element.
            // No element is needed, and every extension in the process reads the same value.
            if (newDesignMode)
            {
                // Written on every ProvideValue call, so the shared manager keeps whatever the
                // last evaluated extension found.
                TranslationManager.Instance.IsInDesignMode = true;
                binding = new Binding("CognitionCardSystem.Static.InterfaceLanguage.QuellText");
                // Each call creates its own TranslationData for the key held at this moment, so a
                // later change of Key does not reach bindings already returned.
                binding.Source = new TranslationData(this.key);
            }
            else
            {
                TranslationManager.Instance.IsInDesignMode = false;
                binding = new Binding("CognitionCardSystem.Static.InterfaceLanguage.QuellText");
                binding.Source = new TranslationData(this.key);
            }

            // Yields a BindingExpression for a dependency property target, otherwise the Binding
            // itself.
            return binding.ProvideValue(serviceProvider);
        }
    }
}
