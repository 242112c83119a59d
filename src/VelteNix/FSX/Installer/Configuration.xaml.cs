/*
 * Backs the feature selection step of the installer. The control binds to itself and exposes a
 * ProductConfiguration preset to dynamic jetways, HD textures and the DFLT facility customization,
 * plus the selected facility data id. It raises PropertyChanged through the base class whenever
 * either value is replaced. Its labels come from the shared WpfTextProvider.
 */
using System.Collections.ObjectModel;
using System.Windows;
using VelteNix.CommonConfigurationDocuments;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : ProgressStepControl
    {

        private ProductConfiguration m_config;
        private WpfTextProvider m_textProvider;
        private string m_selectedAfcad;

        public ObservableCollection<AfcadType> AvailableAfcads { get; set; }

        public string SelectedAfcad
        {
            get { return m_selectedAfcad; }
            set
            {
                // Equals is called on the new value, so it must not be null; setting the same id
                // again raises no notification.
                if (value.Equals(m_selectedAfcad))
                    return;
                m_selectedAfcad = value;
                OnPropertyChanged("SelectedAfcad");
            }
        }

        public ProductConfiguration Config
        {
            get
            {
                return m_config;
            }

            set
            {
                // Same rule as SelectedAfcad: a non-null value that equals the current one is
                // ignored without notification.
                if (value.Equals(m_config))
                {
                    return;
                }

                m_config = value;
                OnPropertyChanged("Config");
            }
        }

        public Configuration(WpfTextProvider textProvider)
            : base()
        {
            m_textProvider = textProvider;

            InitializeComponent();

            CurrentStep = ProgressStep.CONFIGURATION;

            // The defaults are set on the new object after it is assigned, so no PropertyChanged
            // fires for them, and they are in place before DataContext is set.
            Config = new ProductConfiguration();

            Config.Jetways = UsedJetways.DYNAMIC;
            Config.HDTextures = true;
            Config.AirportFacilityCustomization = "DFLT";

            SetCurrentLanguageStrings();
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        public void SetCurrentLanguageStrings()
        {
            m_textProvider.SetTexBlockContent(tblSelectFeaturesDescription, "IDS_CONFIG_SELECTFEATURESDESCRIPTION");
            chkDynamicJetways.Content = m_textProvider.GetString("IDS_CONFIG_DYNAMICJETWAYS");
            chkUserGH.Content = m_textProvider.GetString("IDS_CONFIG_USERGH");
            chkAiGH.Content = m_textProvider.GetString("IDS_CONFIG_AIGH");
            chkHDTextures.Content = m_textProvider.GetString("IDS_CONFIG_HDTEXTURES");
            tblAfcad.Text = m_textProvider.GetString("IDS_CONFIG_SELECTAFDATA");

            btnNext.Content = m_textProvider.GetString("IDS_BTN_NEXT");
            btnBack.Content = m_textProvider.GetString("IDS_BTN_BACK");
        }
    }

    /// <summary>
    /// Holds the id and display text for one entry of AvailableAfcads.
    /// </summary>
    public class AfcadType
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public AfcadType(string id, string displayName)
        {
            this.Id = id;
            this.DisplayName = displayName;
        }
    }
}
