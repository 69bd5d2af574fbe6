// Replaces the MvvmCross 6.x messenger plugin (MvvmCross.Plugin.Messenger), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender) => Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        public object Sender { get; }
    }

    /// <summary>Keeps a subscription alive: once the token is disposed or collected, the messenger drops it.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        internal MvxSubscriptionToken(Type messageType, Action<object> deliver, Action<MvxSubscriptionToken> dispose)
        {
            MessageType = messageType;
            Deliver = deliver;
            _dispose = dispose;
        }
        readonly Action<MvxSubscriptionToken> _dispose;
        internal Type MessageType { get; }
        internal Action<object> Deliver { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public void Dispose() => _dispose(this);
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, string tag = null) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        readonly List<WeakReference<MvxSubscriptionToken>> _subs = new List<WeakReference<MvxSubscriptionToken>>();

        MvxSubscriptionToken Add<TMessage>(Action<object> deliver)
        {
            var token = new MvxSubscriptionToken(typeof(TMessage), deliver, Remove);
            lock (_subs) _subs.Add(new WeakReference<MvxSubscriptionToken>(token));
            return token;
        }

        void Remove(MvxSubscriptionToken token)
        {
            lock (_subs) _subs.RemoveAll(w => !w.TryGetTarget(out var t) || t == token);
        }

        List<MvxSubscriptionToken> Live(Type type)
        {
            lock (_subs)
            {
                _subs.RemoveAll(w => !w.TryGetTarget(out _));
                return _subs.Select(w => w.TryGetTarget(out var t) ? t : null).Where(t => t != null && t.MessageType.IsAssignableFrom(type)).ToList();
            }
        }

        /// <summary>
        /// The tag is accepted but never stored here; the MvvmCross messenger keeps it so that
        /// subscriptions can be counted or listed by tag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m => deliveryAction((TMessage)m));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m =>
            {
                if (Mvx.IoCProvider.TryResolve<IMvxMainThreadDispatcher>(out var d)) d.RequestMainThreadAction(() => deliveryAction((TMessage)m));
                else deliveryAction((TMessage)m);
            });

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            // Delivery goes by the message's runtime type and reaches subscribers of any base type
            // too; MvvmCross publishes by the static type argument to exact-type subscribers only,
            // and ignores a publish typed as plain MvxMessage.
            foreach (var token in Live(message.GetType())) token.Deliver(message);
        }
    }
}
