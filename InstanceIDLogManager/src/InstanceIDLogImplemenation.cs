/*
 * Implements those calls on top of log4net's LogImpl. Each overload without an exception forwards
 * to its full overload with a null exception. Each full overload checks its level, builds a
 * LoggingEvent that carries the instance id and thread name as event properties, and hands that
 * event to the wrapped logger. The plain ILog methods are inherited unchanged, and instances are
 * created through InstanceIDLogManager's wrapper map.
 */
using log4net.Core;
using log4net;
using System;

namespace InstanceIDLogManager;

public sealed class InstanceIDLogImplemenation : LogImpl, IInstanceIDLog
{
    /// <summary>
    /// LogImpl keeps the logger and exposes it as base.Logger, which supplies the repository, the
    /// name and the level checks used below.
    /// </summary>
    public InstanceIDLogImplemenation(ILogger logger) : base(logger) { }

    public void Debug(int instanceId, string threadName, object message)
    {
        this.Debug(instanceId, threadName, message, null);
    }

    public void Debug(int instanceId, string threadName, object message, Exception t)
    {
        // Testing the level first means no event is built when Debug is off; the same check guards
        // every level below.
        if (this.IsDebugEnabled)
        {
            // log4net uses the declaring type to find the caller's stack frame for location info,
            // skipping frames that belong to this class; the event records the level, the message
            // and an exception that may be null.
            LoggingEvent loggingEvent = new LoggingEvent(InstanceIDLogImplemenation._thisDeclaringType, base.Logger.Repository, base.Logger.Name, log4net.Core.Level.Debug, message, t);
            // Layouts read these values by key, for example a pattern containing
            // %property{InstanceID}; the id is stored as a boxed int and the thread name exactly
            // as passed, null included.
            loggingEvent.Properties["InstanceID"] = instanceId;
            loggingEvent.Properties["ThreadNameOrig"] = threadName;
            base.Logger.Log(loggingEvent);
        }
    }

    public void Info(int instanceId, string threadName, object message)
    {
        this.Info(instanceId, threadName, message, null);
    }

    public void Info(int instanceId, string threadName, object message, Exception t)
    {
        if (this.IsInfoEnabled)
        {
            LoggingEvent loggingEvent = new LoggingEvent(InstanceIDLogImplemenation._thisDeclaringType, base.Logger.Repository, base.Logger.Name, log4net.Core.Level.Info, message, t);
            loggingEvent.Properties["InstanceID"] = instanceId;
            loggingEvent.Properties["ThreadNameOrig"] = threadName;
            base.Logger.Log(loggingEvent);
        }
    }

    public void Warn(int instanceId, string threadName, object message)
    {
        this.Warn(instanceId, threadName, message, null);
    }

    public void Warn(int instanceId, string threadName, object message, Exception t)
    {
        if (this.IsWarnEnabled)
        {
            LoggingEvent loggingEvent = new LoggingEvent(InstanceIDLogImplemenation._thisDeclaringType, base.Logger.Repository, base.Logger.Name, log4net.Core.Level.Warn, message, t);
            loggingEvent.Properties["InstanceID"] = instanceId;
            loggingEvent.Properties["ThreadNameOrig"] = threadName;
            base.Logger.Log(loggingEvent);
        }
    }

    public void Error(int instanceId, string threadName, object message)
    {
        this.Error(instanceId, threadName, message, null);
    }

    public void Error(int instanceId, string threadName, object message, Exception t)
    {
        if (this.IsErrorEnabled)
        {
            LoggingEvent loggingEvent = new LoggingEvent(InstanceIDLogImplemenation._thisDeclaringType, base.Logger.Repository, base.Logger.Name, log4net.Core.Level.Error, message, t);
            loggingEvent.Properties["InstanceID"] = instanceId;
            loggingEvent.Properties["ThreadNameOrig"] = threadName;
            base.Logger.Log(loggingEvent);
        }
    }

    public void Fatal(int instanceId, string threadName, object message)
    {
        this.Fatal(instanceId, threadName, message, null);
    }

    public void Fatal(int instanceId, string threadName, object message, Exception t)
    {
        if (this.IsFatalEnabled)
        {
            LoggingEvent loggingEvent = new LoggingEvent(InstanceIDLogImplemenation._thisDeclaringType, base.Logger.Repository, base.Logger.Name, log4net.Core.Level.Fatal, message, t);
            loggingEvent.Properties["InstanceID"] = instanceId;
            loggingEvent.Properties["ThreadNameOrig"] = threadName;
            base.Logger.Log(loggingEvent);
        }
    }

    /// <summary>
    /// Every level method shares this type as the stack boundary for the caller lookup.
    /// </summary>
    private static readonly Type _thisDeclaringType = typeof(InstanceIDLogImplemenation);
}
