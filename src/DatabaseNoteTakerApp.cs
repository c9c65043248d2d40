using System.Windows;

namespace DatabaseNoteTaker
{
	/// <summary>
	/// The program's Application: on start-up it opens the main window, and closing that window
	/// ends the program.
	/// </summary>
	public class DatabaseNoteTakerApp : Application
	{
		private readonly string fileToLoad;

		public DatabaseNoteTakerApp(string fileToLoad)
		{
			this.fileToLoad = fileToLoad;
			ShutdownMode = ShutdownMode.OnMainWindowClose;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			MainWindow = new MainWindow(fileToLoad);
			MainWindow.Show();
		}
	}
}
