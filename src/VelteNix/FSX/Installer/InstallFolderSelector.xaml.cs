/*
 * Drives the folder step of the installer: it proposes a default install folder for the chosen
 * simulator, lets the user browse for or type another one, and keeps the Next button and the
 * free-space text in step with that choice. SceneryFolderPath holds the full path, while
 * DisplayStartFolderPath is what the text box shows and may be shortened when the full path is too
 * wide. Browse results and typed edits both end up in SceneryFolderPath, and _pathInsertedByCode
 * lets the text-changed handler tell them apart. Each change ends in UpdateAvailableSize, which
 * checks the drive of the text box's path against the required space.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;
using DALSARA.Deployment.SimConfigurations;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaksjonslogikk for InstallFolderSelector.xaml
    /// </summary>
    public partial class InstallFolderSelector : ProgressStepControl
    {
        /// <summary>
        /// Compared directly with the megabytes that GetAvailableDiskSpace returns, in
        /// UpdateAvailableSize.
        /// </summary>
        private int m_requiredDiskSpace;

        private string _displayStartFolder;
        private string _startFolder;
        private string _productName;
        private WpfTextProvider _textProvider;
        /// <summary>
        /// Set after a browse result is written, so the following focused text change is skipped
        /// instead of being taken as typing; OnFolderTextChanged clears it in every early return.
        /// </summary>
        private bool _pathInsertedByCode = false;

        public bool PathManuallyEdited { get; set; }
        /// <summary>
        /// Set from outside this class; OnFolderTextChanged ignores every text change while it is
        /// false.
        /// </summary>
        public bool FolderSelectorHasFocus { get; set; }

        public string SceneryFolderPath
        {
            get => _startFolder;
            set
            {
                if (value.Equals(_startFolder))
                {
                    return;
                }

                _startFolder = value;
                OnPropertyChanged(nameof(SceneryFolderPath));
            }
        }

        public string DisplayStartFolderPath
        {
            get => _displayStartFolder;
            set
            {
                if (value.Equals(_displayStartFolder))
                {
                    return;
                }

                _displayStartFolder = value;
                OnPropertyChanged(nameof(DisplayStartFolderPath));
            }
        }

        public bool FoldersMatch { get; set; } = false;

        public InstallFolderSelector(WpfTextProvider textProvider, int requiredDiskSpace, SimConfiguration simConfig, string productName)
        {
            _productName = productName;
            _textProvider = textProvider;
            m_requiredDiskSpace = requiredDiskSpace;
            InitializeComponent();
            CurrentStep = ProgressStep.FOLDER;
            // Runs after InitializeComponent because it measures and reads txbDalsaraFolder,
            // which is null before that.
            SetNewsimPath(simConfig);
            DataContext = this;
        }

        public void SetNewsimPath(SimConfiguration simConfig)
        {
            // The default depends on the simulator and product name, so calling this again with
            // another simulator replaces any path the user chose.
            var defaultSceneryFolder = ContentInstallation.GetDeafultSceneryFolder(simConfig, _productName);
            SceneryFolderPath = defaultSceneryFolder;
            // A path wider than txbDalsaraFolder is shown in the form GetShrinkedPath returns,
            // while SceneryFolderPath keeps the full path.
            DisplayStartFolderPath = WpfTextProvider.IsContentBiggerThanTextBox(SceneryFolderPath, txbDalsaraFolder) ? WpfTextProvider.GetShrinkedPath(SceneryFolderPath) : SceneryFolderPath;

            UpdateAvailableSize();
        }

        /// <summary>
        /// Rebuilds the space text through UpdateAvailableSize too, because it carries numbers as
        /// well as words.
        /// </summary>
        public void SetCurrentLanguageStrings()
        {
            _textProvider.SetTexBlockContent(tblFolderToInstall, @"IDS_FOLDER_FOLDERTOINSTALL", _productName);
            _textProvider.SetTexBlockContent(tblSizeRequired, @"IDS_FOLDER_SIZEREQUIRED", m_requiredDiskSpace);
            btnNext.Content = _textProvider.GetString(@"IDS_BTN_NEXT");
            btnBack.Content = _textProvider.GetString(@"IDS_BTN_BACK");
            UpdateAvailableSize();
        }

        private void OnBrowseFolderClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderThingy = new System.Windows.Forms.FolderBrowserDialog();
            bool startFolderExists = !string.IsNullOrEmpty(SceneryFolderPath);
            System.IO.DirectoryInfo startFolderInfo = null;

            if (startFolderExists)
                startFolderInfo = new System.IO.DirectoryInfo(SceneryFolderPath);

            // Both branches start the dialog at My Computer; the current path is preselected only
            // when that folder already exists on disk.
            if (startFolderInfo != null && startFolderInfo.Exists)
            {
                folderThingy.RootFolder = Environment.SpecialFolder.MyComputer;
                folderThingy.SelectedPath = startFolderInfo.FullName;
            }
            else
                folderThingy.RootFolder = Environment.SpecialFolder.MyComputer;

            if (folderThingy.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The product name is always appended, so the dialog picks a parent: choosing D:\Sims
            // for product Foo gives D:\Sims\Foo.
            string newSelection = System.IO.Path.Combine(folderThingy.SelectedPath, _productName);

            if (newSelection.Equals(SceneryFolderPath))
            {
                return;
            }

            SceneryFolderPath = newSelection;

            // Marks the coming text-box change as made by code, so OnFolderTextChanged does not
            // copy it back into SceneryFolderPath.
            _pathInsertedByCode = true;

            DisplayStartFolderPath = WpfTextProvider.IsContentBiggerThanTextBox(SceneryFolderPath, txbDalsaraFolder) ? WpfTextProvider.GetShrinkedPath(SceneryFolderPath) : SceneryFolderPath;

            UpdateAvailableSize();
            // The selected folder is a valid path, whatever was typed before.
            btnNext.Visibility = Visibility.Visible;

            PathManuallyEdited = false;
        }

        private void OnFolderGotFocus(object sender, RoutedEventArgs e)
        {
            // Swaps in the full path while editing, so typing starts from the real path rather
            // than the shortened one.
            DisplayStartFolderPath = SceneryFolderPath;
        }


        private void OnFolderTextChanged(object sender, RoutedEventArgs e)
        {
            // Binding updates arrive while the box lacks focus; only edits made with focus count
            // as typed input. A browse result that arrives then is done with, too.
            if (!FolderSelectorHasFocus)
            {
                _pathInsertedByCode = false;
                return;
            }

            // The text is changed by code when the forms selector is closed
            // after a folder is selected. We must ignore those changes and
            // reset the flag for future handling
            if (_pathInsertedByCode)
            {
                _pathInsertedByCode = false;
                return;
            }

            // Typed text becomes the install path as it stands, without the product name that
            // browsing appends.
            SceneryFolderPath = txbDalsaraFolder.Text;
            PathManuallyEdited = true;
            CheckPathValid();
        }

        /// <summary>
        /// Next is hidden first and shown only for a valid path; free space is refreshed only then,
        /// so an invalid path keeps the earlier space text.
        /// </summary>
        private void CheckPathValid()
        {
            btnNext.Visibility = Visibility.Hidden;

            if (IsPathValid(txbDalsaraFolder.Text))
            {
                btnNext.Visibility = Visibility.Visible;
                // The typed path may be on another drive.
                UpdateAvailableSize();
            }
        }

        /// <summary>
        /// Valid means rooted and already in the form GetFullPath returns. Examples: Games\X is not
        /// rooted; C:\Games\..\X becomes C:\X and differs; \Games is rooted but gains a drive
        /// letter and differs. Input that GetFullPath throws on gives false.
        /// </summary>
        private bool IsPathValid(string path)
        {
            if (!Path.IsPathRooted(path))
            {
               return false;
            }

            try
            {
                string fullPath = Path.GetFullPath(path);
                return (fullPath == path);
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Uses only the root of the text box's path, so C:\Games\X is checked as C:\. Next is
        /// enabled only when available space is strictly greater than required, so an equal amount
        /// counts as too little.
        /// </summary>
        private void UpdateAvailableSize()
        {
            // An empty box clears the space text and leaves the state of Next unchanged.
            if (string.IsNullOrEmpty(txbDalsaraFolder.Text))
            {
                tblSizeAvailable.Text = "";
                return;
            }

            int avilSpaceMb = ContentInstallation.GetAvailableDiskSpace(Path.GetPathRoot(txbDalsaraFolder.Text));

            if (avilSpaceMb == -1)
            {
                _textProvider.SetTexBlockContent(tblSizeAvailable, @"IDS_FOLDER_SELECTEDDISKNOTAVAILABLE");
                btnNext.IsEnabled = false;
                return;
            }

            if (avilSpaceMb> m_requiredDiskSpace)
            {
                
                _textProvider.SetTexBlockContent(tblSizeAvailable, @"IDS_FOLDER_ENOUGHSPACE", avilSpaceMb, Environment.NewLine);
                btnNext.IsEnabled = !string.IsNullOrEmpty(txbDalsaraFolder.Text);
            }
            else
            {
                _textProvider.SetTexBlockContent(tblSizeAvailable, @"IDS_FOLDER_NOTENOUGHSPACE", avilSpaceMb, Environment.NewLine);
                btnNext.IsEnabled = false;
            }
        }

        

    }
}
