/*
 * Holds the apc.cfg document: one simulator type and a list of installed products, read and
 * written as XML by a single shared XmlSerializer. GetAirportControlerInfo or Deserialize loads a
 * document and remembers the folder above its AirportController folder, so RemoveProduct can save
 * back to the same file. CreateAirportConfigurationFile and Serialize take that parent folder
 * explicitly. Scenery entries are AirportSceneryInfoContainer items carrying a
 * ProductConfiguration of per-airport options. Both classes raise PropertyChanged only on a real
 * value change, and ProductConfiguration never lets AIGroundHandling and AnimTrafficAirport both
 * be true.
 */
using VelteNix.CommonConfigurationDocuments;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VelteNix.CommonConfigurationDocuments
{
    public class AirportControllerConfiguration
    {
        #region class members
        /// <summary>
        /// Built once and shared by every load and save. It handles public read/write properties
        /// only, so the private folder field and the events are never written.
        /// </summary>
        private static readonly XmlSerializer c_serializer = new XmlSerializer(typeof(AirportControllerConfiguration));
        /// <summary>
        /// The folder above the AirportController folder the document was read from, where
        /// RemoveProduct saves it again; null for a document not read from a file.
        /// </summary>
        private string m_dalsaraFolder;
        #endregion
        #region class properties
        public string SimulatorType { get; set; }
        public List<ProductInfoContainer> InstalledProducts { get; set; }
        #endregion
        #region constructor
        public AirportControllerConfiguration()
        {
            InstalledProducts = new List<ProductInfoContainer>();
        }
        #endregion
        #region public / inernal members
        #region public / internal static
        public static AirportControllerConfiguration Deserialize(string fileName)
        {

            // A missing or unreadable file throws here, before the try, so it is not reported as
            // corrupted.
            StreamReader reader = new StreamReader(fileName);
            if (reader == null)
            {
                return null;
            }
            try
            {
                AirportControllerConfiguration newInstance = (AirportControllerConfiguration)c_serializer.Deserialize(reader);
                // Two GetDirectoryName calls climb from the file to the folder above it. For
                // example, D:\Root\AirportController\apc.cfg gives D:\Root\AirportController and
                // then D:\Root, the form Serialize expects.
                newInstance.m_dalsaraFolder = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                return newInstance;
            }
            catch (InvalidOperationException em)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException. Its full text
                // is copied into this message rather than kept as an inner exception.
                throw new Exception($"File '{fileName}' is corrupted!{Environment.NewLine}{Environment.NewLine}" +
                                         $"Message details:{Environment.NewLine}{em}");
            }
            finally
            {
                // Runs on success and on failure, so the file is closed before any exception
                // leaves.
                reader.Close();
            }
        }
        #endregion
        #region public / internal

        /// <summary>
        /// Writes to &lt;dalsaraFolder&gt;\AirportController\apc.cfg and creates the folder if
        /// needed. With a null or empty folder the path is relative: AirportController\apc.cfg
        /// under the current directory.
        /// </summary>
        public void Serialize(string dalsaraFolder)
        {
            // Without a folder the path stays relative, and that relative folder is not created.
            // The write therefore needs an existing AirportController folder under the current
            // directory.
            string apcFolder = "AirportController";
            if (!string.IsNullOrEmpty(dalsaraFolder))
            {
                apcFolder = Path.Combine(dalsaraFolder, "AirportController");
                if (!Directory.Exists(apcFolder))
                {
                    Directory.CreateDirectory(apcFolder);
                }
            }
            string apcConfigPath = Path.Combine(apcFolder, "apc.cfg");
            // Opens the file for overwriting, so each save replaces the whole earlier apc.cfg.
            StreamWriter streamWriter = new StreamWriter(apcConfigPath);
            c_serializer.Serialize(streamWriter, this);
            streamWriter.Close();
        }

        /// <summary>
        /// Removes at most one entry, the first whose name matches exactly (case-sensitive). It
        /// then saves back to the apc.cfg it was read from (for a document not read from a file,
        /// through Serialize(null), the relative path), whether or not anything matched.
        /// </summary>
        public void RemoveProduct(string productName)
        {
            // A null or empty list returns here without saving, so in that case the file is not
            // rewritten.
            if (InstalledProducts == null || InstalledProducts.Count < 1)
            {
                return;
            }
            for (int productIndex = 0; productIndex < InstalledProducts.Count; productIndex++)
            {
                if (InstalledProducts[productIndex].ProductName.Equals(productName))
                {
                    // Breaking right after RemoveAt stops the loop before it runs on over indices
                    // that the removal has shifted.
                    InstalledProducts.RemoveAt(productIndex);
                    break;
                }
            }
            // m_dalsaraFolder is the parent folder found by Deserialize, so this rewrites the same
            // apc.cfg. It is null for a document made by the constructor or by
            // GetAirportControlerInfo with createNew.
            Serialize(m_dalsaraFolder);
        }

        /// <summary>
        /// Adds or updates the scenery entry, stores its folder, version and options, sets the
        /// file-wide simulator type, then saves under dalsaraFolderPath.
        /// </summary>
        public void CreateAirportConfigurationFile(string dalsaraFolderPath, string sceneryName, ModuleVersion sceneryVersion, string sceneryFolder, string simulatorType, ProductConfiguration apcConfig)
        {
            // GetProductInfo returns the first entry with that name. The as-cast gives null when
            // there is none, and also when that entry is a plain ProductInfoContainer; in both
            // cases a new scenery entry is appended.
            AirportSceneryInfoContainer prodInfo = GetProductInfo(sceneryName) as AirportSceneryInfoContainer;
            if (prodInfo == null)
            {
                prodInfo = new AirportSceneryInfoContainer
                {
                    ProductName = sceneryName,
                    Type = ProductType.AirportScenery
                };
                InstalledProducts.Add(prodInfo);
            }
            // An existing scenery entry is overwritten in place, so calling again with the same
            // name updates it instead of adding another.
            prodInfo.ProductFolder = sceneryFolder;
            prodInfo.ProductVersion = sceneryVersion;
            prodInfo.AirportControllerConfig = apcConfig;
            // SimulatorType holds one value for the whole file, so the latest call sets it for
            // every product listed.
            SimulatorType = simulatorType;
            Serialize(dalsaraFolderPath);
        }


        /// <summary>
        /// Linear search by exact, case-sensitive name; it returns the first match, or null when
        /// nothing matches or the list is empty.
        /// </summary>
        public ProductInfoContainer GetProductInfo(string productName)
        {
            foreach (ProductInfoContainer product in InstalledProducts)
            {
                if (product.ProductName.Equals(productName))
                {
                    return product;
                }
            }
            return null;
        }

        public static AirportControllerConfiguration GetAirportControlerInfo(string apcFolderPath, bool createNew = false)
        {
            // Unlike Serialize, this takes the folder that contains apc.cfg, not its parent. With
            // a null or empty path it looks for apc.cfg directly in the current directory.
            string apcConfigFilePath = string.IsNullOrEmpty(apcFolderPath) ? "apc.cfg" : Path.Combine(apcFolderPath, "apc.cfg");
            if (!File.Exists(apcConfigFilePath))
            {
                // A missing file gives a fresh, empty document only when createNew is set. That
                // document remembers no folder, so RemoveProduct on it saves to the relative path.
                if (createNew)
                {
                    return new AirportControllerConfiguration();
                }
                return null;
            }
            return AirportControllerConfiguration.Deserialize(apcConfigFilePath);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Registers the subclass, so list items of that type are written with an xsi:type marker and
    /// read back as scenery entries, together with their AirportControllerConfig.
    /// </summary>
    [XmlInclude(typeof(AirportSceneryInfoContainer))]
    public class ProductInfoContainer
    {
        #region class properties
        public string ProductName { get; set; }
        public ProductType Type { get; set; }
        public ModuleVersion ProductVersion { get; set; }
        public string ProductFolder { get; set; }
        #endregion
        #region constructor
        public ProductInfoContainer()
        {
        }
        #endregion
    }

    /// <summary>
    /// Scenery entry that adds the per-airport options and raises PropertyChanged when they are
    /// replaced.
    /// </summary>
    public class AirportSceneryInfoContainer : ProductInfoContainer, INotifyPropertyChanged
    {
        #region class members

        private ProductConfiguration m_airportControllerConfig;
        #endregion
        #region class properties


        public ProductConfiguration AirportControllerConfig
        {
            get { return m_airportControllerConfig; }
            set
            {
                // ProductConfiguration does not override Equals, so this is a reference
                // comparison: assigning the same instance again raises nothing.
                if (value.Equals(m_airportControllerConfig))
                {
                    return;
                }
                m_airportControllerConfig = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region constructor
        public AirportSceneryInfoContainer()
        {
            // Set here so that an entry built by the XML reader defaults to AirportScenery; a Type
            // element in the file still overrides it.
            Type = ProductType.AirportScenery;
        }
        #endregion
        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region class methods
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // Copying the handler to a local before the null check means a listener that
            // unsubscribes in between cannot leave a null to invoke. CallerMemberName supplies the
            // calling property's name.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// Per-airport options for one scenery entry. Every setter ignores a value equal to the stored
    /// one and raises PropertyChanged with its own name only on a real change.
    /// </summary>
    public class ProductConfiguration : INotifyPropertyChanged
    {
        #region class members
        private UsedJetways _jetways;
        private bool m_aiGroundHandling;
        private bool m_animAirport;
        private bool m_animPublicArea;
        private bool m_hdTextures;
        private bool _dynamicLights;
        private double m_groundPolyCoef1;
        private double m_groundPolyCoef2;
        private string m_airportFacilityCustomization;
        #endregion
        #region class properties


        // 0: Dynamic, 1: static, 2: off
        public UsedJetways Jetways
        {
            get { return _jetways; }
            set
            {
                if (value.Equals(_jetways)) { return; }
                _jetways = value;
                OnPropertyChanged();
            }
        }

        // true: reg ground handling and ai traffic on, false: default settings
        public bool AIGroundHandling
        {
            get { return m_aiGroundHandling; }
            set
            {
                if (value.Equals(m_aiGroundHandling))
                {
                    return;
                }
                m_aiGroundHandling = value;
                // Turning ground handling on forces AnimTrafficAirport off, and that setter does
                // the same in return. For example, with AnimTrafficAirport true, setting this to
                // true stores true and sets AnimTrafficAirport to false. That setter sees false,
                // does not call back, and raises its own change before this one is raised. Turning
                // either option off leaves the other one as it is.
                if (m_aiGroundHandling)
                {
                    AnimTrafficAirport = false;
                }
                OnPropertyChanged();
            }
        }

        // true: anim traffic airport on, false: off
        public bool AnimTrafficAirport
        {
            get { return m_animAirport; }
            set
            {
                if (value.Equals(m_animAirport))
                {
                    return;
                }
                m_animAirport = value;
                // The mirror of the rule in AIGroundHandling. The mutual calls stop after one step
                // because the other setter receives false and does not call back.
                if (m_animAirport)
                {
                    AIGroundHandling = false;
                }
                OnPropertyChanged();
            }
        }

        // true: anim traffic public area on, false: default settings
        public bool AnimTrafficPublicArea
        {
            get { return m_animPublicArea; }
            set
            {
                if (value.Equals(m_animPublicArea))
                {
                    return;
                }
                m_animPublicArea = value;
                OnPropertyChanged();
            }
        }
        
        // true: hd textures on, false: default settings
        public bool HDTextures
        {
            get { return m_hdTextures; }
            set
            {
                if (value.Equals(m_hdTextures))
                {
                    return;
                }
                m_hdTextures = value;
                OnPropertyChanged();
            }
        }
        
        // true: dynamic lights on, false: default settings
        public bool DynamicLights
        {
            get { return _dynamicLights; }
            set
            {
                if (value.Equals(_dynamicLights))
                {
                    return;
                }
                _dynamicLights = value;
                OnPropertyChanged();
            }
        }

        public string AirportFacilityCustomization
        {
            get { return m_airportFacilityCustomization; }
            set
            {
                if (value.Equals(m_airportFacilityCustomization))
                {
                    return;
                }
                // The placeholder "----" is stored as "DFLT", so the getter never returns "----".
                if (value.Equals("----"))
                {
                    m_airportFacilityCustomization = "DFLT";
                }
                else
                {
                    m_airportFacilityCustomization = value;
                }
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// XmlIgnore keeps both coefficients out of apc.cfg, so they come back as 0 after
        /// Deserialize.
        /// </summary>
        [XmlIgnore]
        public double GroundPolyCoef1
        {
            get { return m_groundPolyCoef1; }
            set
            {
                if (value.Equals(m_groundPolyCoef1))
                {
                    return;
                }
                m_groundPolyCoef1 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public double GroundPolyCoef2
        {
            get { return m_groundPolyCoef2; }
            set
            {
                if (value.Equals(m_groundPolyCoef2))
                {
                    return;
                }
                m_groundPolyCoef2 = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region public / internal members
        #region public / internal static

        /// <summary>
        /// The setters run in initializer order, so the exclusion rule applies: AIGroundHandling
        /// true leaves AnimTrafficAirport false. DYNAMIC is already the field's default value, so
        /// that assignment changes nothing. The coefficients stay 0 and
        /// AirportFacilityCustomization stays null.
        /// </summary>
        public static ProductConfiguration GetDefaultConfig()
        {
            return new ProductConfiguration
            {
                Jetways = UsedJetways.DYNAMIC,
                AIGroundHandling = true,
                AnimTrafficAirport = false,
                AnimTrafficPublicArea = false,
                HDTextures = true,
                DynamicLights = false
            };
        }
        #endregion
        #endregion
        #region private members
        #region class methods
        private static bool GetBool(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj.ToString().Equals("True");
        }
        #endregion
        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region class methods
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        #endregion
    }
}
