/*
 * Window that shows the full diagnostic text built by handlers, titled with the exception type,
 * and lets the user save that same text to a chosen .txt file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Forms;

namespace exceptional
{
	/// <summary>
	/// Interaction logic for moreinfo.xaml
	/// </summary>

	public partial class moreinfo : Window
	{
		public moreinfo()
		{
			this.InitializeComponent();  
			this.Window.Title = String.Format("Extended Diagnostic Information for exception: {0}", handlers._strExceptionType);
			this.txtDiag.Text = handlers._strException;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sDialog = new SaveFileDialog();
			sDialog.DefaultExt = ".txt";
			sDialog.Filter = "Plain Text Files|*.txt";
			sDialog.InitialDirectory = "c:\\";
			sDialog.Title = "Save Exception Info...";
			if (sDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Writes handlers._strException as it stands, so the saved file matches the text
				// box; a cancelled dialog writes nothing.
				System.IO.File.WriteAllText(sDialog.FileName, handlers._strException);
			}			
		}

	}
}
