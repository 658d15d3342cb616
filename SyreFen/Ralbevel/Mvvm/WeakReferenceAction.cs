/*
 * Pairs a handler with a weak reference to its target, so the handler runs only while that target
 * is alive, and lets Unload disable the pair. The generic form keeps a handler that is a method of
 * the target as a MethodInfo and binds it to the live target at each call, so the pair holds no
 * strong link to that target.
 */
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

        public virtual void Unload()
        {
            _targetRef = null;
            _action = null;
        }
    }

    public class WeakReferenceAction<T> : WeakReferenceAction, IExecuteWithObject
    {

        private Action<T> _typeAction;
        private System.Reflection.MethodInfo _method;
        public WeakReferenceAction(object target, Action<T> action)
            : base(target, null)
        {
            // An action that is a method of the target itself keeps only that method, so the weak
            // reference stays the one link to the target.
            if (action != null && target != null && ReferenceEquals(action.Target, target))
                _method = action.Method;
            else
                _typeAction = action;
        }

        /// <summary>
        /// Hides the base Execute and calls the handler with default(T), for example 0 for int or
        /// null for a reference type.
        /// </summary>
        public new void Execute()
        {
            Action<T> action = Action;
            if (action != null && Target != null && Target.IsAlive)
            {
                action(default(T));
            }
        }

        public void Execute(T parameter)
        {

            Action<T> action = Action;
            if (action != null && Target != null && Target.IsAlive)
            {
                action(parameter);
            }
        }

        public Action<T> Action
        {
            get
            {
                object target = Target != null ? Target.Target : null;
                // If the target is collected while only _method is set, this returns _typeAction,
                // which is then null, so Execute does nothing.
                return _method != null && target != null ? (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, _method) : _typeAction;
            }
        }

        public override void Unload()
        {
            base.Unload();
            _typeAction = null;
            _method = null;
        }

        public void ExecuteWithParameter(object parameter)
        {
            // The cast throws if the object is not a T.
            Execute((T)parameter);
        }
    }
}
