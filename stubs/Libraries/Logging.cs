// Stand-in for the maker's logging library: hands each logger on to log4net.
using System;
using log4net;

namespace ZalriLio.SqlPrompt.Core.Logging
{
    public static class LogService
    {
        public static ILog GetLogger(Type type) => LogManager.GetLogger(type);
    }
}
