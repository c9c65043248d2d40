/*
 * The application's main WPF window keeps one shared user session in static fields and routes menu
 * commands, dialogs and background jobs through it. The constructor creates that session, wires up
 * search, and may load a startup file or the first recent project. Most commands that replace,
 * save or publish the project first flush the object editor and ask before discarding unsaved
 * changes. A successful load is followed by RememberProject and a rebuild of the recent-projects
 * menu. UpdateMainWindow is the common refresh point: it redraws the tree, filter button styling,
 * title and panel visibility from the session state.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DatabaseNoteTaker.Dialogs;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;
using DatabaseNoteTaker.Controls;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DatabaseNoteTaker.Panels;
using DatabaseNoteTaker.Progress;
using MarkdownSharp;


namespace DatabaseNoteTaker {
	public partial class MainWindow : Window {

		/// <summary>
		/// Shared by all code through MainWindow.Session; only the first window's constructor
		/// creates it, so later windows reuse the same project and settings.
		/// </summary>
		internal static UserSession Session = null;
		/// <summary>
		/// Points at the most recently constructed window; SearchTextChangeHandler refreshes
		/// through it rather than through this.
		/// </summary>
		internal static MainWindow theMainWindow = null;
		/// <summary>
		/// Pairs of description and pattern separated by '|', giving three choices in the open and
		/// save dialogs, with the first pair as the default.
		/// </summary>
		private static string DatabaseProjectDialogFilenameFilter = "Database Note Taker files (*.dbnt)|*.dbnt|XML (*.xml)|*.xml|All(*.*)|*";
		
		#region Initialization

        /// <summary>
        /// openFileOnStartup may be null, in which case the first recent project is used when the
        /// ReloadLast setting is on and the list is not empty.
        /// </summary>
        public MainWindow(String openFileOnStartup) {
            this.InitializeComponent();

            //
            // Hide splitter running down the middle (until we have a properties panel)
            //
            this.theSplitter.Opacity = 0;

            // The search control passes its new text to SearchTextChangeHandler, which stores it
            // in the session filter.
            this.theSearch.SearchTextChangeHandler += this.SearchTextChangeHandler;

            // The filter control stays hidden until the filter button calls Show on it.
            theFilterControl.Visibility = Visibility.Hidden;

			// A second window shows a warning and keeps the existing session, including its loaded
			// settings and project.
			if(Session != null)
				MessageBox.Show("Session already set - Mutliple MainWindows opened");
			else {
				Session = new UserSession();
				Session.Settings = new UserSettings(loadSavedSettings: true);
			}

			theMainWindow = this;
			this.theTreeView.theMainWindow = this;
			
			// The recent menu and the window state are built before any load, so they are valid
			// even if the startup load fails.
			this.ResetRecentProjectsMenu();
			this.UpdateMainWindow();

			//
			// If no startup file was specified, lets try to use the last loaded one from the settings file
			//

			if(openFileOnStartup == null) {
				if(Session.Settings.ReloadLast && Session.Settings.RecentProjects.Count > 0) {
					// Index 0 of the recent list is the file reopened here.
					openFileOnStartup = Session.Settings.RecentProjects[0];
				}
			}

			if(openFileOnStartup != null) {
				// Inner catch: a failed Load shows the message, refreshes and returns, leaving
				// Session.Project as the new empty DatabaseProject rather than null. Middle catch:
				// failure outside Load sets Project to null. Outer catch: covers a failing
				// UpdateMainWindow.
				try {
					try {
						Session.Project = new DatabaseProject();
						try {
							Session.Project.Load(openFileOnStartup);
							// The path is recorded only after Load succeeds, so a file that fails
							// to load is not added to the recent list.
							Session.RememberProject(openFileOnStartup);
							ResetRecentProjectsMenu();
						} catch(Exception ex) {
							MessageBox.Show(ex.Message);
							UpdateMainWindow();
							return;
						}
					} catch(Exception e) {
						MessageBox.Show("Problem loading project (" + e.Message + ")");
						Session.Project = null;
					}
                    UpdateMainWindow();
                } catch(Exception e) {
                    MessageBox.Show(e.Message);
                }
            }
        }

		internal void SearchTextChangeHandler(String text) {
			// The refresh that follows applies the new search text to the tree and updates the
			// filter button styling.
			Session.FilterSettings.SearchFilter = text;
			
			theMainWindow.UpdateMainWindow();
		}
		
		#endregion

		#region Update UI

        internal void UpdateMainWindow() {
			// The wait cursor is shown while the tree is rebuilt and is reset to the arrow at the
			// end.
			this.Cursor = Cursors.Wait;

            this.theTreeView.UpdateTreeView();
			
			// We keep this button so obvious, but indicate the current status of the filter via other visual clues
			// This keeps us from having a redundant way to turn off the filter
			if(Session.FilterSettings.IsFilterApplied()) {
				// An applied filter is shown by a white-to-cream gradient at 90 degrees and an
				// orange border; with no filter both brushes are transparent.
				this.filterButtonBorder.Background = new LinearGradientBrush(Color.FromRgb(255, 255, 255), Color.FromRgb(255, 250, 235), 90);
				this.filterButtonBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(255, 195, 107));
			} else {
				this.filterButtonBorder.Background = Brushes.Transparent;
				this.filterButtonBorder.BorderBrush = Brushes.Transparent;
			}

			// With no project or no model, the editor is collapsed and the tree and name boxes are
			// hidden; Hidden keeps their layout space while Collapsed gives it up.
			if(Session.Project == null || Session.Project.Model == null) {
				this.theObjectEditor.Visibility = Visibility.Collapsed;
				this.treeViewBox.Visibility = Visibility.Hidden;
				this.databaseNameBox.Visibility = Visibility.Hidden;

				this.Title = "Database Note Taker";
			} else {
				this.Title = Session.Project.Model.Name + " - Database Note Taker";
                this.treeViewBox.Visibility = Visibility.Visible;
				this.databaseNameBox.Visibility = Visibility.Visible;

				// The editor is shown only when the selected tree item carries a Tag, so items
				// without one leave the editor collapsed; the cast expects every tree item to be a
				// TreeViewItem.
				if(this.theTreeView.theTreeView.SelectedItem != null && ((TreeViewItem)this.theTreeView.theTreeView.SelectedItem).Tag != null) {
					this.theObjectEditor.Visibility = Visibility.Visible;
				}
				else {
					this.theObjectEditor.Visibility = Visibility.Collapsed;
				}
			}
			
			this.Cursor = Cursors.Arrow;
        }

		#endregion

		#region Menu handlers
		
		private void MenuItem_Exit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

		private void ViewMenu_Explorer_Click(object sender, RoutedEventArgs e) {
		}
		private void ViewMenu_ToDo_Click(object sender, RoutedEventArgs e) {
			
		}

		private void ToolsMenu_Settings(object sender, RoutedEventArgs e) {
			UserSettingsDialog dlg = new UserSettingsDialog(Session.Settings);
			dlg.ShowDialog();
		}
		private void ToolsMenu_Feedback(object sender, RoutedEventArgs e) {
			
		}

		private void ToolsMenu_About(object sender, RoutedEventArgs e) {
			Dialogs.About dlg = new Dialogs.About();
			dlg.ShowDialog();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Pending edits are written to the model first, so HasChanges reflects them before the
			// unsaved-changes prompt.
			this.theObjectEditor.stopEditingAndUpdateModel();

			if(Session.Project != null && Session.Project.HasChanges) {
				if(MessageBox.Show("You have unsaved changes. They will be lost if you exit without saving.\r\n\r\nAre you sure you want to exit?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					// Answering No cancels the close and keeps the window open.
					e.Cancel = true;
				}
			}
		}


		#region Open/Save
		
		private void OpenCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Open is always available, even with no project loaded.
			e.CanExecute = true;
		}

		private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e) {

			this.theObjectEditor.stopEditingAndUpdateModel();

			if(Session.Project != null && Session.Project.HasChanges) {
				if(MessageBox.Show("You have unsaved changes. They will be lost if you open another project.\r\n\r\nAre you sure you want to open another project?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
			}

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = DatabaseProjectDialogFilenameFilter;

			if(dlg.ShowDialog() == true) {
				// A fresh project replaces the old one before Load; if Load throws, the empty
				// project remains as Session.Project.
				Session.Project = new DatabaseProject();
				try {
					Session.Project.Load(dlg.FileName);
				} catch (Exception excep) {
					MessageBox.Show(excep.Message);
					UpdateMainWindow();
					return;
				}

				UpdateMainWindow();
				// The recent list records the project's own Filename after loading, not the
				// dialog's text.
				Session.RememberProject(Session.Project.Filename);
				ResetRecentProjectsMenu();
			}
		}

		private void NewCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = true;
		}

		private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if(Session.Project != null && Session.Project.HasChanges) {
				if(MessageBox.Show("You have unsaved changes. They will be lost if you create a new project.\r\n\r\nAre you sure you want to create a new project?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
			}

			// Only when the new-project dialog is confirmed: the properties dialog opens on tab 1
			// and, after OK, offers to import objects.
			if(NewProject(true)) {
				this.ShowProjectProperties(1, true); // The 1 is for database setup tab, second parm is for refresh
												  // database to load objects
			}
		}

		/// <summary>
		/// Creates new (empty) project and optionally updates UI
		/// </summary>
		private bool NewProject(bool updateInterface) {
			DatabaseNoteTaker.Dialogs.NewProjectDialog dlg = new Dialogs.NewProjectDialog();

			if(dlg.ShowDialog() == true) {
				Session.Project = new DatabaseProject();
				Session.Project.Model.Name = dlg.modelName.Text;
				// The connector is built from the dialog's selected value converted to a string; a
				// null selection becomes an empty string here.
				Session.Project.Connector = DatabaseNoteTaker.Connect.ConnectorUtils.NewConnectorFromType(Convert.ToString(dlg.connectorType.SelectedValue));

				if(updateInterface) {
					this.UpdateMainWindow();
				}

				return true;
			}

			return false;
		}

		private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Save, Save As, Close, Properties and Publish are enabled only while a project is
			// loaded.
			e.CanExecute = (Session.Project != null);
		}

		private void SaveAsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (Session.Project != null);
		}

		private void SaveAsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if(Session.Project == null)
				return;

			this.theObjectEditor.stopEditingAndUpdateModel();

			this.DoSaveDialog();
		}

		private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if(Session.Project == null)
				return;

			this.theObjectEditor.stopEditingAndUpdateModel();

			// If there is no filename associated with the dataModel, need to get one with SaveAs 
			if(Session.Project.Filename != String.Empty) {
				// Check to see if file has changed since it was read:
				if(Session.Project.HasFileChanged()) {
					// HasFileChanged compares the file's modified time with the last open or save;
					// answering No skips the save entirely.
					if(MessageBox.Show("The file has a more recent modified time than when you last opened or saved it. It may have been modified by someone else.\r\n\r\nAre you sure you want to save your changes?", "Project file changed", MessageBoxButton.YesNo) == MessageBoxResult.No) {
						return;
					}
				}
				// Saves in place to the existing Filename, then refreshes the window.
				Session.Project.Save();
				this.UpdateMainWindow();
			} else {
				// A project with an empty Filename has never been saved, so Save behaves like Save
				// As.
				this.DoSaveDialog();
			}
		}

		/// <summary>
		/// Saves project to new file
		/// </summary>
		private void DoSaveDialog() {
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = DatabaseProjectDialogFilenameFilter;

			if(dlg.ShowDialog() == true) {
				// Filename is set before Save so the project writes to the chosen path; cancelling
				// the dialog leaves Filename and the file untouched.
				Session.Project.Filename = dlg.FileName;
				Session.Project.Save();
				this.UpdateMainWindow();
				Session.RememberProject(Session.Project.Filename);
				ResetRecentProjectsMenu();
			}
		}

		#endregion

		#region Close

		private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (Session.Project != null);
		}

		private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.theObjectEditor.stopEditingAndUpdateModel();

			if(Session.Project != null && Session.Project.HasChanges) {
				if(MessageBox.Show("You have unsaved changes. They will be lost if you close this project.\r\n\r\nAre you sure you want to close?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
			}
			// After the project is dropped, UpdateMainWindow collapses the editor, hides the tree
			// and resets the title.
			Session.Project = null;
			this.theTreeView.UpdateTreeView();
			this.UpdateMainWindow();
		}
	
		#endregion

		#region Properties

		private void PropertiesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (Session.Project != null);
		}

		private void PropertiesCommand_Executed(object sender, ExecutedRoutedEventArgs e) {

			// A null tab index opens tab 0, and false means no refresh is offered after OK.
			this.ShowProjectProperties(null, false);
		}

		/// <summary>
		/// Expects Session.Project to be non-null; every caller either checks this or has just
		/// created a project.
		/// </summary>
		private void ShowProjectProperties(Nullable<int> selectedTabIndex, bool doRefreshOnOk) {
			// No project connector, then show "New Project" dialog to
			// force user to pick a connector
			if(Session.Project.Connector == null) {
				MessageBox.Show("There is no connection type specified.\n\nOne must be chosen in the following dialog...");

				NewProjectDialog npDlg = new NewProjectDialog();
				npDlg.Title = "Choose connector type";
				// The model name is shown but disabled, so this dialog only chooses the connector
				// type.
				npDlg.modelName.Text = Session.Project.Model.Name;
				npDlg.modelName.IsEnabled = false;
				
				if(npDlg.ShowDialog() == true) {
					Session.Project.Connector = DatabaseNoteTaker.Connect.ConnectorUtils.NewConnectorFromType(Convert.ToString(npDlg.connectorType.SelectedValue));
				}
				else {
					// Cancelling the connector choice abandons the whole properties dialog,
					// leaving Connector null.
					return;
				}
			}

			// Each connector provides its own properties editor; a null editor ends the command
			// with a message.
			DatabaseNoteTaker.Connect.DatabasePropertiesEditor editor = Session.Project.Connector.CreateEditor();
			if(editor == null) {
				MessageBox.Show("Database connector returned no properties editor");
				return;
			}

			// The editor is filled with the connector's current properties, and its values are
			// copied back only when the dialog returns OK.
			editor.SetProperties(Session.Project.Connector.GetProperties());
			DatabasePropertiesDialog dlg = new DatabasePropertiesDialog(Session.Project.Connector.ConnectorTypeName, editor);

			dlg.saveConnectionSettingsSeparately.IsChecked = Session.Project.saveConnectionSettingsSeparately;
			dlg.saveObjectHistory.IsChecked = Session.Project.saveObjectHistory;
			dlg.saveOneFilePerObject.IsChecked = Session.Project.saveOneFilePerObject;

			// Filters are stored as lists and edited as one entry per line.
			dlg.excludeFilter.Text = String.Join(Environment.NewLine, Session.Project.excludeFilter.ToArray());
			dlg.includeFilter.Text = String.Join(Environment.NewLine, Session.Project.includeFilter.ToArray());

			dlg.modelName.Text = Session.Project.Model.Name;

			// For example, a call with 1 selects the second tab, and a call with null selects the
			// first.
			dlg.tabControl1.SelectedIndex = selectedTabIndex.HasValue ? selectedTabIndex.Value : 0; 

			if(dlg.ShowDialog() == true) {
				Session.Project.Connector.SetProperties(editor.GetProperties());
				Session.Project.saveConnectionSettingsSeparately = dlg.saveConnectionSettingsSeparately.IsChecked == true;
				Session.Project.saveOneFilePerObject = dlg.saveOneFilePerObject.IsChecked == true;
				Session.Project.saveObjectHistory = dlg.saveObjectHistory.IsChecked == true;

				// Exclusion tab:
				Session.Project.excludeFilter = dlg.excludeFilter.Text.Split(new String[] { Environment.NewLine }, StringSplitOptions.None).Where(x => x.Trim().Length > 0).Select(x=> x.Trim()).ToList();
				// Like the exclude list, each line is trimmed and blank lines are dropped, so "
				// dbo.*\r\n\r\nlog_ " becomes ["dbo.*", "log_"].
				Session.Project.includeFilter = dlg.includeFilter.Text.Split(new String[] { Environment.NewLine }, StringSplitOptions.None).Where(x => x.Trim().Length > 0).Select(x=> x.Trim()).ToList();

				Session.Project.Model.Name = dlg.modelName.Text;

				// Any OK marks the project as changed, even if no value was edited.
				Session.Project.HasChanges = true;

				// If we're supposed to refresh after hitting OK, and user confirms desire to refresh
				if(doRefreshOnOk && MessageBox.Show("Connect to database now and import objects?", "Refresh database?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes) {
					// The refresh runs only when doRefreshOnOk is true and the user answers Yes;
					// Yes is the default button.
					this.DatabaseRefresh();
				}
			}
		}

		#endregion

		#region Recent Projects

		/// <summary>
		/// Rebuilds the recent-projects submenu from settings, numbering from 1, so the first entry
		/// reads "1 " followed by its path.
		/// </summary>
		private void ResetRecentProjectsMenu() {
			this.recentProjects.Items.Clear();
			// An empty list disables the submenu instead of showing an empty one.
			this.recentProjects.IsEnabled = (Session.Settings.RecentProjects.Count > 0);

			Int32 counter = 0;

			foreach(String filename in Session.Settings.RecentProjects) {
				counter++;
				MenuItem newMenuItem = new MenuItem();
				newMenuItem.Header = counter.ToString() + " " + filename;
				// The full path is stored in Tag so the click handler can load it without parsing
				// the header.
				newMenuItem.Tag = filename;
				newMenuItem.Click += this.recentProjectItem_Click;

				this.recentProjects.Items.Add(newMenuItem);
			}
		}

		private void recentProjectItem_Click(object sender, RoutedEventArgs e) {
			if(Session.Project != null && Session.Project.HasChanges) {
				if(MessageBox.Show("You have unsaved changes. They will be lost if you open a different project.\r\n\r\nAre you sure you want to open a different project?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No) {
					return;
				}
			}

			// As with Open, the new empty project remains if Load throws.
			Session.Project = new DatabaseProject();
			try {
				Session.Project.Load((String)((MenuItem)sender).Tag);
			} catch (Exception excep) {
				MessageBox.Show(excep.Message);
				UpdateMainWindow();
				return;
			}
			this.UpdateMainWindow();
			// Re-recording the path and rebuilding the menu keeps the recent list and its
			// numbering current after each successful open.
			Session.RememberProject(Session.Project.Filename);
			ResetRecentProjectsMenu();
		}

		#endregion

		#region Refresh

		private void refreshButton_Click(object sender, RoutedEventArgs e) {
			this.DatabaseRefresh();
		}

		[STAThread]
		private void DatabaseRefresh() {
			if(Session.Project == null) {
				return;
			}

			// The model reload runs as the action of ProgressDialog.Execute, with no cancel button
			// offered.
			DatabaseNoteTaker.Progress.ProgressDialog.Execute(
				this,
				"Refreshing...",
				new Action(() => {
					try {
						// Objects are read through the project's connector, limited by the include
						// and exclude filters; an error is reported, but the refresh below is
						// still queued.
						Session.Project.Model.load(Session.Project.Connector, Session.Project.includeFilter, Session.Project.excludeFilter);
					} catch(Exception ex) {
						MessageBox.Show(ex.Message);
					}

					// UpdateMainWindow is queued on the application dispatcher at Send priority,
					// so it runs on the UI thread whichever thread runs the action.
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(
						() => {
							this.UpdateMainWindow();						
						}));
				}),
				new DatabaseNoteTaker.Progress.ProgressDialogSettings { ShowCancelButton = false });
		}

		#endregion

		#region Publish

		private void PublishCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (Session.Project != null);
		}

		private void PublishCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.theObjectEditor.stopEditingAndUpdateModel();

			PublishDialog dlg = new PublishDialog();

			// An empty publishXSLPath means the default stylesheet; the checkbox is ticked and the
			// path box left blank in that case.
			dlg.publishPath.Text = Session.Project.publishPath;

			dlg.defaultXslCb.IsChecked = Session.Project.publishXSLPath == String.Empty; // true if it's the default one wanted
			if(dlg.defaultXslCb.IsChecked != true) {
				dlg.xslFilePath.Text = Session.Project.publishXSLPath;
			}

			dlg.openAfterPublish.IsChecked = Session.Settings.openFileInWebBrowserAfterPublish;

			if(dlg.ShowDialog() == true) {
				// The old paths are kept so HasChanges is set only when the publish path or
				// stylesheet path actually changes.
				String oldPath = Session.Project.publishPath;
				String oldXslPath = Session.Project.publishXSLPath;

				// xsl
				if(dlg.defaultXslCb.IsChecked == true) {
					Session.Project.publishXSLPath = String.Empty;
				} else {
					Session.Project.publishXSLPath = dlg.xslFilePath.Text;
				}

				// Set on model
				Session.Project.publishPath = dlg.publishPath.Text;

				if(String.Compare(Session.Project.publishPath, oldPath) != 0 || String.Compare(Session.Project.publishXSLPath, oldXslPath) != 0) {
					Session.Project.HasChanges = true;
				}

				// The stylesheet is loaded before anything is written, so a bad XSL path ends the
				// command before any output file is touched.
				System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();

				String xslFilePath;

				if(Session.Project.publishXSLPath == String.Empty) {
					// The default stylesheet ships beside the executable, whatever the current
					// working directory is.
					xslFilePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "publishTemplate.xsl");
				} else {
					xslFilePath = Session.Project.publishXSLPath;
				}

				try {
					xslt.Load(xslFilePath);
				} catch(Exception exception) {
					MessageBox.Show("Unable to load xsl file (" + exception.Message + ")");
					return;
				}

				var settings = new MarkdownSharp.MarkdownOptions();

				MarkdownSharp.Markdown md = new MarkdownSharp.Markdown(settings);

				try {
					// GetTempFileName creates an empty temporary file; the model XML is written
					// there, transformed into publishPath, and the temporary file is deleted in
					// finally even if either step throws.
					String tempFilename = System.IO.Path.GetTempFileName();

					try {
						Session.Project.PublishXmlFileOfModelOnly(tempFilename, md);

						xslt.Transform(tempFilename, Session.Project.publishPath);
					} finally {
						System.IO.File.Delete(tempFilename);
					}

					// The open-after-publish preference is stored only after the transform
					// succeeds; a failure jumps to the catch below and leaves it unchanged.
					Session.Settings.openFileInWebBrowserAfterPublish = dlg.openAfterPublish.IsChecked == true;
					if(Session.Settings.openFileInWebBrowserAfterPublish) {
						// The published file path is handed to Process.Start, which opens it with
						// the application associated with its file type.
						System.Diagnostics.Process.Start(Session.Project.publishPath);
					} else {
						MessageBox.Show("Published");
					}
				} catch(Exception exec) {
					MessageBox.Show("Problem publishing (" + exec.Message + ")");
				}
			}
		}

		#endregion

		#region Comments
		
		private void CanLoadComments_CanExecute(object sender, CanExecuteRoutedEventArgs e) 			
		{
			// Load Comments is enabled only when there is a project whose connector reports
			// CanGetComments.
			e.CanExecute = (Session.Project != null && Session.Project.Connector != null && Session.Project.Connector.CanGetComments);
		}

		[STAThread]
		private void LoadCommentsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			// These checks repeat the CanExecute conditions, each with its own message.
			if(Session.Project == null) {
				MessageBox.Show("No project loaded");
				return;
			}
			if(Session.Project.Connector == null) {
				MessageBox.Show("Project has no connector");
				return;
			}
			if(Session.Project.Connector.CanGetComments == false) {
				MessageBox.Show("Connector is not capable of loading comments");
				return;
			}

			if(MessageBox.Show("Only empty comments in your project will be updated with comments loaded from your database.\r\n\r\nProceed and load comments?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;

			// Editing is ended with stopEditing, unlike the other commands, which call
			// stopEditingAndUpdateModel.
			this.theObjectEditor.stopEditing();

			DatabaseNoteTaker.Progress.ProgressDialog.Execute(
				this,
				"Loading comments...",
				new Action(() => {
					Boolean commentsUpdated;
					try {
						// loadComments returns whether any empty comment in the model was filled
						// from the database.
						commentsUpdated = Session.Project.Model.loadComments(Session.Project.Connector);

						// The window refresh is queued to the UI thread before the result message
						// boxes are shown.
						Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => {
							this.UpdateMainWindow();
						}));

						if(commentsUpdated) {
							MessageBox.Show("Some comments were updated in your project");
						} else {
							MessageBox.Show("There were no blank comments to update in your project, or no comments were loaded.");
						}
					} catch(Exception ex) {
						MessageBox.Show(ex.Message);
					}
				}),
				new DatabaseNoteTaker.Progress.ProgressDialogSettings{ShowCancelButton = false});
		}

		#endregion

		#region Filter
		
		private void filterButton_Click(object sender, RoutedEventArgs e) {
			// Show displays the filter control; the button's own styling shows whether a filter is
			// applied.
			this.theFilterControl.Show();
		}

		#endregion

		#endregion		
	}
}
