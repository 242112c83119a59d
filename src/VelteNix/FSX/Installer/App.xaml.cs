/*
 * Starts the installer: after base startup it probes the product registry container for the
 * product, treats a SecurityException as missing administrator rights and exits with code 1, and
 * otherwise opens MainWindow, whose closing ends the application.
 */
using System.Security.Principal;
using System.Windows;
using VelteNix.CommonConfigurationDocuments;
using System.Security;

namespace VelteNix.FSX.Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The entry point.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            App.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            try
            {
                // The call is made only for its possible SecurityException; its result is not
                // kept.
                ProductRegistryContainer.GetProductRegistryContainer("Mega Airport Prague");
            }
            catch (SecurityException)
            {
                MessageBox.Show("Run the Mega Airport Prague installer as an Administrator, please.", "Run As Administrator", MessageBoxButton.OK, MessageBoxImage.Hand);
                this.Shutdown(1);
                return;
            }
            App.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow wnd = new MainWindow();
            wnd.Show();
        }
    }
}
