using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// Tests change the process's environment, current folder and registry: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// A simulator built in temporary places: its install folder named by a registry record and one
    /// config folder under a temporary LocalApplicationData (XDG_DATA_HOME; ApplicationData is
    /// pointed at an empty temporary folder too). Dispose removes all of it.
    /// </summary>
    internal sealed class TestSimulator : IDisposable
    {
        public const string FsxKey = @"SOFTWARE\Microsoft\microsoft games\flight simulator\10.0";
        public const string P3Dv3Key = @"SOFTWARE\Lockheed Martin\Prepar3D v3";

        private readonly string _createdKey;
        private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public TempFolder Root { get; } = new TempFolder();
        public string InstallFolder { get; }
        public string LocalAppData { get; }
        public string ConfigFolder { get; }

        public static TestSimulator Fsx() => new TestSimulator(FsxKey, Path.Combine("Microsoft", "FSX"));

        public static TestSimulator P3Dv3() => new TestSimulator(P3Dv3Key, Path.Combine("Lockheed Martin", "Prepar3D v3"));

        private TestSimulator(string registryKey, string configSubPath)
        {
            InstallFolder = Directory.CreateDirectory(Root.Combine("sim")).FullName;
            LocalAppData = Root.Combine("local");
            ConfigFolder = Directory.CreateDirectory(Path.Combine(LocalAppData, configSubPath)).FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalAppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Root.Combine("roaming")).FullName);

            _createdKey = FirstMissingKey(registryKey);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryKey))
                key.SetValue("SetupPath", InstallFolder);
        }

        /// <summary>
        /// The first key of an HKLM path that does not exist yet, so that a test removes only the
        /// keys it made; null when the whole path exists.
        /// </summary>
        public static string FirstMissingKey(string path)
        {
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string key = string.Join("\\", parts, 0, i);
                using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(key))
                    if (existing == null)
                        return key;
            }
            return null;
        }

        /// <summary>
        /// Writes a file into the config folder and gives its path.
        /// </summary>
        public string WriteConfig(string fileName, string text)
        {
            return Root.Write(Path.Combine(ConfigFolder, fileName), text);
        }

        public void Dispose()
        {
            if (_createdKey != null)
                Registry.LocalMachine.DeleteSubKeyTree(_createdKey, false);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Root.Dispose();
        }
    }

    /// <summary>
    /// A temporary folder that Dispose removes with its content.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"))).FullName;

        public string Combine(params string[] parts)
        {
            return System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));
        }

        /// <summary>
        /// Writes text to a file given relative to the folder (or by full path), creating its
        /// folder, and gives the full path.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            string path = Combine(relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
