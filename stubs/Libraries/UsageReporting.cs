// Stand-in for the maker's error- and usage-reporting services: nothing is sent anywhere, each
// report is written to the log.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage;

namespace ZalriLio.SQLPrompt.UsageReporting.ErrorReporting
{
    public static class ErrorReporter
    {
        private static readonly ILog s_Logger = LogManager.GetLogger(typeof(ErrorReporter));

        public static void SendErrorWithRateLimit(string message, Exception exception) => s_Logger.Error("Error report: " + message, exception);

        public static void SendErrorWithoutRateLimit(string message, Exception exception) => s_Logger.Error("Error report: " + message, exception);

        public static void ShowError(Exception exception) => s_Logger.Error("Error shown to the user", exception);
    }
}

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.ProductUsage
{
    public enum ProductUsageEventType
    {
        TabHistoryUsed,
    }
}

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.FeatureUsage
{
    public sealed class FeatureUsageEventType
    {
        public FeatureUsageEventType(string name, IDictionary<string, object> properties = null)
        {
            Name = name;
            Properties = properties ?? new Dictionary<string, object>();
        }

        public string Name { get; }
        public IDictionary<string, object> Properties { get; }

        public override string ToString() => Name + string.Concat(Properties.Select(p => $" {p.Key}={p.Value}"));
    }

    public static class FeatureUsageEventTypeFactory
    {
        public static FeatureUsageEventType TabHistoryOpened() => new FeatureUsageEventType(nameof(TabHistoryOpened));

        public static FeatureUsageEventType TabHistoryOpenTabSwitchedTo() => new FeatureUsageEventType(nameof(TabHistoryOpenTabSwitchedTo));

        public static FeatureUsageEventType TabHistoryClosedTabRestored(IDictionary<string, object> properties) => new FeatureUsageEventType(nameof(TabHistoryClosedTabRestored), properties);

        public static FeatureUsageEventType TabHistoryStarredStateToggled(IDictionary<string, object> properties) => new FeatureUsageEventType(nameof(TabHistoryStarredStateToggled), properties);
    }
}

namespace ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting
{
    public interface IUsageReporter
    {
        void ReportProductUsage(ProductUsageEventType eventType);
        void ReportFeatureUsage(FeatureUsageEventType eventType);
    }

    public static class UsageReportingService
    {
        public static IUsageReporter GetUsageReporter(bool reportingAllowed) => new LoggingUsageReporter();

        private sealed class LoggingUsageReporter : IUsageReporter
        {
            private static readonly ILog s_Logger = LogManager.GetLogger(typeof(UsageReportingService));

            public void ReportProductUsage(ProductUsageEventType eventType) => s_Logger.Info("Product usage: " + eventType);

            public void ReportFeatureUsage(FeatureUsageEventType eventType) => s_Logger.Info("Feature usage: " + eventType);
        }
    }
}
