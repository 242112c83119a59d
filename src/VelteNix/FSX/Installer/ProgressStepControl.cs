/*
 * Base for the installer's step controls. It carries the step a control represents and forwards
 * log lines and Next, Previous and Cancel presses to whoever subscribed to its events. It also
 * implements property change notification for data binding.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace VelteNix.FSX.Installer
{
    public class ProgressStepControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by each derived constructor to identify which step the control shows.
        /// </summary>
        public ProgressStep CurrentStep;

        public event ButtonPressedEvent ButtonPressed;

        public event LoggingRequestedEvent LoggingRequested;

        #region PROTECTED METHODS

        /// <summary>
        /// Each raise method checks for subscribers first, so with no handler attached a log line
        /// or button press is simply dropped.
        /// </summary>
        protected void WriteToLog(string line)
        {
            if (LoggingRequested != null)
            {
                LoggingRequested(line);
            }
        }

        protected void OnNextClick(object sender, RoutedEventArgs e)
        {
            if(ButtonPressed != null)
            {
                ButtonPressed(ButtonType.NEXT);
            }
        }

        protected void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(ButtonType.PREVIOUS);
            }
        }

        protected void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(ButtonType.CANCEL);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if(this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
