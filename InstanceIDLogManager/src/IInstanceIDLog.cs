/*
 * Declares a log4net logger that keeps the standard ILog calls and adds overloads at each of the
 * five levels that take an instance id and a thread name with every message, both with and without
 * an exception.
 */
using System;
using log4net;
using log4net.Core;

namespace InstanceIDLogManager;

public interface IInstanceIDLog : ILog, ILoggerWrapper
{
    void Debug(int instanceId, string threadName, object message);
    void Debug(int instanceId, string threadName, object message, Exception t);
    void Info(int instanceId, string threadName, object message);
    void Info(int instanceId, string threadName, object message, Exception t);
    void Warn(int instanceId, string threadName, object message);
    void Warn(int instanceId, string threadName, object message, Exception t);
    void Error(int instanceId, string threadName, object message);
    void Error(int instanceId, string threadName, object message, Exception t);
    void Fatal(int instanceId, string threadName, object message);
    void Fatal(int instanceId, string threadName, object message, Exception t);
}
