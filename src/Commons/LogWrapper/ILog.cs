/*
 * Logging interface offering only warnings and errors, each with an exception.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    public interface ILog
    {
        void Warn(string message, Exception exception);

        void Error(string message, Exception exception);
    }
}
