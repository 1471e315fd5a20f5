// Starts the stand-ins for the servers the service talks to (see README), in this process.
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.Skyline.Alarms.AlarmInstanceMessages;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Auth;
using NationalInstruments.Skyline.SkylineMessageLibrary.NotificationMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TimerMessages;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SkylineUtilities.Http;
using NationalInstruments.Skyline.SkylineUtilities.SystemsManagement;

namespace NationalInstruments.Skyline.Shared.Service
{
    public sealed class StandIns : IDisposable
    {
        private readonly List<IDisposable> _parts = new List<IDisposable>();

        private StandIns()
        {
        }

        public MongoStandIn Database { get; private set; }

        public WebGateway Gateway { get; private set; }

        public static StandIns Start(StandInSettings settings)
        {
            StandInSettings.Current = settings;
            var bus = InProcessMessageBus.Default;
            var traceLogger = new TraceLogger("StandIns");
            var standIns = new StandIns();
            standIns.Database = new MongoStandIn(settings.DatabasePort, Path.Combine(SkylinePathConstants.DataDirectory, "mongo-standin.bson"), traceLogger);
            standIns.Database.Start();
            standIns._parts.Add(standIns.Database);
            standIns._parts.Add(new UserServicesStandIn(settings, bus, traceLogger));
            foreach (var service in new BusStandIn[]
            {
                new TagStandIn(bus), new AlarmStandIn(bus, settings.AlarmQueryPageSize), new NotificationStandIn(bus),
                new TimerStandIn(bus), new SystemsStandIn(bus, settings.Systems)
            })
            {
                service.Start();
                standIns._parts.Add(service);
            }

            standIns.Gateway = new WebGateway(settings.WebGatewayUrl, settings.GatewayServices, bus, traceLogger);
            standIns.Gateway.Start();
            standIns._parts.Add(standIns.Gateway);
            return standIns;
        }

        public void Dispose()
        {
            for (var i = _parts.Count - 1; i >= 0; i--)
            {
                _parts[i].Dispose();
            }
        }
    }
}
