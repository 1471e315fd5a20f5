// Does the service host's part: starts the stand-ins, composes the service with MEF and hands it
// the shutdown event (see README). Used by stubs/ServiceHost and by the tests.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.Shared.Service
{
    public sealed class ServiceHostRunner : IDisposable
    {
        private readonly CompositionContainer _container;

        private ServiceHostRunner(StandIns standIns, CompositionContainer container, ManualResetEvent shutdownEvent)
        {
            StandIns = standIns;
            _container = container;
            ShutdownEvent = shutdownEvent;
        }

        public StandIns StandIns { get; }

        public ManualResetEvent ShutdownEvent { get; }

        public ManagedServiceBase Service { get; private set; }

        /// <summary>Starts the stand-ins, then the ManagedServiceBase export whose Option is the option.</summary>
        public static ServiceHostRunner Start(string option, string serviceAssemblyPath)
        {
            var standIns = StandIns.Start(StandInSettings.Load(StandInSettings.DefaultPath));
            var container = new CompositionContainer(new AssemblyCatalog(serviceAssemblyPath));
            var shutdownEvent = new ManualResetEvent(false);
            container.ComposeExportedValue(shutdownEvent);
            InProcessMessageBus.Default.AddLvConversions(container.GetExportedValues<ILvConversion>());
            var runner = new ServiceHostRunner(standIns, container, shutdownEvent);
            var export = container.GetExports<ManagedServiceBase, IDictionary<string, object>>()
                .FirstOrDefault(e => e.Metadata.TryGetValue("Option", out var value) && (string)value == option);
            if (export == null)
            {
                runner.Dispose();
                throw new ArgumentException($"No service answers to the option '{option}'.", nameof(option));
            }

            runner.Service = export.Value;
            return runner;
        }

        public void Dispose()
        {
            ShutdownEvent.Set();
            if (Service?.ConfigurationError == null)
            {
                Service?.Dispose();
                _container.Dispose();
            }

            StandIns.Dispose();
        }
    }
}
