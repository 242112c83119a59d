/*
 * Wizard page for an email address and a serial number. OnEmailOrSerialChanged shows the next
 * button only when the email matches a simple pattern and the serial is not blank.
 * OnEvaluateCredentials asks the shared WebClient to check both and either advances the wizard or
 * shows the wrong-credentials message. The page is its own DataContext, and AuthId and
 * SerialNumber raise change notifications.
 */
using System.Windows;
using System.Windows.Controls;
using VelteNix.CommonConfigurationDocuments;
using DALSARA.Deployment;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for SerialNumberValidator.xaml
  /// </summary>
  public partial class SerialNumberValidator : ProgressStepControl
  {
    string _serial;
    string _authId;
    WpfTextProvider m_textProvider;
    WebClient _webClient;

    public SerialNumberValidator(WpfTextProvider textProvider, WebClient webClient)
    {
      m_textProvider = textProvider;
      _webClient = webClient;

      InitializeComponent();
      CurrentStep = ProgressStep.SERIAL;
      DataContext = this;

      // Make sure that root registry container is instantiated!
      RootRegistryContainer crc = new RootRegistryContainer(true);
    }


    public string AuthId
    {
      get { return _authId; }
      set
      {
        if (value.Equals(_authId))
          return;
        _authId = value;
        OnPropertyChanged("AuthId");
      }
    }

    public string SerialNumber
    {
      get { return _serial; }
      set
      {
        if (value.Equals(_serial))
          return;
        _serial = value;
        OnPropertyChanged("SerialNumber");
      }
    }


    public void SetCurrentLanguageStrings()
    {
      ttpUserId.ToolTip = m_textProvider.GetString("IDS_SERIAL_EMAILADDRESS");
      ttpSerialNumber.ToolTip = m_textProvider.GetString("IDS_SERIAL_SERIALNUMBER");

      btnNext.Content = m_textProvider.GetString("IDS_BTN_NEXT");
      btnBack.Content = m_textProvider.GetString("IDS_BTN_BACK");
      txbWrongCredentialsMessage.Text = m_textProvider.GetString("IDS_SERIAL_WRONGCREDENTIALS");
    }


    private void OnEmailOrSerialChanged(object sender, RoutedEventArgs e)
    {
      txbWrongCredentialsMessage.Visibility = Visibility.Hidden;

      bool email_ok = !string.IsNullOrWhiteSpace(txbUserId.Text) && System.Text.RegularExpressions.Regex.Match(txbUserId.Text, ".+@.+\\..+").Success;
      bool serial_ok = !string.IsNullOrWhiteSpace(txbSerialNumber.Text);

      // Any edit also hides the earlier error message, so a stale rejection never stays visible
      // next to a re-enabled button.
      btnNext.Visibility = email_ok && serial_ok ? Visibility.Visible : Visibility.Hidden;
    }

    private async void OnEvaluateCredentials(object sender, RoutedEventArgs e)
    {
      txbWrongCredentialsMessage.Visibility = Visibility.Hidden;

      // Reads the text boxes directly, not the AuthId and SerialNumber properties.
      if (await _webClient.EvaluateCredentials(txbUserId.Text, txbSerialNumber.Text))
      {
        OnNextClick(sender, e);
      }
      else
      {
        // The button stays hidden until the next edit, since only OnEmailOrSerialChanged shows it
        // again.
        btnNext.Visibility = Visibility.Hidden;
        txbWrongCredentialsMessage.Visibility = Visibility.Visible;
      }
    }


    private bool EvaluateSerial(string serial)
    {
      return true;
    }
  }
}
