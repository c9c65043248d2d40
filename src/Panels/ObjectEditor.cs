/*
 * Shows and edits the comments of the item selected in the project: a whole model, a group, or one
 * database object with attribute comment rows, history and warnings about missing comments. At
 * most one of the three Editing* fields is set; startEditing requires all three to be null.
 * Callers must therefore call stopEditing first, which writes the text boxes back into the model
 * before clearing the fields. For objects, changed comments flag the project and stamp
 * commentModified. The search box filters attribute rows by name, and the refresh button reloads
 * attributes from the connector under a progress dialog, then reopens the object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DatabaseNoteTaker.Controls;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;
using DatabaseNoteTaker.Progress;

namespace DatabaseNoteTaker.Panels
{
	/// <summary>
	/// Interaction logic for ObjectEditor.xaml
	/// </summary>

	public partial class ObjectEditor : UserControl
	{
		DatabaseModel EditingDatabaseModel = null;
		DatabaseGroup EditingDatabaseGroup = null;
		DatabaseObject EditingDatabaseObject = null;

		/// <summary>
		/// Attribute rows keyed by attribute name. They are rebuilt each time an object is opened
		/// and used by UpdateView, stopEditingDatabaseObject and DeleteAttribute to find a row.
		/// </summary>
		Dictionary<string, ObjectAttributeRow> attributeControls = new Dictionary<string, ObjectAttributeRow>();


		public ObjectEditor()
		{
			InitializeComponent();

			theSearch.SearchTextChangeHandler += new SearchBoxChanged(SearchTextChangeHandler);
		}


		/// <summary>
		/// Since only one field is set, the object-then-group-then-model order picks the current
		/// item. The fields are left as they are, so the same item stays open after saving.
		/// </summary>
		internal void stopEditingAndUpdateModel()
		{
			if (EditingDatabaseObject != null)
				stopEditingDatabaseObject(EditingDatabaseObject);
			else if (EditingDatabaseGroup != null)
				stopEditingDatabaseGroup(EditingDatabaseGroup);
		    else if (EditingDatabaseModel != null)
				stopEditingDatabaseModel(EditingDatabaseModel);
		}


		private bool IsEditing { get { return (EditingDatabaseModel != null || EditingDatabaseGroup != null || EditingDatabaseObject != null); } }


		internal void stopEditing()
		{
			stopEditingAndUpdateModel();
			EditingDatabaseModel = null;
			EditingDatabaseGroup = null;
			EditingDatabaseObject = null;
		}


		/// <summary>
		/// Clears only the panels and heading; the Editing* fields are kept, so nothing is saved or
		/// released here.
		/// </summary>
		internal void notEditing()
		{
			attributesPanel.Children.Clear();
			attributeControls.Clear();
			historyPanel.Children.Clear();
			theHeading.Content = "Nothing selected";
		}



		internal void startEditing(object obj)
		{
			if (IsEditing)
				throw new Exception("Can not startEditing if an existing object is being edited");
			
			attributesPanel.Children.Clear();
			attributeControls.Clear();
			historyPanel.Children.Clear();

			theHeading.Content = "?";
			// Types are compared exactly, so a subclass of these types matches no branch and
			// leaves only the '?' heading.
			if (obj.GetType() == typeof(DatabaseObject))
				startEditingDatabaseObject((DatabaseObject)obj);
			if (obj.GetType() == typeof(DatabaseGroup))
				startEditingDatabaseGroup((DatabaseGroup)obj);
			if (obj.GetType() == typeof(DatabaseModel))
				startEditingDatabaseModel((DatabaseModel)obj);
			// Reapplies the current search text to the new rows.
			UpdateView();
		}


		private void startEditingDatabaseModel(DatabaseModel model)
		{
			theHeading.Content = model.Name;
			EditingDatabaseModel= model;
			mainPanel.Visibility = System.Windows.Visibility.Visible;
			theComment.Text = model.Comment.Text;
			attributesExpander.Visibility = System.Windows.Visibility.Collapsed;
			historyExpander.Visibility = System.Windows.Visibility.Collapsed;

			// Each missing comment adds one line, separated by new lines, to a single warning
			// text; an empty string hides the warning box.
			string warningString = string.Empty;
			if (theComment.Text.Trim().Length == 0)
				warningString += (warningString.Length > 0 ? Environment.NewLine : "") + "Model has no comment";
			UpdateWarning(warningString);
		}


		private void startEditingDatabaseGroup(DatabaseGroup group)
		{
			theHeading.Content = group.Type.ToString();
			EditingDatabaseGroup = group;
			mainPanel.Visibility = System.Windows.Visibility.Collapsed;
		}


		private void startEditingDatabaseObject(DatabaseObject obj)
		{
			mainPanel.Visibility = System.Windows.Visibility.Visible;
			EditingDatabaseObject = obj;
			// A WPF Label treats a single underscore as an access-key marker, so doubling shows
			// 'user_id' as typed rather than as 'userid'.
			theHeading.Content = obj.Name.Replace("_", "__");
			theComment.Text = obj.Comment.Text;
			attributesExpander.Visibility = System.Windows.Visibility.Visible;
			historyExpander.Visibility = System.Windows.Visibility.Visible;
			

			// Each entry needs a 'name' value, which keys both the comment lookup and
			// attributeControls.
			List<AttributeValues> sortedAttributes = Utils.SortAttributesForUI(obj.Attributes);
			foreach (AttributeValues avs in sortedAttributes)
				{
				string attribName = avs["name"];
				ObjectAttributeRow oar = new ObjectAttributeRow(avs, obj.AttributeComments.ContainsKey(attribName) ? obj.AttributeComments[attribName].Text : string.Empty, this);
				attributesPanel.Children.Add(oar);
				attributeControls[attribName] = oar;
				}

			if (!MainWindow.Session.Project.saveObjectHistory)
				{
				historyPanel.Children.Add(new Label {
					Content = "History tracking disabled for this project",
					FontStyle = FontStyles.Italic });
				}
			else if (obj.History.Count == 0)
				{
				historyPanel.Children.Add(new Label {
					Content = "Empty",
					FontStyle = FontStyles.Italic });
				}
			else
				{
				// Walks the list from its end, so the last-added entry, such as a 'Removed ...'
				// item, appears at the top.
				for (int ix = obj.History.Count - 1; ix >= 0; --ix)
					{
					HistoryItem hi = obj.History[ix];
					historyPanel.Children.Add(new Label {
						Content = (hi.Description + " (" + hi.Who + ", " + hi.When.ToString() + ")").Replace("_", "__")
					});
					}
				}

			// Update warning 
			{
			string warningString = string.Empty;
			if (theComment.Text.Trim().Length == 0)
				warningString += (warningString.Length > 0 ? Environment.NewLine : "") + "Has no main comment";
			// One warning line is added for each row whose comment box is blank or only white
			// space.
			foreach (ObjectAttributeRow row in attributeControls.Values)
				{
				if (row.attribComment.Text.Trim().Length == 0)
					warningString += (warningString.Length > 0 ? Environment.NewLine : "") + row.Tag + " has no comment";
				}
			UpdateWarning(warningString);
			}
		}


		private void UpdateWarning(string warningString)
		{
			if (warningString.Length > 0)
			    {
					warningTb.Content = warningString;
					warningBox.Visibility = System.Windows.Visibility.Visible;
				}
			else
				{
					warningBox.Visibility = System.Windows.Visibility.Collapsed;
				}
		}


        /// <summary>
        /// With empty search text every row is shown. Otherwise rows whose 'name' doesn't contain
        /// the text, ignoring case, are collapsed; for example 'ID' keeps 'user_id' and hides
        /// 'email'.
        /// </summary>
        public void UpdateView()
        {
            string searchText = theSearch.theText.Text.Trim();
            
            if (EditingDatabaseObject != null)
            	{
                foreach (string attribName in EditingDatabaseObject.Attributes.Keys)
                	{
                    	if (attributeControls.ContainsKey(attribName))
                    		{
                        		Visibility visibility = Visibility.Visible;
                            		if (searchText != String.Empty && EditingDatabaseObject.Attributes[attribName]["name"].IndexOf(searchText, 0, System.StringComparison.OrdinalIgnoreCase) < 0)
                            			visibility = Visibility.Collapsed;
                        		attributeControls[attribName].Visibility = visibility;
                    		}
                	}
            	}
        	}


		private void stopEditingDatabaseModel(DatabaseModel model)
		{
			model.Comment.Text = theComment.Text;
		}


		private void stopEditingDatabaseGroup(DatabaseGroup group)
		{
		}


		private void stopEditingDatabaseObject(DatabaseObject obj)
		{
			// Set only when a comment is written, so the project is flagged only for real edits.
			bool wereChanges = false;
			if (String.Compare(obj.Comment.Text, theComment.Text) != 0)
				{
					obj.Comment.Text = theComment.Text;
					wereChanges = true;
				}
			foreach (string attribName in obj.Attributes.Keys)
				{
				if (attributeControls.ContainsKey(attribName))
		            {
						// An attribute with a row but no comment gets an empty Comment first, so
						// the comparison and assignment have a target. Each changed attribute also
						// gets a UTC 'commentModified' stamp.
						if (!obj.AttributeComments.ContainsKey(attribName))
							obj.AttributeComments.Add(attribName, new Comment(string.Empty));
						if (String.Compare(obj.AttributeComments[attribName].Text, attributeControls[attribName].attribComment.Text) != 0)
							{
								obj.AttributeComments[attribName].Text = attributeControls[attribName].attribComment.Text;
								obj.Attributes[attribName]["commentModified"] = DateTime.Now.ToUniversalTime().ToString();
								wereChanges = true;
							}
					}
				}
			if (wereChanges)
				MainWindow.Session.Project.HasChanges = true;
		}


		/// <summary>
		/// Removes the row, the attribute and its comment from the open object, records 'Removed
		/// &lt;key&gt;' in its history and flags the project. An object must be open, and the key
		/// must have a row, or attributeControls[key] throws.
		/// </summary>
		internal void DeleteAttribute(string key)
		{
			attributesPanel.Children.Remove(attributeControls[key]);
			attributeControls.Remove(key);
			if (EditingDatabaseObject.Attributes.ContainsKey(key))
				EditingDatabaseObject.Attributes.Remove(key);
			if (EditingDatabaseObject.AttributeComments.ContainsKey(key))
				EditingDatabaseObject.AttributeComments.Remove(key);

		    EditingDatabaseObject.History.Add(new HistoryItem("Removed " + key));
		    MainWindow.Session.Project.HasChanges = true;
		}


		/// <summary>
		/// Captures the object and ends the edit first, so pending comments are saved and
		/// startEditing can accept the object again when the reload finishes.
		/// </summary>
		[STAThread]
		private void refreshButton_Click(object sender, RoutedEventArgs e)
		{
			if (EditingDatabaseObject == null)
				{
				MessageBox.Show("Database object not selected");
				return;
				}

			DatabaseObject obj = EditingDatabaseObject;
			stopEditing();
			bool wereChanges = false;
			// Connector errors are shown in a message box, and the object is reopened either way.
			// startEditing is queued on the application dispatcher so the panels are rebuilt on
			// the UI thread.
			ProgressDialog.Execute(MainWindow.theMainWindow, "Loading...",
					delegate ()
						{
						try
							{
							// Each group type picks the matching connector call. The bool result
							// of UpdateDatabaseObjectAttributes is ORed into wereChanges.
							if (obj.GroupType == GroupType.Table)
								wereChanges |= DatabaseModel.UpdateDatabaseObjectAttributes((string objName) => { return MainWindow.Session.Project.Connector.GetTableAttributes(objName); }, obj);
							else if (obj.GroupType == GroupType.View)
								wereChanges |= DatabaseModel.UpdateDatabaseObjectAttributes((string objName) => { return MainWindow.Session.Project.Connector.GetViewAttributes(objName); }, obj);
							else if (obj.GroupType == GroupType.StoredProcedure)
								wereChanges |= DatabaseModel.UpdateDatabaseObjectAttributes((string objName) => { return MainWindow.Session.Project.Connector.GetStoredProcedureAttributes(objName); }, obj);
							else if (obj.GroupType == GroupType.Function)
								wereChanges |= DatabaseModel.UpdateDatabaseObjectAttributes((string objName) => { return MainWindow.Session.Project.Connector.GetFunctionAttributes(objName); }, obj);
							else if (obj.GroupType == GroupType.Schema)
								wereChanges |= DatabaseModel.UpdateDatabaseObjectAttributes((string objName) => { return MainWindow.Session.Project.Connector.GetSchemaAttributes(objName); }, obj);
							else
								throw new Exception("Refresh for this object type not handled");
							}
						catch (Exception exc)
							{
							MessageBox.Show(exc.Message);
							}
						System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
								new Action(
									delegate ()
										{
										startEditing(obj);
										}));
						});
			if (wereChanges)
				MainWindow.Session.Project.HasChanges = true;
		}


		/// <summary>
		/// The text argument is unused because UpdateView reads the search box itself.
		/// </summary>
		internal void SearchTextChangeHandler(string text)
		{
			UpdateView();
		}
	}
}
