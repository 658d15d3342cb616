/*
 * Exercises Messenger.Instance: delivery by type, by identCode, Unregister, registration from
 * inside a handler, and that recipients are held weakly. Each test records what its handlers
 * receive in a list and compares the order at the end. Because the last test shows recipients are
 * not kept alive, the other tests call GC.KeepAlive so their recipients stay reachable until the
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ralbevel.Mvvm;
using Xunit;

namespace SyreFen.Tests
{
    public class MessengerTests
    {
        // Messenger.Instance is shared by all tests, so each test sends its own notification types.
        private class Saved { public string Name; }
        private class Other { }
        private class Tokened { }
        private class Closed { }
        private class Opened { }
        private class Joined { }
        private class Held { }

        /// <summary>
        /// Gives a recipient an instance method, so a handler can be a delegate whose target is the
        /// recipient itself.
        /// </summary>
        private class Screen
        {
            public void OnHeld(Held notification) { }
        }

        [Fact]
        public void Send_ReachesRecipientsRegisteredForItsType()
        {
            var recipient = new object();
            var received = new List<string>();
            Messenger.Instance.Register<Saved>(recipient, n => received.Add(n.Name));
            Messenger.Instance.Register<Other>(recipient, n => received.Add("other"));

            Messenger.Instance.Send(new Saved { Name = "a" });

            Assert.Equal(new[] { "a" }, received);
            // Keeps the recipient reachable through the send and assert; the messenger alone does
            // not.
            System.GC.KeepAlive(recipient);
        }

        [Fact]
        public void Token_RestrictsDelivery()
        {
            var first = new object();
            var second = new object();
            var received = new List<string>();
            Messenger.Instance.Register<Tokened>(first, "one", n => received.Add("first"));
            Messenger.Instance.Register<Tokened>(second, "two", n => received.Add("second"));

            // Only the registration under "one" matches, so "second" must not appear.
            Messenger.Instance.Send(new Tokened(), "one");
            Assert.Equal(new[] { "first" }, received);

            // A send without a token reaches only registrations made without one.
            Messenger.Instance.Send(new Tokened());
            Assert.Equal(new[] { "first" }, received);
            System.GC.KeepAlive(first);
            System.GC.KeepAlive(second);
        }

        [Fact]
        public void Unregister_StopsDeliveryOfThatTypeOnly()
        {
            var recipient = new object();
            var received = new List<string>();
            Messenger.Instance.Register<Closed>(recipient, n => received.Add("closed"));
            Messenger.Instance.Register<Opened>(recipient, n => received.Add("opened"));

            // Removal is keyed by type and recipient, so the same recipient's Opened handler
            // stays.
            Messenger.Instance.Unregister<Closed>(recipient);
            Messenger.Instance.Send(new Closed());
            Messenger.Instance.Send(new Opened());

            Assert.Equal(new[] { "opened" }, received);
            System.GC.KeepAlive(recipient);
        }

        [Fact]
        public void Send_LetsAHandlerRegisterAnotherRecipient()
        {
            var first = new object();
            var second = new object();
            var received = new List<string>();
            Messenger.Instance.Register<Joined>(first, n =>
            {
                received.Add("first");
                // Changing registrations during a Send must not disturb that delivery. The first
                // send reaches only first; in the second, first runs again and second receives it
                // once, so the list is exactly first, first, second.
                Messenger.Instance.Register<Joined>(second, m => received.Add("second"));
            });

            Messenger.Instance.Send(new Joined());
            Messenger.Instance.Send(new Joined());

            Assert.Equal(new[] { "first", "first", "second" }, received);
            System.GC.KeepAlive(first);
            System.GC.KeepAlive(second);
        }

        [Fact]
        public void Recipients_AreNotKeptAliveByTheirOwnHandlersOrAfterUnregister()
        {
            // The registration happens in a NoInlining method, so no local in this frame still
            // refers to the recipients when the collector runs.
            WeakReference[] recipients = RegisterRecipients();
            // Collect, wait for finalizers, then collect again, so objects freed only after
            // finalization are gone too before IsAlive is read.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // screen's handler is a delegate bound to screen itself; if the messenger held that
            // delegate strongly, screen would stay alive.
            Assert.False(recipients[0].IsAlive);
            // The lambda captures unregistered, so after Unregister nothing in the messenger may
            // still refer to it.
            Assert.False(recipients[1].IsAlive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference[] RegisterRecipients()
        {
            var screen = new Screen();
            Messenger.Instance.Register<Held>(screen, screen.OnHeld);
            var unregistered = new Screen();
            Messenger.Instance.Register<Held>(unregistered, n => unregistered.OnHeld(n));
            Messenger.Instance.Unregister<Held>(unregistered);
            return new[] { new WeakReference(screen), new WeakReference(unregistered) };
        }
    }
}
