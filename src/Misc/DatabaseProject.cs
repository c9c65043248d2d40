/*
 * Holds a project's model, database connector and settings, and saves them to XML or loads them
 * back. Save goes through WriteXmlFile, which writes Project, Connection and Model nodes in that
 * order. Connection settings can instead go to a ".user" file beside the project, and objects can
 * each go to their own file. Load reads the same layout back, taking the connection from the
 * ".user" file when the main file has none. Save and Load record the file's write time and MD5
 * hash, which HasFileChanged compares to spot edits made outside the program.
 * PublishXmlFileOfModelOnly writes just the model, optionally passing comments through Markdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DatabaseNoteTaker.Misc
{
	class DatabaseProject
	{
		public DatabaseNoteTaker.Model.DatabaseModel Model;
		public DatabaseNoteTaker.Connect.DatabaseConnector Connector;
		/// <summary>
		/// When true, the Connection node is written to ProjectUserSettingsFilename(Filename)
		/// instead of the project file, and Load looks there when the project file has no
		/// Connection node.
		/// </summary>
		public bool saveConnectionSettingsSeparately = false;
		/// <summary>
		/// When true, each object's full XML goes to its own file named by DetermineObjectFilename.
		/// The project file keeps one entry per object, and Load reads only the Name attribute from
		/// that entry.
		/// </summary>
		public bool saveOneFilePerObject = false;
		public bool saveObjectHistory = true;
		/// <summary>
		/// Saved as the text of a single Setting element with one entry per line. Load trims each
		/// entry and drops blank ones.
		/// </summary>
		public List<string> includeFilter = new List<string>();
		public List<string> excludeFilter = new List<string>();
		/// <summary>
		/// An empty value means no file has been chosen yet, and Save throws in that case.
		/// </summary>
		public string Filename = string.Empty;
		/// <summary>
		/// This hash and LastModifiedTimeUtc are taken when Load starts and after each successful
		/// Save. They form the baseline that HasFileChanged compares against, and a null time makes
		/// HasFileChanged return false.
		/// </summary>
		public string LastModifiedFileHash;
		public DateTime? LastModifiedTimeUtc = null;
		public bool HasChanges;
		public string publishPath = string.Empty;
		public string publishXSLPath = string.Empty;

		public DatabaseProject()
		{
			Model = new Model.DatabaseModel();
			Connector = null;
		}

		public void Save()
		{
			// The exception for an empty Filename is thrown before the try, so the caller gets it
			// and no message box is shown.
			if (Filename == string.Empty) { throw new Exception("Save() called with no filename"); }
			try
			{
				WriteXmlFile(Filename);
			}
			catch (Exception e)
			{
				// A failed write is reported and the project stays unsaved: the timestamp, hash and
				// HasChanges below are left as they were.
				System.Windows.MessageBox.Show("Problem saving (file might be corrupted): " + e.Message);
				return;
			}
			// The baseline and the cleared HasChanges flag are set only after a successful write,
			// so a failed save still shows the project as changed.
			LastModifiedTimeUtc = System.IO.File.GetLastWriteTimeUtc(Filename);
			LastModifiedFileHash = Utils.GenerateMD5ofFile(Filename);
			HasChanges = false;
		}

		public void WriteXmlFile(string fileName)
		{
			// FileMode.Create truncates an existing file, so a write that fails partway leaves the
			// file incomplete.
			System.IO.FileStream file = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			try
			{
				System.Xml.XmlWriter writer = CreateXmlWriterFromStream(file);
				writer.WriteStartDocument(true);
				writer.WriteStartElement("DatabaseNoteTakerProject");

				// The ".user" path and the per-object file paths are built from Filename, not from
				// fileName. Writing to another fileName therefore still puts those side files next
				// to Filename.
				WriteProjectXmlNode(writer);
				WriteConnectionXmlNode(writer);
				WriteModelXmlNode(writer);

				writer.WriteEndElement();
				writer.WriteEndDocument();
				// Closing the writer flushes its buffered output into the stream. The finally
				// block then closes the stream even if an earlier write threw.
				writer.Close();
			}
			finally
			{
				file.Close();
			}
		}

		public void PublishXmlFileOfModelOnly(string fileName, MarkdownSharp.Markdown md)
		{
			System.IO.FileStream file = System.IO.File.Open(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			try
			{
				System.Xml.XmlWriter writer = CreateXmlWriterFromStream(file);
				writer.WriteStartDocument(true);
				writer.WriteStartElement("Model");
				writer.WriteAttributeString("Name", Model.Name);
				if (Model.Comment.HasValue)
				{
					writer.WriteStartElement("Comment");
					// With no Markdown instance the comment text is written as it is; otherwise
					// md.Transform converts it before it is written.
					if (md == null)
					{
						writer.WriteString(Model.Comment.Text);
					}
					else
					{
						writer.WriteString(md.Transform(Model.Comment.Text));
					}
					writer.WriteEndElement();
				}

				foreach (DatabaseNoteTaker.Model.GroupType type in Model.Groups.Keys)
				{
					// Groups with no objects produce no Group element at all.
					if (Model.Groups[type].Objects.Count > 0)
					{
						writer.WriteStartElement("Group");
						writer.WriteAttributeString("Type", type.ToString());
						foreach (string name in Model.Groups[type].Objects.Keys)
						{
							// Objects marked Deleted are left out of the published output. The
							// project save in WriteModelXmlNode writes every object, whether
							// deleted or not.
							if (Model.Groups[type].Objects[name].Deleted == false)
							{
								Model.Groups[type].Objects[name].WriteXml(writer, false, true, md);
							}
						}
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
			finally
			{
				file.Close();
			}
		}

		/// <summary>
		/// Each scalar setting becomes a Setting element with key and value attributes. The two
		/// filters carry their entries as element text instead, joined with the writer's
		/// NewLineChars. With two entries "a" and "b" the text is "a" + Environment.NewLine + "b",
		/// which Load splits back into two entries.
		/// </summary>
		private void WriteProjectXmlNode(System.Xml.XmlWriter projectWriter)
		{
			projectWriter.WriteStartElement("Project");

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "saveConnectionSettingsSeparately");
			// bool.ToString gives "True" or "False", and bool.Parse in Load accepts either.
			projectWriter.WriteAttributeString("value", saveConnectionSettingsSeparately.ToString());
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "saveOneFilePerObject");
			projectWriter.WriteAttributeString("value", saveOneFilePerObject.ToString());
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "saveObjectHistory");
			projectWriter.WriteAttributeString("value", saveObjectHistory.ToString());
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "publishPath");
			projectWriter.WriteAttributeString("value", publishPath);
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "publishXSLPath");
			projectWriter.WriteAttributeString("value", publishXSLPath);
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "includeFilter");
			projectWriter.WriteString(string.Join(projectWriter.Settings.NewLineChars, includeFilter.ToArray()));
			projectWriter.WriteEndElement();

			projectWriter.WriteStartElement("Setting");
			projectWriter.WriteAttributeString("key", "excludeFilter");
			projectWriter.WriteString(string.Join(projectWriter.Settings.NewLineChars, excludeFilter.ToArray()));
			projectWriter.WriteEndElement();

			projectWriter.WriteEndElement();
		}

		/// <summary>
		/// In separate mode this opens its own file, with a root element and a comment, and writes
		/// the Connection node there. Otherwise it writes the node into the project writer. Either
		/// way the node has a Type attribute and one child element per connector property.
		/// </summary>
		private void WriteConnectionXmlNode(System.Xml.XmlWriter projectWriter)
		{
			System.Xml.XmlWriter connectionWriter = null;
			System.IO.FileStream file = null;
			try
			{
				if (saveConnectionSettingsSeparately)
				{
					// The ".user" file is opened with Create, so every save rewrites it from
					// scratch.
					file = System.IO.File.Open(ProjectUserSettingsFilename(Filename), System.IO.FileMode.Create, System.IO.FileAccess.Write);
					connectionWriter = CreateXmlWriterFromStream(file);

					connectionWriter.WriteStartDocument(true);
					connectionWriter.WriteComment("This file is separate to allow each developer to have their own database connection properties which can be excluded from source control");
					connectionWriter.WriteStartElement("DatabaseNoteTakerProject");
				}
				else
				{
					// The shared writer belongs to WriteXmlFile and is not closed here. Only the
					// writer for the separate file is closed, near the end of this method.
					connectionWriter = projectWriter;
				}

				connectionWriter.WriteStartElement("Connection");
				// When Connector is null an empty Connection element is written. Load then skips
				// it because it has no Type attribute.
				if (Connector != null)
				{
					connectionWriter.WriteAttributeString("Type", Connector.ConnectorTypeName);
					// A SortedDictionary yields its keys in sorted order, so the property elements
					// come out in the same order on every save.
					SortedDictionary<string, string> props = Connector.GetProperties();

					foreach (string propertyKey in props.Keys)
					{
						// Property keys become element names, so each key must be a valid XML name
						// or WriteStartElement throws.
						connectionWriter.WriteStartElement(propertyKey);
						bool shouldWrite = true;
						// When StorePassword is "false" (compared ignoring case), the password
						// element is still written, but left empty. Load then reads it back as an
						// empty string.
						if (propertyKey == DatabaseNoteTaker.Connect.ConnectorPropertiesKeys.PasswordKey)
						{
							if (props.ContainsKey(DatabaseNoteTaker.Connect.ConnectorPropertiesKeys.StorePassword) &&
								string.Compare(props[DatabaseNoteTaker.Connect.ConnectorPropertiesKeys.StorePassword], "false", true) == 0)
							{
								// dont serialise password if its turned off
								shouldWrite = false;
							}
						}
						if (shouldWrite)
						{
							connectionWriter.WriteString(props[propertyKey]);
						}
						connectionWriter.WriteEndElement();
					}
				}
				connectionWriter.WriteEndElement();

				// The root element and the document are closed only for the separate file. In
				// shared mode the caller closes them.
				if (saveConnectionSettingsSeparately)
				{
					connectionWriter.WriteEndElement();

					connectionWriter.WriteEndDocument();
					connectionWriter.Close();
				}
			}
			finally
			{
				if (file != null)
				{
					file.Close();
				}
			}
		}

		private void WriteModelXmlNode(System.Xml.XmlWriter projectWriter)
		{
			projectWriter.WriteStartElement("Model");
			projectWriter.WriteAttributeString("Name", Model.Name);
			if (Model.Comment.HasValue)
			{
				projectWriter.WriteStartElement("Comment");
				projectWriter.WriteString(Model.Comment.Text);
				projectWriter.WriteEndElement();
			}

			if (Model.ExcludedObjects.Count > 0)
			{
				projectWriter.WriteStartElement("ExcludedObjects");
				// This sorts Model.ExcludedObjects in place, by group type and then by name. For
				// example, "b" and "a" in the same group come out as "a" then "b".
				Model.ExcludedObjects.Sort(delegate(Model.DatabaseObjectId x, Model.DatabaseObjectId y)
				{
					int result = x.GroupType.CompareTo(y.GroupType);
					if (result == 0)
					{
						result = x.Name.CompareTo(y.Name);
					}
					return result;
				}
				);

				foreach (Model.DatabaseObjectId excluded in Model.ExcludedObjects)
				{
					projectWriter.WriteStartElement("Exclude");
					projectWriter.WriteString(excluded.ToString());
					projectWriter.WriteEndElement();
				}
				projectWriter.WriteEndElement();
			}

			foreach (DatabaseNoteTaker.Model.GroupType type in Model.Groups.Keys)
			{
				if (Model.Groups[type].Objects.Count > 0)
				{
					projectWriter.WriteStartElement("Group");
					projectWriter.WriteAttributeString("Type", type.ToString());
					foreach (string name in Model.Groups[type].Objects.Keys)
					{
						// In per-object mode the project file gets a short entry via
						// WriteXml(projectWriter, true), and the full object goes to its own file.
						// Both writes are needed because Load walks the project entries to find
						// the files.
						if (saveOneFilePerObject)
						{
							Model.Groups[type].Objects[name].WriteXml(projectWriter, true);

							string objFileName = DetermineObjectFilename(type, name, Filename);
							System.IO.FileStream objFile = System.IO.File.Open(objFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
							try
							{
								System.Xml.XmlWriter objWriter = CreateXmlWriterFromStream(objFile);
								objWriter.WriteStartDocument(true);
								Model.Groups[type].Objects[name].WriteXml(objWriter);
								objWriter.WriteEndDocument();
								objWriter.Close();
							}
							finally
							{
								objFile.Close();
							}
						}
						else
						{
							Model.Groups[type].Objects[name].WriteXml(projectWriter);
						}
					}
					projectWriter.WriteEndElement();
				}
			}
			projectWriter.WriteEndElement();
		}

		/// <summary>
		/// For a project file "C:\p\db.xml" this returns "C:\p\db.xml.user".
		/// </summary>
		public static string ProjectUserSettingsFilename(string projectFilename)
		{
			return projectFilename + ".user";
		}

		/// <summary>
		/// Every file written here uses these settings. NewLineChars must stay Environment.NewLine,
		/// because Load splits the filter text on Environment.NewLine.
		/// </summary>
		private static System.Xml.XmlWriter CreateXmlWriterFromStream(System.IO.FileStream stream)
		{
			System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings() {
				NewLineOnAttributes = false,
				Indent = true,
				Encoding = System.Text.Encoding.UTF8,
				NewLineChars = Environment.NewLine,
				IndentChars = "\t"});
			return writer;
		}

		private static string DetermineObjectFilename(DatabaseNoteTaker.Model.GroupType groupType, string objectName, string projectFilename)
		{
			// Invalid filename characters are replaced first, then dots become underscores. For an
			// object named "dbo.Orders", with no invalid characters, the name part becomes
			// "dbo_Orders", giving "<project dir>\<group type>_dbo_Orders.xml".
			return System.IO.Path.GetDirectoryName(projectFilename) + "\\" + groupType.ToString() + "_" + Utils.ReplaceInvalidFilenameChars(objectName).Replace(".", "_") + ".xml";
		}

		internal void Load(string openFileName)
		{
			// Filename and Model are replaced before any check. If the load fails, the project
			// keeps the new name and an empty model.
			Filename = openFileName;
			Model = new Model.DatabaseModel();
			if (System.IO.File.Exists(Filename) == false)
			{
				throw new Exception("File '" + Filename + "' does not exist");
			}

			// The baseline is taken before the file is parsed, so it describes the file exactly as
			// it was opened.
			LastModifiedTimeUtc = System.IO.File.GetLastWriteTimeUtc(Filename);
			LastModifiedFileHash = Utils.GenerateMD5ofFile(Filename);

			System.IO.Stream file = System.IO.File.Open(Filename, System.IO.FileMode.Open);
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, external resources referenced by the document are not fetched.
			doc.XmlResolver = null;
			try
			{
				doc.Load(file);
			}
			finally
			{
				file.Close();
			}


			if (doc.DocumentElement.Name != "DatabaseNoteTakerProject")
			{
				throw new Exception("Document root element must be 'DatabaseNoteTakerProject'");
			}

			System.Xml.XmlNode projectXmlNode = doc.DocumentElement.SelectSingleNode("Project");
			if (projectXmlNode == null)
			{
				throw new Exception("No Project node");
			}
			// Unknown keys are ignored. On a known key, a missing value attribute throws a
			// NullReferenceException, and bool.Parse throws on text that is not a boolean.
			foreach (System.Xml.XmlNode setting in projectXmlNode.SelectNodes("Setting"))
			{
				if (setting.Attributes["key"] == null)
				{
					throw new Exception("Setting without key");
				}
				string key = setting.Attributes["key"].Value;
				switch (key)
				{
					case "saveConnectionSettingsSeparately":
						saveConnectionSettingsSeparately = bool.Parse(setting.Attributes["value"].Value);
						break;
					case "saveOneFilePerObject":
						saveOneFilePerObject = bool.Parse(setting.Attributes["value"].Value);
						break;
					case "saveObjectHistory":
						saveObjectHistory = bool.Parse(setting.Attributes["value"].Value);
						break;
					case "publishPath":
						publishPath = setting.Attributes["value"].Value;
						break;
					case "publishXSLPath":
						publishXSLPath = setting.Attributes["value"].Value;
						break;
					case "includeFilter":
						// For example, the text "a" + newline + "  " + newline + " b " yields
						// ["a", "b"]: blank entries are dropped and the rest are trimmed.
						includeFilter = setting.InnerText.Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Trim().Length > 0).Select(x => x.Trim()).ToList();
						break;
					case "excludeFilter":
						excludeFilter = setting.InnerText.Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Trim().Length > 0).Select(x => x.Trim()).ToList();
						break;
				}
			}

			// Settings must be read before this point, because saveConnectionSettingsSeparately
			// decides whether a missing Connection node is an error or a cue to read the ".user"
			// file. A missing ".user" file only shows a notice and leaves Connector as it was.
			System.Xml.XmlNode connectionNode = doc.DocumentElement.SelectSingleNode("Connection");
			if (connectionNode == null)
			{
				if (saveConnectionSettingsSeparately == false)
				{
					throw new Exception("No Connection node");
				}
				else
				{
					string separateFileName = ProjectUserSettingsFilename(Filename);
					if (System.IO.File.Exists(separateFileName) == false)
					{
						System.Windows.MessageBox.Show("This project refers to separate connection settings file which does not exist (" + separateFileName + ").\n\nThis will be created if you save the project.", "Notice", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
					}
					else
					{
						System.IO.Stream separateFile = System.IO.File.Open(separateFileName, System.IO.FileMode.Open);
						System.Xml.XmlDocument separateDoc = new System.Xml.XmlDocument();
						separateDoc.XmlResolver = null;
						try
						{
							separateDoc.Load(separateFile);
						}
						finally
						{
							separateFile.Close();
						}

						connectionNode = separateDoc.DocumentElement.SelectSingleNode("Connection");
						if (connectionNode == null)
						{
							System.Windows.MessageBox.Show("Connection node not found in separate connection settings file");
						}
					}
				}
			}
			if (connectionNode != null)
			{
				// A node with children but no Type attribute only triggers a message. An empty
				// Type attribute loads nothing, with no message.
				if (connectionNode.Attributes["Type"] == null && connectionNode.ChildNodes.Count > 0)
				{
					System.Windows.MessageBox.Show("Connection information is not loaded as there is no type specified.");
				}
				if (connectionNode.Attributes["Type"] != null && connectionNode.Attributes["Type"].Value.Length > 0)
				{
					Connector = Connect.ConnectorUtils.NewConnectorFromType(connectionNode.Attributes["Type"].Value);
					SortedDictionary<string, string> connectorProperties = new SortedDictionary<string, string>();
					foreach (System.Xml.XmlNode connectorPropertyNode in connectionNode.ChildNodes)
					{
						// A Connection node with two child elements of the same name makes
						// SortedDictionary.Add throw.
						connectorProperties.Add(connectorPropertyNode.Name, connectorPropertyNode.InnerText);
					}
					Connector.SetProperties(connectorProperties);
				}
			}

			System.Xml.XmlNode modelNode = doc.DocumentElement.SelectSingleNode("Model");
			if (modelNode == null)
			{
				throw new Exception("No Model node");
			}
			if (modelNode.Attributes["Name"] == null)
			{
				throw new Exception("Model has no name");
			}

			Model.Name = modelNode.Attributes["Name"].Value;

			System.Xml.XmlNode comment = modelNode.SelectSingleNode("Comment");
			if (comment != null)
			{
				Model.Comment = new Model.Comment(comment.InnerText);
			}

			System.Xml.XmlNode excludedObjectsNode = modelNode.SelectSingleNode("ExcludedObjects");
			if (excludedObjectsNode != null)
			{
				foreach (System.Xml.XmlNode excludeNode in excludedObjectsNode.SelectNodes("Exclude"))
				{
					Model.ExcludedObjects.Add(new Model.DatabaseObjectId(excludeNode.InnerText));
				}
			}

			foreach (System.Xml.XmlNode groupNode in modelNode.SelectNodes("Group"))
			{
				if (groupNode.Attributes["Type"] == null)
				{
					throw new Exception("Group has no Type");
				}
				// Enum.Parse is case-sensitive here and throws on any name that GroupType does not
				// define.
				DatabaseNoteTaker.Model.GroupType type = (DatabaseNoteTaker.Model.GroupType) Enum.Parse(typeof(DatabaseNoteTaker.Model.GroupType), groupNode.Attributes["Type"].Value);

				if (Model.Groups.ContainsKey(type) == false)
				{
					Model.Groups.Add(type, new Model.DatabaseGroup(type));
				}
				foreach (System.Xml.XmlNode objectNode in groupNode.SelectNodes("Object"))
				{
					// An Object element with no Name attribute throws a NullReferenceException at
					// this point.
					DatabaseNoteTaker.Model.DatabaseObject dbObj = new Model.DatabaseObject(type) { Name = objectNode.Attributes["Name"].Value };
					if (saveOneFilePerObject)
					{
						// object file from project file reference
						string objFileName = DetermineObjectFilename(type, dbObj.Name, Filename);
						// In per-object mode every listed object must have its own file. A single
						// missing file aborts the whole load.
						if (System.IO.File.Exists(objFileName) == false)
						{
							throw new Exception("Object file '" + objFileName + "' does not exist");
						}

						System.IO.Stream objFile = System.IO.File.Open(objFileName, System.IO.FileMode.Open);
						System.Xml.XmlDocument objDoc = new System.Xml.XmlDocument();
						objDoc.XmlResolver = null;
						try
						{
							objDoc.Load(objFile);
						}
						finally
						{
							objFile.Close();
						}

						if (objDoc.DocumentElement.Name != "Object")
						{
							throw new Exception("Document root element of object must be 'Object'");
						}

						dbObj.LoadFrom(objDoc.DocumentElement);
					}
					else
					{
						dbObj.LoadFrom(objectNode);
					}
					Model.Groups[type].Objects.Add(dbObj.Name, dbObj);
				}
			}

		}

		/// <summary>
		/// Returns true only when the file's write time is later than the recorded time and its MD5
		/// hash also differs. For example, a file re-saved with the same bytes reports false, as
		/// does a project that was never loaded or saved.
		/// </summary>
		internal bool HasFileChanged()
		{
			if (LastModifiedTimeUtc.HasValue == false)
			{
				return false;
			}
			if (LastModifiedTimeUtc < System.IO.File.GetLastWriteTimeUtc(Filename) &&
				string.Compare(LastModifiedFileHash, Utils.GenerateMD5ofFile(Filename)) != 0)
			{
				return true;
			}

			return false;
		}
	}
}
