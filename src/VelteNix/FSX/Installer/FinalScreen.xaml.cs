/*
 * Final wizard page: SetCurrentLanguageStrings fills two texts (the first with the product name),
 * the close button and a checkbox, and the caller reads that checkbox through RunMaintenanceTool.
 * SetInstallationFailed swaps in the failure text and empties the second text, so it has to run
 * after SetCurrentLanguageStrings, which would otherwise restore the success text.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for FinalScreen.xaml
  /// </summary>
  public partial class FinalScreen : ProgressStepControl
  {
    /// <summary>
    /// IsChecked is a nullable bool; comparing it with true turns both unchecked and indeterminate
    /// into false.
    /// </summary>
    public bool RunMaintenanceTool { get { return chkRunMaintenanceTool.IsChecked == true; } }

    WpfTextProvider m_textProvider;
    string m_productName;
        

    public FinalScreen(WpfTextProvider textProvider, string productName)
    {
      m_textProvider = textProvider;
      m_productName = productName;
      InitializeComponent();
      CurrentStep = ProgressStep.FINISHED;
    }


    public void SetCurrentLanguageStrings()
    {
      m_textProvider.SetTexBlockContent(tblFinalInfo01, "IDS_FINAL_INFO01", m_productName);
      m_textProvider.SetTexBlockContent(tblFinalInfo02, "IDS_FINAL_INFO02");
      m_textProvider.SetCheckBoxContent(chkRunMaintenanceTool, "IDS_RUN_MAINTENANCE_TOOL");

      btnClose.Content = m_textProvider.GetString("IDS_BTN_CLOSE");
    }


    public void SetInstallationFailed()
    {
      m_textProvider.SetTexBlockContent(tblFinalInfo01, "IDS_FINAL_INFO01_FAIL", m_productName);
      m_textProvider.SetTexBlockContent(tblFinalInfo02, "");
    }

  }
}
