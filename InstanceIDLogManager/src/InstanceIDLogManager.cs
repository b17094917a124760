/*
 * Mirrors log4net's LogManager lookups but returns IInstanceIDLog wrappers. Each method asks
 * LoggerManager for a logger by repository, given as a domain name or an assembly, and by name or
 * type. The result then passes through a shared WrapperMap, whose creation handler builds an
 * InstanceIDLogImplemenation. Overloads that take no repository use the calling assembly's
 * repository.
 */
using log4net;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace InstanceIDLogManager;

public sealed class InstanceIDLogManager
{
    /// <summary>
    /// The wrapper map calls this for a logger that has no wrapper yet; returning this type is what
    /// lets the cast in WrapLogger succeed.
    /// </summary>
    private static ILoggerWrapper WrapperCreationHandler(ILogger logger)
    {
        return new InstanceIDLogImplemenation(logger);
    }

    private InstanceIDLogManager()
    {
    }

    public static IInstanceIDLog Exists(string name)
    {
        // Each overload without a repository reads the calling assembly here and then calls the
        // assembly overload directly, because reading it inside another of these methods would
        // yield this library's own assembly.
        Assembly callingAssembly = Assembly.GetCallingAssembly();
        return Exists(callingAssembly, name);
    }

    public static IInstanceIDLog Exists(string domain, string name)
    {
        // When no such logger exists, LoggerManager returns null and the wrapper map passes that
        // null through, so the caller receives null.
        return WrapLogger(LoggerManager.Exists(domain, name));
    }

    public static IInstanceIDLog Exists(Assembly assembly, string name)
    {
        return WrapLogger(LoggerManager.Exists(assembly, name));
    }

    public static IInstanceIDLog[] GetCurrentLoggers()
    {
        Assembly callingAssembly = Assembly.GetCallingAssembly();
        return GetCurrentLoggers(callingAssembly);
    }

    public static IInstanceIDLog[] GetCurrentLoggers(string domain)
    {
        IReadOnlyList<ILogger> currentLoggers = LoggerManager.GetCurrentLoggers(domain);
        return WrapLoggers(currentLoggers);
    }

    public static IInstanceIDLog[] GetCurrentLoggers(Assembly assembly)
    {
        IReadOnlyList<ILogger> currentLoggers = LoggerManager.GetCurrentLoggers(assembly);
        return WrapLoggers(currentLoggers);
    }

    public static IInstanceIDLog GetLogger(string name)
    {
        Assembly callingAssembly = Assembly.GetCallingAssembly();
        return GetLogger(callingAssembly, name);
    }

    public static IInstanceIDLog GetLogger(string domain, string name)
    {
        return WrapLogger(LoggerManager.GetLogger(domain, name));
    }

    public static IInstanceIDLog GetLogger(Assembly assembly, string name)
    {
        return WrapLogger(LoggerManager.GetLogger(assembly, name));
    }

    public static IInstanceIDLog GetLogger(Type type)
    {
        if (type == null)
            throw new ArgumentNullException("type");

        Assembly callingAssembly = Assembly.GetCallingAssembly();
        // A null type throws; otherwise the logger is named after the type's full name, for
        // example MyApp.Orders.Service, or gets an empty name when FullName is null.
        return GetLogger(callingAssembly, type.FullName ?? string.Empty);
    }

    public static IInstanceIDLog GetLogger(string domain, Type type)
    {
        return WrapLogger(LoggerManager.GetLogger(domain, type));
    }

    public static IInstanceIDLog GetLogger(Assembly assembly, Type type)
    {
        return WrapLogger(LoggerManager.GetLogger(assembly, type));
    }

    private static IInstanceIDLog? WrapLogger(ILogger? logger)
    {
        return (IInstanceIDLog?)_wrapperMap.GetWrapper(logger);
    }

    private static IInstanceIDLog[] WrapLoggers(IReadOnlyList<ILogger> loggers)
    {
        IInstanceIDLog[] array = new IInstanceIDLog[loggers.Count];
        for (int i = 0; i < loggers.Count; i++)
        {
            // An empty list gives an empty array; any entry that wraps to null makes the whole
            // call throw.
            array[i] = WrapLogger(loggers[i]) ?? throw new ArgumentNullException("loggers");
        }
        return array;
    }

    private static readonly WrapperMap _wrapperMap = new WrapperMap(WrapperCreationHandler);
}
