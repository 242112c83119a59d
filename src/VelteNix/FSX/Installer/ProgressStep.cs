/*
 * Names the installer's steps, from language selection through installation, uninstallation or
 * applying changes, to finished.
 */
namespace VelteNix.FSX.Installer
{
    public enum ProgressStep
    {
        LANGUAGE,
        PREREQUISITIES,
        DISCLAIMER,
        SERIAL,
        PRODUCT,
        FOLDER,
        UPGRADEINFO,
        CONFIGURATION,
        PREINSTALL,
        INSTALLATION,
        UNINSTALLATION,
        APPLYCHANGES,
        FINISHED
    }
}
