using System;

namespace VelteNix.CommonConfigurationDocuments
{
    /// <summary>
    /// Four-part version of a product or module, stored in apc.cfg and compared part by part.
    /// </summary>
    public class ModuleVersion
    {
        #region class properties
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
        #endregion
        #region constructors
        /// <summary>
        /// Version 0.0.0.0; also needed by XmlSerializer.
        /// </summary>
        public ModuleVersion()
        {
        }

        /// <summary>
        /// Parses text such as "1.2.3.4"; missing parts stay 0.
        /// </summary>
        public ModuleVersion(string version) : this(new Version(version))
        {
        }

        private ModuleVersion(Version version)
        {
            Major = version.Major;
            Minor = version.Minor;
            // System.Version gives -1 for parts it was not given.
            Build = Math.Max(version.Build, 0);
            Revision = Math.Max(version.Revision, 0);
        }
        #endregion
        #region public / internal members
        public static ModuleVersion ParseVersion(Version version)
        {
            return new ModuleVersion(version);
        }

        /// <summary>
        /// 1 when this version is newer than other (or other is null), 0 when equal, -1 when older.
        /// </summary>
        public int CompareTo(ModuleVersion other)
        {
            if (other == null)
            {
                return 1;
            }
            int[] mine = { Major, Minor, Build, Revision };
            int[] theirs = { other.Major, other.Minor, other.Build, other.Revision };
            for (int part = 0; part < mine.Length; part++)
            {
                if (mine[part] != theirs[part])
                {
                    return mine[part] > theirs[part] ? 1 : -1;
                }
            }
            return 0;
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Build}.{Revision}";
        }
        #endregion
    }
}
