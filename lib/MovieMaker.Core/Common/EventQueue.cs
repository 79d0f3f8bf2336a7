using System;
using System.Threading;

namespace MovieMaker.Common.Base
{
    /// <summary>
    /// Delays a call: each OnHandler restarts the delay, and the handler runs once, on a pool
    /// thread, with the last arguments given. Clear drops the pending call.
    /// </summary>
    public class EventQueue
    {
        private readonly Action<object, object> _handler;
        private readonly int _delay;
        private readonly Timer _timer;
        private object _sender;
        private object _arg;

        public EventQueue(Action<object, object> handler, int delay)
        {
            _handler = handler;
            _delay = delay;
            _timer = new Timer(_ => _handler(_sender, _arg));
        }

        public void OnHandler(object sender, object arg)
        {
            _sender = sender;
            _arg = arg;
            _timer.Change(_delay, Timeout.Infinite);
        }

        public void Clear()
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
