/*
 * Installer step that shows a disclaimer. It keeps the given text provider and fills its controls
 * from string keys when language strings are set.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelteNix.FSX.Installer
{
    public partial class Disclaimer : ProgressStepControl
    {
        WpfTextProvider m_textProvider;

        public Disclaimer(WpfTextProvider textProvider)
        {
            m_textProvider = textProvider;
            // This must run before SetCurrentLanguageStrings, because it creates the named
            // controls that method fills.
            InitializeComponent();

            CurrentStep = ProgressStep.DISCLAIMER;
        }

        public void SetCurrentLanguageStrings()
        {
            m_textProvider.SetTexBlockContent(tblDisclaimer, "IDS_DISCLAIMER");

            chkAcceptDisclaimer.Content = m_textProvider.GetString("IDS_DISCLAIMERACCEPT");

            btnNext.Content = m_textProvider.GetString("IDS_BTN_NEXT");
            btnBack.Content = m_textProvider.GetString("IDS_BTN_BACK");
        }
    }
}
