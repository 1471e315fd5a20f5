/*
 * Starts the service once for every test in the "service" collection. It creates one
 * TestEnvironment, copies its variables into this process's environment, then starts the host on
 * the TagRuleEngine assembly.
 */
using System;
using System.IO;
using NationalInstruments.Skyline.Shared.Service;
using Xunit;

namespace NationalInstruments.Skyline.TagRuleEngine.Tests
{
    /// <summary>The stand-ins and the service, started once in this process as the host starts them.</summary>
    public sealed class ServiceFixture : IDisposable
    {
        public ServiceFixture()
        {
            Environment = new TestEnvironment();
            // The variables are set before the host is started in this same process.
            foreach (var variable in Environment.Variables)
            {
                System.Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            }

            Runner = ServiceHostRunner.Start("-tr", Path.Combine(AppContext.BaseDirectory, "TagRuleEngine.dll"));
        }

        public TestEnvironment Environment { get; }

        public ServiceHostRunner Runner { get; }

        public void Dispose()
        {
            // The host is stopped before the environment deletes its Config and Data directories.
            Runner.Dispose();
            Environment.Dispose();
        }
    }

    /// <summary>
    /// This name must match the [Collection("service")] attribute for a test class to share the
    /// fixture.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
