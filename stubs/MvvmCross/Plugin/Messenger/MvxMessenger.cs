// Stand-in for MvvmCross.Plugin.Messenger (not served by any registry here): publish/subscribe hub.
// Delivery is synchronous, on the publisher's thread, to the subscribers of the message's exact type.
// Subscriptions are strong: they last until their token is disposed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// The sender is ignored and not kept here, whereas MvvmCross's MvxMessage throws on a null
        /// sender and exposes it as Sender.
        /// </summary>
        protected MvxMessage(object sender) { }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        internal MvxSubscriptionToken(Action unsubscribe) => _unsubscribe = unsubscribe;

        public void Dispose()
        {
            var unsubscribe = System.Threading.Interlocked.Exchange(ref _unsubscribe, null);
            unsubscribe?.Invoke();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<Action<MvxMessage>>> _subscriptions = new Dictionary<Type, List<Action<MvxMessage>>>();
        private readonly object _lock = new object();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            if (deliveryAction == null) throw new ArgumentNullException(nameof(deliveryAction));
            Action<MvxMessage> handler = message => deliveryAction((TMessage)message);
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    _subscriptions[typeof(TMessage)] = list = new List<Action<MvxMessage>>();
                list.Add(handler);
            }
            return new MvxSubscriptionToken(() =>
            {
                lock (_lock)
                {
                    if (_subscriptions.TryGetValue(typeof(TMessage), out var list)) list.Remove(handler);
                }
            });
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Action<MvxMessage>[] handlers;
            lock (_lock)
            {
                handlers = _subscriptions.TryGetValue(message.GetType(), out var list) ? list.ToArray() : Array.Empty<Action<MvxMessage>>();
            }
            foreach (var handler in handlers) handler(message);
        }
    }
}
