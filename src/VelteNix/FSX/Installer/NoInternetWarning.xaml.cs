using System.Windows;
using System.Windows.Controls;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for NoInternetWarning.xaml
  /// </summary>
  public partial class NoInternetWarning : ProgressStepControl
  {

    /// <summary>
    /// Wizard step shown when the online check cannot run; its only button cancels the setup.
    /// </summary>
    public NoInternetWarning()
    {
      InitializeComponent();
    }
  }
}
