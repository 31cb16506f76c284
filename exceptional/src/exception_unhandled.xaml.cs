/*
 * Crash dialog opened by handlers after an unhandled exception. Its End button closes the dialog
 * so that handlers can go on to restart or kill the process. Holding left Shift turns the restart
 * off, and the links open the detail window or the support ticket page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace exceptional
{
	/// <summary>
	/// Interaction logic for exception_unhandled.xaml
	/// </summary>

	public partial class exception_unhandled : Window
	{
		public exception_unhandled()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Shows the attachment reminder first, then passes the link's URI to the shell so the
		/// default browser opens it.
		/// </summary>
		private void hTicket_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
				
			MessageBox.Show("Please remember to attach the crash.zip file, found on the desktop, to your support ticket, thanks!" + Environment.NewLine,
					"Reminder!", 
					MessageBoxButton.OK, MessageBoxImage.Asterisk, 
					MessageBoxResult.OK
				);
			Process.Start(new ProcessStartInfo(hTicket.NavigateUri.ToString()));		
		}

		private void btnEnd_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
		{
			new moreinfo().ShowDialog();
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Holding left Shift clears the shared restart flag and relabels the button. Releasing
			// Shift sets the flag back to true, whatever the configured value was.
			if (e.Key == Key.LeftShift)
			{
				handlers._bRestart = false;
				btnEnd.Content = "Quit";
			}
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.LeftShift)
			{
				handlers._bRestart = true;
				btnEnd.Content = "Restart";
			}
		}
	}
}
