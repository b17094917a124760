/*
 * Tests InstanceIDLogManager's logger, which takes an instance id and a thread name with each
 * message and stores them as log4net event properties. The constructor rebuilds the log4net
 * repository of the test assembly around a fresh MemoryAppender at Info level. Each test therefore
 * sees only its own events.
 */
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace InstanceIDLogManager.Tests;

public class InstanceIDLogTests
{
    private readonly MemoryAppender appender = new MemoryAppender();

    public InstanceIDLogTests()
    {
        // The repository is per assembly and outlives a single test, so its old configuration must
        // be reset before the new appender is attached.
        var repository = (Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly());
        repository.ResetConfiguration();
        BasicConfigurator.Configure(repository, appender);
        // Setting the root to Info suppresses Debug calls, which the second test relies on.
        repository.Root.Level = Level.Info;
    }

    [Fact]
    public void LogsWithInstanceIdAndThreadName()
    {
        IInstanceIDLog log = InstanceIDLogManager.GetLogger(typeof(InstanceIDLogTests));

        log.Warn(7, "ScanThread", "scan failed", new InvalidOperationException("timeout"));

        LoggingEvent entry = Assert.Single(appender.GetEvents());
        Assert.Equal(Level.Warn, entry.Level);
        Assert.Equal("scan failed", entry.RenderedMessage);
        // The instance id is stored as an int property and the given thread name under
        // ThreadNameOrig.
        Assert.Equal(7, entry.Properties["InstanceID"]);
        Assert.Equal("ScanThread", entry.Properties["ThreadNameOrig"]);
        Assert.Equal("timeout", entry.ExceptionObject.Message);
        // The caller, not the wrapper, is the event's location.
        Assert.Equal(typeof(InstanceIDLogTests).FullName, entry.LocationInformation.ClassName);
    }

    [Fact]
    public void DisabledLevelLogsNothing()
    {
        IInstanceIDLog log = InstanceIDLogManager.GetLogger(typeof(InstanceIDLogTests));

        log.Debug(1, "Main", "not shown");

        Assert.Empty(appender.GetEvents());
    }
}
