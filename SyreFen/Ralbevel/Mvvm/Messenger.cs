/*
 * Routes notifications, keyed by their static type, from senders to registered recipients, and
 * wraps each handler with a weak reference to its recipient. Register files each handler under
 * typeof(TNotification) in one shared dictionary, with an optional code. Send copies that type's
 * list under a lock and invokes the entries whose code matches. Unregister does not remove
 * entries; it unloads them, so they stay in the list and do nothing when later sent. The
 * constructor is private, so every caller goes through the lazily created Instance.
 */
using System;
using System.Collections.Generic;

namespace Ralbevel.Mvvm
{
    public class Messenger : IMessenger
    {
        private static Messenger instance;
        private static readonly object padlock = new object();
        
        /// <summary>
        /// Created on first read; the lock around the null check keeps two threads from each
        /// building a Messenger, at the cost of taking the lock on every read.
        /// </summary>
        public static Messenger Instance
        {
            get
            {
                lock (padlock)
                {
                    if(instance == null) 
                        instance = new Messenger();
                    return instance;
                }
            }
        }

        /// <summary>
        /// The key is the TNotification given at registration, not the runtime type of a sent
        /// object; each list keeps registrations in the order they were made.
        /// </summary>
        private Dictionary<Type, List<ActionIdentifier>> collectionOfActions;
        private Messenger()
        {
            collectionOfActions = new Dictionary<Type, List<ActionIdentifier>>();
        }

        public void Register<TNotification>(object recipient, Action<TNotification> action)
        {
            Register<TNotification>(recipient, null, action);
        }

        public void Register<TNotification>(object recipient, string identCode, Action<TNotification> action)
        {
            var actionType = typeof (TNotification);
            // The same lock as Unregister and Send, so the check and Add cannot race with them.
            lock (collectionOfActions)
            {
                if (!collectionOfActions.ContainsKey(actionType))
                {
                    collectionOfActions.Add(actionType, new List<ActionIdentifier>());
                }

                var identifier = new ActionIdentifier();
                identifier.Action = new WeakReferenceAction<TNotification>(recipient, action);
                // A null code marks a registration that only the uncoded Send, or the coded Send
                // with a null code, reaches.
                identifier.IdentificationCode = identCode;
                collectionOfActions[actionType].Add(identifier);
            }
        }
        
        public void Unregister<TNotification>(object recipient)
        {
            Unregister<TNotification>(recipient, null);
        }

        /// <summary>
        /// A null or empty code removes every registration of the recipient for the notification
        /// type; otherwise only entries with an equal code go.
        /// </summary>
        public void Unregister<TNotification>(object recipient, string identCode)
        {
            lock (collectionOfActions)
            {
                // All keys are visited but only the one equal to TNotification is acted on;
                // entries are unloaded in place, so nothing is added to or removed from the
                // collections while they are enumerated.
                foreach (var key in collectionOfActions.Keys)
                {
                    if (key != typeof(TNotification)) continue;
                    var identifiers = collectionOfActions[key];
                    foreach (var identifier in identifiers)
                    {
                        // Entries already unloaded have a null Target and are skipped; the
                        // recipient is matched by reference.
                        if (identifier.Action != null && identifier.Action.Target != null && identifier.Action.Target.Target == recipient)
                        {
                            if (string.IsNullOrEmpty(identCode) ||
                                (!string.IsNullOrEmpty(identCode) && !string.IsNullOrEmpty(identifier.IdentificationCode) && identifier.IdentificationCode.Equals(identCode)))
                            {
                                // Unload clears the target and handler, so later Sends find a null
                                // Target and skip the call, while the entry itself stays in the
                                // list.
                                identifier.Action.Unload();
                            }
                        }
                    }
                }
            }
        }

        public void Send<TNotification>(TNotification notification)
        {
            var actionType = typeof (TNotification);
            List<ActionIdentifier> identifiers;
            // A copy taken under the lock is walked, so a handler, or another thread, may register
            // further recipients.
            lock (collectionOfActions)
            {
                if (!collectionOfActions.TryGetValue(actionType, out identifiers))
                    return;
                identifiers = new List<ActionIdentifier>(identifiers);
            }
            // Coded registrations are left to the coded Send.
            foreach (var identifier in identifiers)
            {
                if (identifier.IdentificationCode != null) continue;
                // Every entry Register makes is a WeakReferenceAction<T>, which implements
                // IExecuteWithObject, so the notification is passed on; the parameterless Execute
                // is the fallback for any other action.
                var refAc = identifier.Action as IExecuteWithObject;
                if (refAc != null)
                {
                    refAc.ExecuteWithParameter(notification);
                }
                else
                {
                    identifier.Action.Execute();
                }
            }
        }

        /// <summary>
        /// Codes are compared with string ==, an ordinal, case-sensitive test; a null code reaches
        /// the same entries as Send(notification), and an empty code reaches only entries
        /// registered with an empty code.
        /// </summary>
        public void Send<TNotification>(TNotification notification, string identCode)
        {
            var actionType = typeof (TNotification);
            List<ActionIdentifier> identifiers;
            lock (collectionOfActions)
            {
                if (!collectionOfActions.TryGetValue(actionType, out identifiers))
                    return;
                identifiers = new List<ActionIdentifier>(identifiers);
            }
            foreach (var identifier in identifiers)
            {
                if (identifier.IdentificationCode == identCode)
                {
                    var refAc = identifier.Action as IExecuteWithObject;
                    if (refAc != null)
                    {
                        refAc.ExecuteWithParameter(notification);
                    }
                    else
                    {
                        identifier.Action.Execute();
                    }
                }
            }
        }
    }
}
