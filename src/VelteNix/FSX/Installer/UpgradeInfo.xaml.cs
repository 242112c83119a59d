/*
 * Wizard page where the user confirms or changes the binaries folder. The constructor starts from
 * the folder derived from the simulator configuration, and OnBrowseFolderClick lets a folder
 * dialog replace it. StartFolder holds the full path and DisplayStartFolder the text shown,
 * shortened when the full path is wider than the text box. Both setters raise change notifications
 * for the bindings on this page.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using VelteNix.CommonConfigurationDocuments;
using DALSARA.Deployment;
using DALSARA.Deployment.SimConfigurations;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for UpgradeInfo.xaml
  /// </summary>
  public partial class UpgradeInfo : ProgressStepControl
  {
    int m_requiredDiskSpace;

    public string StartFolder
    {
      get { return m_startFolder; }
      set
      {
        if (value.Equals(m_startFolder))
          return;
        m_startFolder = value;
        OnPropertyChanged("StartFolder");
      }
    }

    public string DisplayStartFolder
    {
      get { return m_displayStartFolder; }
      set
      {
        if (value.Equals(m_displayStartFolder))
          return;
        m_displayStartFolder = value;
        OnPropertyChanged("DisplayStartFolder");
      }
    }

    string m_displayStartFolder;
    string m_startFolder;
    string m_productName;
    public bool FoldersMatch { get; set; }

    public UpgradeInfo(SimConfiguration simConfig, string productName)
    {
      m_productName = productName;
      InitializeComponent();
      CurrentStep = ProgressStep.UPGRADEINFO;

      StartFolder = ContentInstallation.GetDalsaraBinariesFolder(simConfig);
      // Must follow InitializeComponent, because the width check measures txbDalsaraFolder.
      DisplayStartFolder = WpfTextProvider.IsContentBiggerThanTextBox(StartFolder, txbDalsaraFolder) ? WpfTextProvider.GetShrinkedPath(StartFolder) : StartFolder;
      DataContext = this;
    }

    private void OnBrowseFolderClick(object sender, RoutedEventArgs e)
    {
      FolderBrowserDialog folderDlg = new FolderBrowserDialog();
      

      // If start folder not empty, set it as default
      bool folderSet = !string.IsNullOrEmpty(StartFolder);
      DirectoryInfo di = null;

      if (folderSet)
        di = new DirectoryInfo(StartFolder);

      // A folder that does not exist on disk opens the dialog at the computer root with nothing
      // preselected.
      if (di != null && di.Exists)
      {
        folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;
        folderDlg.SelectedPath = di.FullName;
      }
      else
      {
        folderDlg.RootFolder = Environment.SpecialFolder.MyComputer;
      }

      // A cancelled dialog keeps the folder as it is.
      if (folderDlg.ShowDialog() != DialogResult.OK)
        return;

      // Check if same folder chosen
      if (folderDlg.SelectedPath.Equals(StartFolder))
        return;

      // New folder selected
      StartFolder = folderDlg.SelectedPath;
      // Same shortening rule as in the constructor, so the shown text always follows the current
      // StartFolder.
      DisplayStartFolder = WpfTextProvider.IsContentBiggerThanTextBox(StartFolder, txbDalsaraFolder) ? WpfTextProvider.GetShrinkedPath(StartFolder) : StartFolder;
    }
  }
}
