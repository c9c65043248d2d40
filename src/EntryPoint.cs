/*
 * Starts the WPF application. It reads an optional file path and a -nosplash switch from the
 * arguments, shows a splash screen for about two seconds while startup continues, and then runs
 * DatabaseNoteTakerApp. The static constructor hooks assembly resolution so that a dependency
 * missing from disk can be loaded from a resource embedded in the executable.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DatabaseNoteTaker
{
	public class EntryPoint
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string fileToLoad = null;
			// The last argument is the file when it is non-empty and doesn't start with '-'. For
			// example, 'app -nosplash notes' loads notes, while 'app -nosplash' loads nothing.
			if (args.Length > 0 && args[args.Length - 1].Length > 0 && args[args.Length - 1][0] != '-')
				fileToLoad = args[args.Length - 1];

			bool useSplash = !args.Any(x => String.Equals("-nosplash", x, StringComparison.OrdinalIgnoreCase));
		    if (useSplash)
		    {
		        var splashScreen = new SplashScreen("Images/SplashScreen.png");
		        splashScreen.Show(autoClose: false, topMost: true);
		        // Pumping until Loaded priority lets the splash window render before the app is
		        // built. The timer then fades it out over half a second once app.Run is pumping
		        // the dispatcher.
		        PumpDispatcherUntilPriority(DispatcherPriority.Loaded);
		        var splashTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(2.0)};
		        splashTimer.Tick += (s, e) =>
		        {
		            splashTimer.Stop();
		            splashScreen.Close(TimeSpan.FromSeconds(0.5));
		        };
		        splashTimer.Start();
		    }

            var app = new DatabaseNoteTakerApp(fileToLoad);
            app.Run();
		}


		private static void PumpDispatcherUntilPriority(DispatcherPriority dispatcherPriority)
		{
	    	var dispatcherFrame = new DispatcherFrame();
	    	Dispatcher.CurrentDispatcher.BeginInvoke(new System.Threading.ThreadStart(() => dispatcherFrame.Continue = false), dispatcherPriority);
	    	Dispatcher.PushFrame(dispatcherFrame);
		}


        static EntryPoint()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>
        /// Only names containing the embedded library's name are handled. The first resource ending
        /// in that DLL name is read fully and loaded from bytes. If no resource matches, a message
        /// is shown and null is returned, so the load fails normally.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //Called when referenced assembly could not be resolved
            if (args.Name.Contains("LogicNP.CryptoLicensing"))
                {
                foreach (var res in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                    {
                    if (res.EndsWith("LogicNP.CryptoLicensing.dll"))
                        {
                        System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(res);
                        byte[] assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        return Assembly.Load(assemblyData);
                        }
                    }
                MessageBox.Show("Unable to resolve assembly");
                }
            return null;
        }
	}
}
