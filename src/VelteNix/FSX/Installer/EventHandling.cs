/*
 * Delegates for installer log lines, navigation button presses and language changes, plus the
 * three navigation buttons.
 */
using System.Globalization;


namespace VelteNix.FSX.Installer
{
    public delegate void LoggingRequestedEvent(string line);

    public delegate void ButtonPressedEvent(ButtonType button);

    public delegate void CultureChangedEvent(CultureInfo cultureInfo);

    public enum ButtonType
    {
        PREVIOUS,
        NEXT,
        CANCEL
    }
}
