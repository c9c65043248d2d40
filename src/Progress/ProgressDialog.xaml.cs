using System;
using System.Threading;
using System.Windows;

namespace DatabaseNoteTaker.Progress
{
	/// <summary>
	/// A small modal window that runs an operation on a background thread while the UI thread
	/// keeps running its dispatcher, and closes when the operation ends.
	/// </summary>
	public partial class ProgressDialog : Window
	{
		private readonly Action operation;
		private bool closed;

		private ProgressDialog(string label, Action operation, ProgressDialogSettings settings)
		{
			InitializeComponent();
			this.operation = operation;
			theLabel.Content = label;
			cancelButton.Visibility = settings.ShowCancelButton ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Returns when the operation has ended, or at once on Cancel, which leaves the operation
		/// to finish on its own.
		/// </summary>
		public static void Execute(Window owner, string label, Action operation, ProgressDialogSettings settings = null)
		{
			ProgressDialog dlg = new ProgressDialog(label, operation, settings ?? new ProgressDialogSettings());
			dlg.Owner = owner;
			dlg.ShowDialog();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Thread worker = new Thread(() =>
				{
				try
					{
					operation();
					}
				catch (Exception ex)
					{
					MessageBox.Show(ex.Message);
					}
				Dispatcher.BeginInvoke(new Action(() => { if (!closed) Close(); }));
				});
			worker.IsBackground = true;
			worker.Start();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			closed = true;
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
