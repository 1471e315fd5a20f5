// Stand-in for the timer service: calls each registering service back with its token, every
// interval for a periodic registration, once for a one-shot one.
using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.Shared.Service;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TimerMessages
{
    public sealed class TimerStandIn : BusStandIn
    {
        private readonly List<Timer> _timers = new List<Timer>();

        public TimerStandIn(InProcessMessageBus bus)
            : base(TimerRegisterCallbackRoutedMessage.TimerServiceName, bus)
        {
            Queue.Register(TimerRegisterCallbackRoutedMessage.Name, m => Register(m.ToTimerRegisterCallbackRoutedMessage()));
        }

        public override void Dispose()
        {
            lock (_timers)
            {
                _timers.ForEach(t => t.Dispose());
            }

            base.Dispose();
        }

        private void Register(TimerRegisterCallbackRoutedMessage registration)
        {
            var interval = TimeSpan.FromMinutes(Math.Max(1, registration.Body.IntervalMinutes));
            var period = registration.Body.Type == TimerCallbackType.Periodic ? interval : Timeout.InfiniteTimeSpan;
            var callback = new TimerCallbackResponseRoutedMessage(registration.Source, registration.Body.Token);
            lock (_timers)
            {
                _timers.Add(new Timer(_ => Publisher.PublishRoutedMessage(callback), null, interval, period));
            }

            TraceLogger.Info($"{registration.Source} is called back every {interval.TotalMinutes} minutes with '{registration.Body.Token}'.");
        }
    }
}
