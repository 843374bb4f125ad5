// Stand-in for the maker's metadata library: the licence contract, the storage folders and the clipboard helper.
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace ZalriLio.SqlPrompt.Metadata
{
    public interface ILicence
    {
        bool Enabled { get; }
        event Action LicenseChanged;
    }

    public static class StorageFolders
    {
        private static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriLio", "SQLQueryKeeper");

        public static string GetOptionsFolderPath() => Path.Combine(Root, "QueryHistory");

        public static string GetPreviousVersionOptionsFolderPath() => Root;
    }
}

namespace ZalriLio.SqlPrompt.Metadata.Utils
{
    public static class ClipboardWrapper
    {
        public static void SafeSetDataObject(object data, bool copy, int retryTimes, int retryDelayMs)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    Clipboard.SetDataObject(data, copy);
                    return;
                }
                catch (Exception) when (attempt < retryTimes)
                {
                    Thread.Sleep(retryDelayMs);
                }
            }
        }
    }
}
