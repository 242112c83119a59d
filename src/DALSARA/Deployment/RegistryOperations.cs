/*
 * Holds small deployment helpers: blocking on async work, saving HTTP content to a file, a
 * name/value list, static operations on the machine-wide Windows uninstall registry key, and a
 * lookup of the product root folder. The uninstall methods each open the same HKLM key themselves
 * and share no state. Writes and deletes swallow failures, so callers learn nothing about why an
 * entry did not change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DALSARA.Deployment
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Tasks start on the default thread-pool scheduler with no cancellation, so the delegate's
        /// synchronous part never runs on the caller's synchronisation context.
        /// </summary>
        private static readonly System.Threading.Tasks.TaskFactory _taskFactory = new
            System.Threading.Tasks.TaskFactory(System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                System.Threading.Tasks.TaskContinuationOptions.None,
                System.Threading.Tasks.TaskScheduler.Default);

        /// <summary>
        /// Blocks the caller until the async delegate finishes. Unwrap turns the
        /// Task&lt;Task&lt;T&gt;&gt; from StartNew into the inner task, and GetResult rethrows its
        /// original exception instead of an AggregateException.
        /// </summary>
        public static TResult RunSync<TResult>(Func<System.Threading.Tasks.Task<TResult>> func)
            => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        public static void RunSync(Func<System.Threading.Tasks.Task> func)
            => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    }

    public static class HttpContentExtensions
    {
        /// <summary>
        /// Throws at once when overwrite is false and the file exists. Otherwise FileMode.Create
        /// truncates any existing file, and FileShare.None keeps other openers out until the copy
        /// ends.
        /// </summary>
        public static System.Threading.Tasks.Task ReadAsFileAsync(this System.Net.Http.HttpContent content, string filename, bool overwrite)
        {
            string pathname = System.IO.Path.GetFullPath(filename);
            if (!overwrite && System.IO.File.Exists(filename))
            {
                throw new System.InvalidOperationException($"File {pathname} already exists.");
            }

            System.IO.FileStream fileStream = null;
            try
            {
                fileStream = new System.IO.FileStream(pathname, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                // The file is closed either way; a failed copy's exception is passed on.
                return content.CopyToAsync(fileStream).ContinueWith(copyTask => { fileStream.Close(); copyTask.GetAwaiter().GetResult(); });
            }
            catch
            {
                // Reached only when opening the stream or starting the copy throws synchronously;
                // later copy failures surface through the returned task.
                fileStream?.Close();
                throw;
            }
        }
    }

    public class RegistryKeyValues : List<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Linear search with case-sensitive string Equals that returns the first match in list
        /// order. A null result means either that no such key exists or that a null value was
        /// stored.
        /// </summary>
        public object GetValue(string key)
        {
            foreach (KeyValuePair<string, object> registryKeyValue in this)
            {
                if (registryKeyValue.Key.Equals(key))
                    return registryKeyValue.Value;
            }

            return null;
        }
    }

    public class DalsaraKeyMissingException : Exception
    {
    }

    public class RegistryOperations
    {
        /// <summary>
        /// Writes a Windows uninstall entry under HKLM. The subkey is created or reopened, so
        /// calling this again overwrites the values. EstimatedSize is stored as a DWORD exactly as
        /// passed, and NoModify and NoRepair set to 1 hide those actions. Any exception while
        /// writing is swallowed, so values written before the failure stay in place.
        /// </summary>
        public static void WriteUninstallEntry(string productName, string displayName, string uninstallString, string displayIconPath, string publisher, string version, int size)
        {
            string uninstallKeyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(uninstallKeyName, true);
            // A missing Uninstall key makes this a silent no-op.
            if (rootKey == null)
                return;

            try
            {
                RegistryKey uninstallEntryKey = rootKey.CreateSubKey(productName);
                if (uninstallEntryKey == null)
                    return;

                uninstallEntryKey.SetValue("DisplayName", displayName, RegistryValueKind.String);
                uninstallEntryKey.SetValue("UninstallString", uninstallString, RegistryValueKind.String);
                uninstallEntryKey.SetValue("DisplayVersion", version, RegistryValueKind.String);
                uninstallEntryKey.SetValue("Publisher", publisher, RegistryValueKind.String);
                uninstallEntryKey.SetValue("DisplayIcon", displayIconPath, RegistryValueKind.String);
                uninstallEntryKey.SetValue("EstimatedSize", size, RegistryValueKind.DWord);
                uninstallEntryKey.SetValue("NoModify", 1, RegistryValueKind.DWord);
                uninstallEntryKey.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Deletes the entry and all its subkeys. DeleteSubKeyTree throws when the subkey is
        /// absent, and that exception is swallowed, so removing a product that is not registered
        /// does nothing.
        /// </summary>
        public static void RemoveUninstallEntry(string productName)
        {
            string uninstallKeyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(uninstallKeyName, true);
            if (rootKey == null)
                return;

            try
            {
                rootKey.DeleteSubKeyTree(productName);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Opens the key read-only and reports true only when a subkey with this exact name exists;
        /// any failure while opening it counts as not installed.
        /// </summary>
        public static bool IsProductInstalled(string productKeyName)
        {
            string uninstallKeyName = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(uninstallKeyName);
            if (rootKey == null)
                return false;

            try
            {
                RegistryKey uninstallEntryKey = rootKey.OpenSubKey(productKeyName);
                if (uninstallEntryKey != null)
                    return true;
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Returns null when the key or the value is missing; a value that is not a string would
        /// make the cast throw.
        /// </summary>
        public static string ReadDalsaraFolder()
        {
            string companyKeyName = @"SOFTWARE\VelteNix";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(companyKeyName);
            return (string)key?.GetValue("DalsaraRoot");
        }
    }
}
