/*
 * Base for view models that raises PropertyChanged for a named property. In DEBUG builds it can
 * also check that a name matches a real property of the instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace Ralbevel.Mvvm
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a handler that unsubscribes after the null
            // check cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// False unless a subclass overrides it, so an unknown name is otherwise ignored.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            string msg = "Invalid property name: " + propertyName;
            // A null result means the instance exposes no component property with that name.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }
    }
}
