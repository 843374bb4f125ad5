/*
 * Runs an action and, if it throws, shows the exception through ErrorReporter; once SetTestMode
 * has been called, it rethrows instead.
 */
using System;
using ZalriLio.SQLPrompt.UsageReporting.ErrorReporting;

namespace ZalriLio.SQLQueryKeeper
{
    public static class ErrorReporting
    {
        private static bool s_TestMode;

        public static void DoWithErrorReporting(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                // The flag is static and never reset, so after SetTestMode every later call
                // rethrows.
                if (!s_TestMode)
                {
                    ErrorReporter.ShowError(ex);
                }
                else
                {
                    throw;
                }
            }
        }

        public static void SetTestMode()
        {
            s_TestMode = true;
        }
    }
}
