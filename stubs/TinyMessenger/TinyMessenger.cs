// Replacement for TinyMessenger (single-file library by Steven Robbins; no NuGet package of it is
// served here). Same namespace and signatures as TinyMessenger.cs for the members Synotec uses:
// ITinyMessage, TinyMessageSubscriptionToken, ITinyMessengerHub / TinyMessengerHub with
// Subscribe<T>(Action<T>), Unsubscribe<T>(token), Publish<T>(T).
// Behaviour kept from the original: delivery is synchronous on the publishing thread, to the
// subscribers registered at the moment of publishing, and an exception thrown by one subscriber
// is swallowed so the others still get the message. Deliberate difference: subscriptions hold
// the action strongly (the original's default holds it through a WeakReference); Synotec always
// unsubscribes explicitly, so this only removes the chance of a lambda being collected early.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyMessenger
{
    public interface ITinyMessage
    {
        object Sender { get; }
    }

    public abstract class TinyMessageBase : ITinyMessage
    {
        private readonly WeakReference _sender;
        protected TinyMessageBase(object sender)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            _sender = new WeakReference(sender);
        }
        public object Sender => _sender?.Target;
    }

    public sealed class TinyMessageSubscriptionToken : IDisposable
    {
        private readonly WeakReference _hub;
        private readonly Type _messageType;

        public TinyMessageSubscriptionToken(ITinyMessengerHub hub, Type messageType)
        {
            if (hub == null) throw new ArgumentNullException(nameof(hub));
            if (!typeof(ITinyMessage).IsAssignableFrom(messageType)) throw new ArgumentOutOfRangeException(nameof(messageType));
            _hub = new WeakReference(hub);
            _messageType = messageType;
        }

        public void Dispose()
        {
            if (_hub.Target is TinyMessengerHub hub) hub.Unsubscribe(this);
        }
    }

    public interface ITinyMessengerHub
    {
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, Func<TMessage, bool> messageFilter) where TMessage : class, ITinyMessage;
        void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage;
        void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
    }

    public sealed class TinyMessengerHub : ITinyMessengerHub
    {
        private sealed class Subscription
        {
            public TinyMessageSubscriptionToken Token;
            public Type MessageType;
            public Func<ITinyMessage, bool> Filter;
            public Action<ITinyMessage> Deliver;
        }

        private readonly object _lock = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage =>
            Subscribe(deliveryAction, _ => true);

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, Func<TMessage, bool> messageFilter) where TMessage : class, ITinyMessage
        {
            if (deliveryAction == null) throw new ArgumentNullException(nameof(deliveryAction));
            if (messageFilter == null) throw new ArgumentNullException(nameof(messageFilter));
            var token = new TinyMessageSubscriptionToken(this, typeof(TMessage));
            lock (_lock)
                _subscriptions.Add(new Subscription
                {
                    Token = token,
                    MessageType = typeof(TMessage),
                    Filter = m => messageFilter((TMessage)m),
                    Deliver = m => deliveryAction((TMessage)m),
                });
            return token;
        }

        public void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage =>
            Unsubscribe(subscriptionToken);

        public void Unsubscribe(TinyMessageSubscriptionToken subscriptionToken)
        {
            if (subscriptionToken == null) throw new ArgumentNullException(nameof(subscriptionToken));
            lock (_lock)
                _subscriptions.RemoveAll(s => ReferenceEquals(s.Token, subscriptionToken));
        }

        public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Subscription> targets;
            lock (_lock)
                targets = _subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            foreach (var s in targets)
            {
                try
                {
                    if (s.Filter(message)) s.Deliver(message);
                }
                catch (Exception)
                {
                    // As in TinyMessenger: a failing subscriber does not stop delivery to the rest.
                }
            }
        }
    }
}
