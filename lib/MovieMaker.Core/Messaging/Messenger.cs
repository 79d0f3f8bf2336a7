using System;

namespace MVVMLight.Messaging
{
    /// <summary>
    /// The process-wide message bus, over MVVM Light's default messenger.
    /// </summary>
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            // The actions are often closures, which a weak reference alone would lose.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register(recipient, token, action, true);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message, token);
        }
    }
}
