/*
 * Mirrors the product registrations under HKLM\SOFTWARE\DALSARA as a three-level tree. A root
 * container holds one ProductRegistryContainer per product subkey, with credentials and an
 * AirportControllerControlled flag. Each product holds one SimRegistryContainer per simulator
 * subkey, with folder paths and a logging mode. Every container keeps the open, writable
 * RegistryKey it stands for, and the set and remove methods act on those keys directly. Building a
 * RootRegistryContainer reads the whole tree at once; SetProduct creates product and simulator
 * keys as needed, and RemoveProduct deletes a simulator key and then the product key once no
 * simulators remain.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace VelteNix.CommonConfigurationDocuments
{
    public class RegistryContainer
    {
        #region class properties
        /// <summary>
        /// The open key this container reads from and writes to. It is null for a root without a
        /// DALSARA key, and for a simulator container until SetSimulatorRegistryContainer creates
        /// its key.
        /// </summary>
        public RegistryKey Key { get; set; }
        #endregion
        #region class members

        protected void SetValue(string key, string value)
        {
            Key.SetValue(key, value);
        }

        protected string GetValue(string key)
        {
            // The value must exist: GetValue returns null for an absent value, and ToString cannot
            // be called on null.
            return Key.GetValue(key).ToString();
        }
        #endregion
    }

    /// <summary>
    /// Mirrors HKLM\SOFTWARE\DALSARA, with one ProductRegistryContainer per subkey, loaded once at
    /// construction.
    /// </summary>
    public class RootRegistryContainer : RegistryContainer
    {
        #region class properties
        public List<ProductRegistryContainer> Products { get; set; }
        #endregion
        #region constructor
        /// <summary>
        /// With createIfMissing false and no DALSARA key, Key stays null and Products stays empty.
        /// </summary>
        public RootRegistryContainer(bool createIfMissing)
        {
            Key = GetDalsaraKey(createIfMissing);
            Products = new List<ProductRegistryContainer>();
            if (Key == null)
            {
                return;
            }
            InitProductRegistryContainerCollection();
        }
        #endregion
        #region public / internal members
        #region public / internal static
        public void SetProduct(string productName, string simName, string simulatorFolderPath, string productPath, string airportControllerFolderPath, string simObjectsCfgFolderPath, string userId, string serial, bool isAirportControllerControlled = false)
        {
            ProductRegistryContainer product = GetProduct(productName);
            if (product == null)
            {
                // Creating a product needs Key, so build the root with createIfMissing true when
                // the DALSARA key may be absent.
                product = ProductRegistryContainer.CreateProduct(Key, productName, isAirportControllerControlled);
                Products.Add(product);
            }
            // Credentials are written again on every call, even for an existing product. The
            // simulator subkey goes under the product's own key, and each call rewrites its paths
            // and sets LoggingMode back to OFF.
            product.SetCredentials(userId,serial);
            product.SetSimulatorRegistryContainer(product.Key, simName, simulatorFolderPath, productPath, airportControllerFolderPath, simObjectsCfgFolderPath);
        }

        public KeyValuePair<string, string> GetCredentials(string productName)
        {
            ProductRegistryContainer product = GetProduct(productName);
            if (product == null)
            {
                // An unknown product gives a pair of two nulls instead of throwing.
                return new KeyValuePair<string, string>(null, null);
            }
            return product.GetCredentials();
        }

        /// <summary>
        /// Reads the registry afresh without creating the DALSARA key. A missing key or product
        /// does nothing.
        /// </summary>
        public static void RemoveProduct(string productName, string simName)
        {
            RootRegistryContainer root = new RootRegistryContainer(false);
            if (root == null)
            {
                return;
            }
            ProductRegistryContainer product = root.GetProduct(productName);
            if (product == null)
            {
                return;
            }
            product.RemoveSimRegistryContainer(simName);
            // The product key is deleted only once its last simulator subkey is gone.
            // RegistryKey.DeleteSubKey throws for a key that still has subkeys, so this order is
            // needed.
            if (product.Simulators.Count < 1)
            {
                root.Key.DeleteSubKey(product.ProductName);
                root.Products.Remove(product);
            }
        }
        #endregion
        #region public / internals
        public ProductRegistryContainer GetProduct(string productName)
        {
            foreach (ProductRegistryContainer product in Products)
            {
                if (product.ProductName.Equals(productName))
                {
                    return product;
                }
            }
            return null;
        }
        #endregion
        #endregion
        #region private members
        #region private methods
        private RegistryKey GetDalsaraKey(bool createIfMissing)
        {
            const string rootKeyName = @"SOFTWARE";
            // Opened writable because product keys are created and deleted beneath it.
            RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(rootKeyName, true);
            if (rootKey == null)
            {
                return null;
            }
            RegistryKey dalsaraKey = rootKey.OpenSubKey("DALSARA", true);
            if (createIfMissing && dalsaraKey == null)
            {
                return rootKey.CreateSubKey("DALSARA");
            }
            return dalsaraKey;
        }

        private void InitProductRegistryContainerCollection()
        {
            string[] productKeyNames = Key.GetSubKeyNames();
            if (productKeyNames == null)
            {
                return;
            }
            foreach (string productKeyName in productKeyNames)
            {
                // Each product subkey is opened writable and read in full, including its simulator
                // subkeys, so building the root walks the whole tree.
                ProductRegistryContainer product = new ProductRegistryContainer(Key.OpenSubKey(productKeyName, true), productKeyName);
                Products.Add(product);
            }
        }
        #endregion
        #endregion
    }

    public class ProductRegistryContainer : RegistryContainer
    {
        #region class properties
        public string UserId { get; set; }
        public string SerialNumber { get; set; }
        public string ProductName { get; set; }
        public bool AirportControllerControlled { get; set; }

        public List<SimRegistryContainer> Simulators { get; set; }

        #endregion
        #region constructors
        public ProductRegistryContainer()
        {
            Simulators = new List<SimRegistryContainer>();
        }

        public ProductRegistryContainer(RegistryKey key, string productName) : this()
        {
            Key = key;
            ProductName = productName;
            // This value must exist and parse as a bool. CreateProduct writes it as a bool, which
            // the registry stores as the string "True" or "False", and bool.Parse reads that back.
            AirportControllerControlled = bool.Parse(key.GetValue("AirportControllerControlled").ToString());
            // UserID and Serial are optional; when either is absent, its property stays null.
            object userObj = key.GetValue("UserID");
            if (userObj != null)
            {
                UserId = userObj.ToString();
            }
            object serialObj = key.GetValue("Serial");
            if (serialObj != null)
            {
                SerialNumber = serialObj.ToString();
            }
            InitSimulatorRegistryContainerCollection();
        }
        #endregion
        #region private members
        #region private methods
        private void InitSimulatorRegistryContainerCollection()
        {
            // Every subkey of a product key is read as one simulator.
            string[] simNames = Key.GetSubKeyNames();
            foreach (string simName in simNames)
            {
                SimRegistryContainer simContainer = new SimRegistryContainer(Key.OpenSubKey(simName, true), simName);
                if (simContainer != null)
                {
                    Simulators.Add(simContainer);
                }
            }
        }
        #endregion
        #endregion
        #region public / internal members
        #region public / internal static
        public static ProductRegistryContainer CreateProduct(RegistryKey rootKey, string productName, bool airportControllerControlled)
        {
            // Built with the parameterless constructor, so Simulators starts empty and no
            // credentials are read. CreateSubKey opens an existing key of the same name instead of
            // failing.
            ProductRegistryContainer product = new ProductRegistryContainer
                                                {
                    ProductName = productName,
                    Key = rootKey.CreateSubKey(productName)
                };
            product.Key.SetValue("AirportControllerControlled", airportControllerControlled);
            return product;
        }

        public static ProductRegistryContainer GetProductRegistryContainer(string productName)
        {
            RootRegistryContainer root = new RootRegistryContainer(false);
            if (root == null || root.Products.Count < 1)
            {
                return null;
            }
            ProductRegistryContainer container = null;
            // The loop does not stop at a match, so if names repeat the last match is returned.
            // The comparison with != is case-sensitive.
            foreach (ProductRegistryContainer product in root.Products)
            {
                if (product.ProductName != productName)
                {
                    continue;
                }
                container = product;
            }
            return container;
        }
        #endregion
        #region public / internal
        public void SetCredentials(string userId, string serial)
        {
            UserId = userId;
            SerialNumber = serial;
            // Neither value may be null, because RegistryKey.SetValue rejects a null value. The
            // registry and the properties read by GetCredentials are updated together.
            Key.SetValue("UserID", userId);
            Key.SetValue("Serial", serial);
        }

        public void SetSimulatorRegistryContainer(RegistryKey rootKey, string simulatorName, string simulatorFolderPath, string productPath, string airportControllerFolderPath, string simObjectsCfgFolderPath)
        {
            // rootKey is the parent under which a new simulator key is created; SetProduct passes
            // the product's own key.
            SimRegistryContainer simulator = GetSimRegistryContainer(simulatorName);
            if (simulator == null)
            {
                simulator = new SimRegistryContainer { SimulatorName = simulatorName };
                Simulators.Add(simulator);
            }
            if (simulator.Key == null)
            {
                // A container read from the registry already has its key. A new one gets its key
                // here, and CreateSubKey also reuses an existing key of that name.
                simulator.Key = rootKey.CreateSubKey(simulatorName);
            }
            // Only the registry is written; the container's path properties and LoggingMode keep
            // their old values until the tree is read again.
            simulator.Key.SetValue("SimulatorFolderPath", simulatorFolderPath);
            simulator.Key.SetValue("ProductPath", productPath);
            simulator.Key.SetValue("AirportControllerFolderPath", airportControllerFolderPath);
            simulator.Key.SetValue("SimObjectsCfgFolderPath", simObjectsCfgFolderPath);
            simulator.Key.SetValue("LoggingMode","OFF");
        }

        public KeyValuePair<string, string> GetCredentials()
        {
            return new KeyValuePair<string, string>(UserId, SerialNumber);
        }

        public void RemoveSimRegistryContainer(string simName)
        {
            SimRegistryContainer container = GetSimRegistryContainer(simName);
            if (container == null)
            {
                return;
            }
            // The registry key is deleted first; the in-memory entry is removed only if that
            // delete does not throw.
            Key.DeleteSubKey(container.SimulatorName);
            Simulators.Remove(container);
        }
        #endregion
        #endregion
        #region private members
        #region private
        private SimRegistryContainer GetSimRegistryContainer(string simName)
        {
            foreach (SimRegistryContainer container in Simulators)
            {
                // Exact, case-sensitive name match; returns the first match, or null.
                if (container.SimulatorName.Equals(simName))
                {
                    return container;
                }
            }
            return null;
        }
        #endregion
        #endregion
    }

    public class SimRegistryContainer : RegistryContainer
    {
        #region class properties
        public string SimulatorName { get; set; }
        public string SimulatorFolderPath { get; set; }
        public string ProductPath { get; set; }
        public string AirportControllerFolderPath { get; set; }
        public string SimObjectsCfgFolderPath { get; set; }
        public string LoggingMode { get; set; }
        #endregion
        #region constructors
        public SimRegistryContainer()
        {
        }

        public SimRegistryContainer(RegistryKey key, string simName) : this()
        {
            Key = key;
            SimulatorName = simName;
            // Each value is optional; an absent one leaves its property null.
            object simObj = key.GetValue("SimulatorFolderPath");
            if (simObj != null)
            {
                SimulatorFolderPath = simObj.ToString();
            }
            object prodObj = key.GetValue("ProductPath");
            if (prodObj != null)
            {
                ProductPath = prodObj.ToString();
            }
            object apcObj = key.GetValue("AirportControllerFolderPath");
            if (apcObj != null)
            {
                AirportControllerFolderPath = apcObj.ToString();
            }
            object simObjectsCfgObj = key.GetValue("SimObjectsCfgFolderPath");
            if (simObjectsCfgObj != null)
            {
                SimObjectsCfgFolderPath = simObjectsCfgObj.ToString();
            }
            object loggingModeObj = key.GetValue("LoggingMode");
            if (loggingModeObj != null)
            {
                LoggingMode = loggingModeObj.ToString();
            }
        }
        #endregion
        #region public / internal members
        #region public / internal
        public void SetLoggingMode(string loggingMode)
        {
            // A container without a key writes nothing, and the LoggingMode property is not
            // updated in either case.
            if (Key != null)
            {
                Key.SetValue("LoggingMode", loggingMode);
            }
        }
        #endregion
        #endregion
    }
}
