// Stand-in for the service host: starts the stand-ins and the service chosen by its option
// (e.g. -tr) and runs until Ctrl+C.
using System;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.Shared.Service;

namespace NationalInstruments.Skyline.ServiceHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var runner = ServiceHostRunner.Start(args.FirstOrDefault() ?? "-tr", Path.Combine(AppContext.BaseDirectory, "TagRuleEngine.dll"));
            if (runner.Service.ConfigurationError != null)
            {
                Console.Error.WriteLine($"The service did not start: {runner.Service.ConfigurationError}");
                runner.Dispose();
                return 1;
            }

            Console.WriteLine($"Web gateway listening on {runner.StandIns.Gateway.Url}");
            Console.WriteLine($"Database stand-in listening on 127.0.0.1:{runner.StandIns.Database.Port}");
            Console.WriteLine("Press Ctrl+C to stop.");
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                runner.ShutdownEvent.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => runner.ShutdownEvent.Set();
            runner.ShutdownEvent.WaitOne();
            runner.Dispose();
            return 0;
        }
    }
}
