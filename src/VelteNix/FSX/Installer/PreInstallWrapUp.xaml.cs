/*
 * Wizard page shown before installation while downloads run. It subscribes to the WebClient's
 * ProgressChanged and mirrors each value into DownloadProgress. Because the page is its own
 * DataContext, the setters that raise change notifications drive the view. FilesDownloaded also
 * notifies DownloadedPart, the one-based number of the part being fetched.
 */
using System;
using System.Windows;
using DALSARA.Deployment;

namespace VelteNix.FSX.Installer
{
  /// <summary>
  /// Interaction logic for PreInstallWrapUp.xaml
  /// </summary>
  public partial class PreInstallWrapUp : ProgressStepControl
  {

    int _totalFilesCount;
    int _filesDownloaded;
    int _downloadProgress;
    bool _downloadInProgress;
    bool _downloadComplete;
    System.DateTime _downloadStartTime;


    WpfTextProvider _textProvider;
    string _productName;
    WebClient _webClient;


    /// <summary>
    /// Set without a change notification, so bindings are not refreshed if it changes after they
    /// first read it.
    /// </summary>
    public int TotalFilesCount
    {
      get { return _totalFilesCount; }
      set { _totalFilesCount = value; }
    }

    
    public int FilesDownloaded
    {
      get { return _filesDownloaded; }
      set
      {
        // Equal values return early, so a repeated count raises no notifications.
        if (value.Equals(_filesDownloaded))
          return;
        _filesDownloaded = value;
        OnPropertyChanged("FilesDownloaded");
        OnPropertyChanged("DownloadedPart");
      }
    }

    public int DownloadedPart
    {
      get
      {
        // One more than the finished count, e.g. 0 files downloaded shows part 1 and 2 shows part
        // 3.
        return _filesDownloaded + 1;
      }
    }

    
    public int DownloadProgress
    {
      get { return _downloadProgress; }
      set
      {
        if (value.Equals(_downloadProgress))
          return;
        _downloadProgress = value;
        OnPropertyChanged("DownloadProgress");
      }
    }
    
    
    public bool DownloadInProgress
    {
      get { return _downloadInProgress; }
      set
      {
        if (value.Equals(_downloadInProgress))
          return;
        _downloadInProgress = value;
        OnPropertyChanged("DownloadInProgress");
      }
    }

    
    public bool DownloadComplete
    {
      get { return _downloadComplete; }
      set
      {
        if (value.Equals(_downloadComplete))
          return;
        _downloadComplete = value;
        OnPropertyChanged("DownloadComplete");
      }
    }


    public System.DateTime DownloadTimeStart {
      get { return _downloadStartTime; }
      set {} }


    public PreInstallWrapUp(WpfTextProvider textProvider, string productName, WebClient webClient, int totalFilesCount)
    {
      _textProvider = textProvider;
      _productName = productName;
      _webClient = webClient;
      _webClient.ProgressChanged += OnProgressChanged;
      _totalFilesCount = totalFilesCount;
      // Set before InitializeComponent and the DataContext, so bindings see these values on their
      // first read.
      DownloadInProgress = true;
      DownloadComplete = false;
      
      InitializeComponent();
      CurrentStep = ProgressStep.PREINSTALL;
      DataContext = this;
    }


    /// <summary>
    /// Only forwards the value; the DownloadProgress setter skips repeats and notifies the view.
    /// </summary>
    private void OnProgressChanged(object sender, int downloadProgress)
    {
      DownloadProgress = downloadProgress;
    }


    public void SetCurrentLanguageStrings()
    {
      _textProvider.SetTexBlockContent(tblInfoReady, "IDS_PREINSTALL_INFOREADY", _productName);
      _textProvider.SetTexBlockContent(tblInfoWarning, "IDS_PREINSTALL_INFOWARNING");

      btnInstall.Content = _textProvider.GetString("IDS_BTN_INSTALL");
    }
  }
}
