using System;

namespace Ralbevel.Mvvm
{
    public class WeakReferenceAction
    {
        private WeakReference _targetRef;
        private Action _action;

        public WeakReferenceAction(object target, Action action)
        {
            _targetRef = new WeakReference(target);
            _action = action;
        }

        public WeakReference Target
        {
            get { return _targetRef; }
        }

        public void Execute()
        {
            if (_action != null && _targetRef != null && _targetRef.IsAlive)
            {
                _action();
            }
        }

        public void Unload()
        {
            _targetRef = null;
            _action = null;
        }
    }

    /// <summary>
    /// Passes a null action to the base, so base Execute never runs anything here; the typed action
    /// holds the work.
    /// </summary>
    public class WeakReferenceAction<T> : WeakReferenceAction, IExecuteWithObject
    {

        private Action<T> _typeAction;
        public WeakReferenceAction(object target, Action<T> action)
            : base(target, null)
        {
            _typeAction = action;
        }

        /// <summary>
        /// Hides rather than overrides, so calling Execute through a base reference runs the base
        /// version instead.
        /// </summary>
        public new void Execute()
        {
            if (_typeAction != null && Target != null && Target.IsAlive)
            {
                // Invokes with default(T), e.g. null for reference types or 0 for int.
                _typeAction(default(T));
            }
        }

        public void Execute(T parameter)
        {

            // The action runs only while the recipient is still alive, so collected screens stop
            // receiving without unregistering.
            if (_typeAction != null && Target != null && Target.IsAlive)
            {
                _typeAction(parameter);
            }
        }

        public Action<T> Action
        {
            get { return _typeAction; }
        }

        public void ExecuteWithParameter(object parameter)
        {
            // The cast throws if the parameter is not a T; a null parameter becomes default(T) for
            // reference types.
            Execute((T)parameter);
        }
    }
}
