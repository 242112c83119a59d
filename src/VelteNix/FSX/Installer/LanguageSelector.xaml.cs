/*
 * Runs the first installer step, where the user picks a language and a simulator. The constructor
 * turns the given culture names into CultureInfo objects, collects the simulators whose
 * configurations are valid, then selects a default culture and the first simulator found. Setting
 * SelectedCultureInfo switches the thread's UI culture, reloads the text provider's language set,
 * raises CultureChanged and rewrites this step's texts, so one assignment re-localises the step
 * and, through the event, its listeners.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;
using DALSARA.Deployment;
using DALSARA.Deployment.SimConfigurations;
using VelteNix.CommonConfigurationDocuments;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaction logic for LanguageSelector.xaml
    /// </summary>
    public partial class LanguageSelector : ProgressStepControl
    {
        private WpfTextProvider m_textProvider;
        /// <summary>
        /// Raised with the new culture once the UI culture and language set have switched.
        /// </summary>
        public event CultureChangedEvent CultureChanged;

        private CultureInfo m_selectedCultureInfo;
        private SimConfiguration m_selectedSim;
        private string m_productName;

        public ObservableCollection<CultureInfo> SupportedCultures { get; set; }
        public ObservableCollection<ProductInfoContainer> PresentProducts { get; set; }
        public ObservableCollection<SimConfiguration> PresentSimulators { get; set; }

        public CultureInfo SelectedCultureInfo {
            get => m_selectedCultureInfo;
            set
            {
                // The first assignment always gets past this check, because the field starts out
                // null.
                if (value.Equals(m_selectedCultureInfo))
                {
                    return;
                }

                m_selectedCultureInfo = value;

                // The UI culture and the language set are switched before listeners are told and
                // before this step's texts are rewritten.
                Thread.CurrentThread.CurrentUICulture = m_selectedCultureInfo;
                m_textProvider.SetLanguageSet();

                OnPropertyChanged(nameof(SelectedCultureInfo));

                if (CultureChanged != null)
                {
                    CultureChanged(m_selectedCultureInfo);
                }

                SetCurrentLanguageStrings(m_productName);
            }
        }

        public SimConfiguration SelectedSim
        {
            get => m_selectedSim;
            set
            {
                if (value.Equals(m_selectedSim))
                {
                    return;
                }

                m_selectedSim = value;
                OnPropertyChanged(nameof(SelectedSim));
            }
        }

        public LanguageSelector(string[] supportedLanguageNames, WpfTextProvider textProvider, string productName)
        {
            m_productName = productName;
            m_textProvider = textProvider;

            SupportedCultures = GetSupportedLanguages(supportedLanguageNames);
            PresentSimulators = GetPresentSimulators();

            InitializeComponent();

            CurrentStep = ProgressStep.LANGUAGE;
            // Assigned after InitializeComponent because the setter writes to this step's text
            // blocks.
            SelectedCultureInfo = GetDefaultCulture();

            // The first detected simulator becomes the default; with none found SelectedSim stays
            // null.
            if (PresentSimulators != null && PresentSimulators.Count > 0)
            {
                SelectedSim = PresentSimulators[0];
            }

            SetCurrentLanguageStrings(productName);

            DataContext = this;
            
        }

        public void SetCurrentLanguageStrings(string productName)
        {
            m_textProvider.SetTexBlockContent(tblSceneryInstallerTitle, @"IDS_LANGSEL_SCENERYINSTALLERTITLE");
            m_textProvider.SetTexBlockContent(tblSelectLanguage, @"IDS_LANGSEL_SELECTLANGUAGE");
            m_textProvider.SetTexBlockContent(tblSelectSimulator, @"IDS_LANGSEL_SELECTSIM");
            m_textProvider.SetTexBlockContent(tblVersionsClashNote, @"IDS_LANGSEL_CLASHNOTE");
            btnNext.Content = m_textProvider.GetString(@"IDS_BTN_NEXT");
            m_textProvider.SetTexBlockContent(tblInfo, @"IDS_LANGSEL_INSTRUCTIONS", productName);
            btnNext.Content = m_textProvider.GetString(@"IDS_BTN_NEXT");
        }

        /// <summary>
        /// Empty names are skipped and the rest keep the order of the input array, which decides
        /// the fallback in GetDefaultCulture.
        /// </summary>
        private ObservableCollection<CultureInfo> GetSupportedLanguages(string[] supportedLanguageNames)
        {
            ObservableCollection<CultureInfo> supportedLanguages = new ObservableCollection<CultureInfo>();

            foreach (string currentName in supportedLanguageNames)
            {
                if (string.IsNullOrEmpty(currentName))
                {
                    continue;
                }

                CultureInfo currentCulture = CultureInfo.GetCultureInfo(currentName);

                if (currentCulture != null)
                {
                    supportedLanguages.Add(currentCulture);
                }
            }

            return supportedLanguages;
        }

        /// <summary>
        /// Returns the supported culture equal to the thread's UI culture, else the first one. The
        /// match is exact: with UI culture en-US and names nb-NO and en, nothing matches and nb-NO
        /// is chosen. An empty list makes SupportedCultures[0] throw.
        /// </summary>
        private CultureInfo GetDefaultCulture()
        {
            foreach (CultureInfo testCulture in SupportedCultures)
            {
                if (testCulture.Equals(Thread.CurrentThread.CurrentUICulture))
                {
                    return testCulture;
                }
            }

            return SupportedCultures[0];
        }

        /// <summary>
        /// Checks FsxConfig, FsxSEConfig, P3dv3Config, P3dv4Config and P3dv5Config in that fixed
        /// order, adding each one that exists and reports IsValid; this order decides which
        /// simulator the constructor preselects.
        /// </summary>
        private ObservableCollection<SimConfiguration> GetPresentSimulators()
        {
            EnvironmentDetection.GetWinVersion();
            var availableProducts = new ObservableCollection<SimConfiguration>();

            SimConfigurationCollection simConfigs = new SimConfigurationCollection();

            if (simConfigs.FsxConfig != null && simConfigs.FsxConfig.IsValid)
            {
                availableProducts.Add(simConfigs.FsxConfig);
            }

            if (simConfigs.FsxSEConfig != null && simConfigs.FsxSEConfig.IsValid)
            {
                availableProducts.Add(simConfigs.FsxSEConfig);
            }

            if (simConfigs.P3dv3Config != null && simConfigs.P3dv3Config.IsValid)
            {
                availableProducts.Add(simConfigs.P3dv3Config);
            }

            if (simConfigs.P3dv4Config != null && simConfigs.P3dv4Config.IsValid)
            {
                availableProducts.Add(simConfigs.P3dv4Config);
            }

            if (simConfigs.P3dv5Config != null && simConfigs.P3dv5Config.IsValid)
            {
                availableProducts.Add(simConfigs.P3dv5Config);
            }

            return availableProducts;
        }
    }
}
