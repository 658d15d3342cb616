using System;

namespace Ralbevel.Exceptions
{
    /// <summary>
    /// What the user may be offered when an exception is reported.
    /// </summary>
    public enum ActionType
    {
        None = 0,
        OfferRepairAndOrUpdateFromBugreport
    }

    /// <summary>
    /// Raised when a file or component the application needs is missing.
    /// </summary>
    [Serializable]
    public class MissingComponentException : Exception
    {
        public MissingComponentException(string component)
            : this(component, ActionType.None)
        {
        }

        public MissingComponentException(string component, ActionType action)
            : base(string.Format("Missing component: {0}", component))
        {
            this.Component = component;
            this.Action = action;
        }

        /// <summary>
        /// The name of the missing component.
        /// </summary>
        public string Component { get; private set; }

        /// <summary>
        /// What the user may be offered.
        /// </summary>
        public ActionType Action { get; private set; }
    }
}
