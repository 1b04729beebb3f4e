// Stand-in for the host SDK's logging contract.
using System;

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Trace,
        Warning,
        Error
    }

    public interface ILogger
    {
        void LogDebugMessage(LogLevel level, string message);
        void LogException(LogLevel level, Exception exception);
    }
}
