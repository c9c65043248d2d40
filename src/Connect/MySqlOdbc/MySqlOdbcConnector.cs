/*
 * Builds ODBC connection strings from a sorted property dictionary and uses them to list and
 * describe the tables, views, procedures and functions of a MySQL database. Every query method
 * opens its own connection through CreateConnectionFromProperties. That method checks the required
 * keys, may prompt for a missing password on the UI thread, and writes the password back into the
 * shared dictionary. Columns come from SHOW COLUMNS, routine names from SHOW ... STATUS, and
 * routine parameters from parsing param_list in mysql.proc, all mapped into AttributeValuesList
 * entries keyed by name. Schemas and comments are not supported: the schema list is empty and
 * comment lookups return empty results.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using DatabaseNoteTaker.Dialogs;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;
using System.Data;

namespace DatabaseNoteTaker.Connect.MySqlOdbc
{
	/// <summary>
	/// The only state is the Properties dictionary; SetProperties stores the caller's instance by
	/// reference, so a password entered at the prompt is also visible through the caller's
	/// dictionary and GetProperties.
	/// </summary>
	class MySqlOdbcConnector : DatabaseConnector
	{

		/// <summary>
		/// The value under this key is copied verbatim, followed by a semicolon, as the first
		/// segment of the connection string, so it must hold a complete driver clause.
		/// </summary>
		static public string DriverOptionsKey = "DriverOptions";

		public const string ConnectorTypeNameString = "MySql (via ODBC)";

		public string ConnectorTypeName { get { return MySqlOdbcConnector.ConnectorTypeNameString; } }

		SortedDictionary<string, string> Properties = new SortedDictionary<string, string>();


		public MySqlOdbcConnector()
		{
		}


		/// <summary>
		/// Each read builds a new, unopened connection from the current Properties; the caller must
		/// open and dispose it.
		/// </summary>
		private OdbcConnection CreateConnection
		{
			get
				{
				return CreateConnectionFromProperties(Properties);
				}
		}


		/// <summary>
		/// Server and driver are checked before any text is built, Port and Database are skipped
		/// when missing or blank, and User and Password are required. Example: Server 'db1', Port
		/// '3306' and no Database give '&lt;driver&gt;;Server=db1; Port=3306; User=...;
		/// Password=...; Option=3;'.
		/// </summary>
		internal static OdbcConnection CreateConnectionFromProperties(SortedDictionary<string, string> properties)
		{
			if (!properties.ContainsKey(ConnectorPropertiesKeys.ServerKey))
				throw new Exception(String.Format("Connection requires {0}", ConnectorPropertiesKeys.ServerKey));
			if (!properties.ContainsKey(DriverOptionsKey) || properties[DriverOptionsKey].Trim().Length == 0)
				throw new Exception("Connection requires a driver to be specified");

			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("{0};", properties[DriverOptionsKey]);
			sb.AppendFormat("Server={0}; ", properties[ConnectorPropertiesKeys.ServerKey]);
			if (properties.ContainsKey(ConnectorPropertiesKeys.PortKey) && properties[ConnectorPropertiesKeys.PortKey].Trim().Length > 0)
			    sb.AppendFormat("Port={0}; ", properties[ConnectorPropertiesKeys.PortKey]);
			if (properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) && properties[ConnectorPropertiesKeys.DatabaseKey].Trim().Length > 0)
		        	sb.AppendFormat("Database={0}; ", properties[ConnectorPropertiesKeys.DatabaseKey]);

			if (!properties.ContainsKey(ConnectorPropertiesKeys.UserKey))
				throw new Exception(String.Format("My Sql connection requires {0}", ConnectorPropertiesKeys.UserKey));
			// Dispatcher.Invoke runs the prompt synchronously on the UI thread, so the call also
			// blocks correctly when it comes from a background thread, and the check below sees
			// the result.
			if (!properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey) || properties[ConnectorPropertiesKeys.PasswordKey].Length == 0)
		    {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                                                           () =>
                                                               {
                                                                   PasswordDialog dlg = new PasswordDialog();
                                                                   // With no database entry the prompt names the server.
                                                                   dlg.theInfo.Content = "Password required for '" +
                                                                                         properties[
                                                                                             properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) ?
                                                                                             ConnectorPropertiesKeys.DatabaseKey :
                                                                                             ConnectorPropertiesKeys.ServerKey] + "'";
                                                                   if (dlg.ShowDialog() == true)
                                                                   {
                                                                       properties[ConnectorPropertiesKeys.PasswordKey] =
                                                                           dlg.thePassword.Password;
                                                                   }
                                                               }));
			}
			// A cancelled dialog with no password key ever set fails here with a plain message.
			if (!properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey))
				throw new Exception(String.Format("My Sql connection requires {0}", ConnectorPropertiesKeys.PasswordKey));
			sb.AppendFormat("User={0}; ", properties[ConnectorPropertiesKeys.UserKey]);
	        	sb.AppendFormat("Password={0}; ", properties[ConnectorPropertiesKeys.PasswordKey]);
	        	sb.AppendFormat("Option=3;");
			return new OdbcConnection(sb.ToString());
		}


		public DatabasePropertiesEditor CreateEditor()
		{
			MySqlOdbcDatabasePropertiesEditor editor = new MySqlOdbcDatabasePropertiesEditor();
			return editor;
		}


		public void SetProperties(SortedDictionary<string, string> properties)
		{
			Properties = properties;
		}


		public SortedDictionary<string, string> GetProperties()
		{
			return Properties;
		}


		/// <summary>
		/// Opens a connection and switches to the configured database so that any failure reaches
		/// the caller as an exception. Properties must hold a Database entry, or the dictionary
		/// lookup throws. Backticks in the name are doubled so it stays one quoted identifier.
		/// </summary>
		public void TestConnection()
		{
			OdbcConnection conn = CreateConnection;
			conn.Open();
			try
				{
				OdbcCommand qry = conn.CreateCommand();
				qry.CommandText = "USE `" + Properties[ConnectorPropertiesKeys.DatabaseKey].Replace("`", "``") + "`;";
				qry.ExecuteNonQuery();
				}
			finally
			{
				conn.Close();
			}
		}


		public List<string> GetTables()
		{
			// 'BASE TABLE' and 'VIEW' are the Table_type values reported by SHOW FULL TABLES, so
			// tables and views share one query.
			return QueryTablesOrViews("BASE TABLE");
		}


		public List<string> GetViews()
		{
			return QueryTablesOrViews("VIEW");
		}


		public List<string> GetStoredProcedures()
		{
			// The same word is both the SHOW keyword and the Type filter, so 'PROCEDURE' runs SHOW
			// PROCEDURE STATUS WHERE Db = DATABASE() AND Type = 'PROCEDURE'.
			return QueryProcedureOrFunction("PROCEDURE");
		}


		public List<string> GetFunctions()
		{
			return QueryProcedureOrFunction("FUNCTION");
		}


		public List<string> GetSchemas()
		{
			return new List<string>(); // MySql has no notion of schemas (although Information Schema is there after a fashion)
		}


		/// <summary>
		/// table_type is placed directly into the SQL, so callers pass only fixed literals. Column
		/// 0 of each row is the object name in the connection's current database.
		/// </summary>
		private List<string> QueryTablesOrViews(string table_type)
		{
			List<string> tables = new List<string>();
			using (OdbcConnection conn = CreateConnection)
				{
				conn.Open();

				OdbcCommand qry = conn.CreateCommand();
				qry.CommandText =
@"
SHOW FULL TABLES WHERE table_type='" + table_type + @"';
";
				using (OdbcDataReader reader = qry.ExecuteReader())
					{
					while (reader.Read())
						tables.Add(reader[0].ToString());
					reader.Close();
					}
				conn.Close();
				}
			return tables;
		}


		/// <summary>
		/// Only routines of the current database (DATABASE()) are listed. The Name column is found
		/// by ordinal lookup because SHOW ... STATUS returns several columns.
		/// </summary>
		private List<string> QueryProcedureOrFunction(string what)
		{
			List<string> routines = new List<string>();
			using (OdbcConnection conn = CreateConnection)
				{
				conn.Open();

				OdbcCommand qry = conn.CreateCommand();
				qry.CommandText =
@"
SHOW " + what + @" STATUS 
WHERE Db = DATABASE() AND Type = '" + what + @"'
";
				using (OdbcDataReader reader = qry.ExecuteReader())
					{
					while (reader.Read())
						routines.Add(reader[reader.GetOrdinal("Name")].ToString());
					reader.Close();
					}
				conn.Close();
				}
			return routines;
		}


		public AttributeValuesList GetTableAttributes(string tableName)
		{
			return QueryTableOrViewColumns(tableName);
		}


		public AttributeValuesList GetViewAttributes(string viewName)
		{
			return QueryTableOrViewColumns(viewName);
		}
		
		
		/// <summary>
		/// Each SHOW COLUMNS row becomes one entry keyed by field name, holding name, a 1-based
		/// sortOrder, the type as reported, null and, for primary-key columns only, pk. Example: a
		/// third column 'id' that is NOT NULL and PRI yields sortOrder '3', null 'not null' and pk
		/// 'true'.
		/// </summary>
		private AttributeValuesList QueryTableOrViewColumns(string objectName)
		{
			AttributeValuesList attributes = new AttributeValuesList();

			using (OdbcConnection conn = CreateConnection)
				{
				conn.Open();

				OdbcCommand qry = conn.CreateCommand();
				qry.CommandText =
@"
SHOW COLUMNS IN `" + objectName.Replace("`", "``") + @"`
";
				using (OdbcDataReader reader = qry.ExecuteReader())
					{
					int colCount = 0;
					while (reader.Read())
					{
						++colCount;
						string attrName = reader.GetString(reader.GetOrdinal("Field"));

						// Add throws on a duplicate key; SHOW COLUMNS lists each field once.
						attributes.Add(attrName, new AttributeValues());
						attributes[attrName].Add("name", attrName);
						attributes[attrName].Add("sortOrder", colCount.ToString());
						attributes[attrName].Add("type", reader.GetString(reader.GetOrdinal("Type")));
						// The Null column is compared case-insensitively with 'YES' and mapped to
						// the words 'null' or 'not null' used in the common attribute model.
						attributes[attrName].Add("null", String.Compare(reader.GetString(reader.GetOrdinal("Null")), "YES", true) == 0 ? "null" : "not null");
						if (String.Compare(reader.GetString(reader.GetOrdinal("Key")), "pri", true) == 0)
							attributes[attrName].Add("pk", "true"); 
					}
					reader.Close();
					}
				conn.Close();
				}
			return attributes;
		}		


		public AttributeValuesList GetStoredProcedureAttributes(string sprocName)
		{
			return GetProcedureOrFunctionParameters(sprocName);
		}


		public AttributeValuesList GetFunctionAttributes(string functionName)
		{
			return GetProcedureOrFunctionParameters(functionName);
		}


		/// <summary>
		/// Parameters are parsed from param_list in mysql.proc, splitting on commas outside
		/// parentheses and dropping blank pieces. An unknown name or an empty list yields an empty
		/// result.
		/// </summary>
		private AttributeValuesList GetProcedureOrFunctionParameters(string objectName)
		{
			AttributeValuesList attributes = new AttributeValuesList();

			List<string> arguments = null;
			using (OdbcConnection conn = CreateConnection)
				{
				conn.Open();

				// ODBC binds values only to ? markers, so the name goes into the session variable
				// that the query below reads.
				OdbcCommand setName = conn.CreateCommand();
				setName.CommandText = "SET @objectName = ?;";
				setName.Parameters.AddWithValue("@objectName", objectName);
				setName.ExecuteNonQuery();

				OdbcCommand qry = conn.CreateCommand();
				qry.CommandText =
@"
SELECT param_list,returns,body FROM mysql.proc WHERE db=DATABASE() AND name=@objectName;
";
				using (OdbcDataReader reader = qry.ExecuteReader())
					{
					// Only the first matching row is read.
					if (reader.Read())
						{
						string parameters = reader.GetString(reader.GetOrdinal("param_list"));
						// A comma inside parentheses, as in DECIMAL(10,2), belongs to the type and
						// does not split.
						arguments = Regex.Split(parameters, @",(?![^(]*\))").Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
						}
					reader.Close();
					}
				conn.Close();
				}
			if (arguments != null && arguments.Count > 0)
				{
				// Example: 'OUT arg1 VARCHAR(64), OUT arg2 VARCHAR(64)'
				int sortCount = 0;
				foreach (string arg in arguments)
					{
					++sortCount;
					// A leading IN, OUT or INOUT is the direction. After it, name is the text before
					// the first white space and type is everything after it, so "OUT arg1 VARCHAR(64)"
					// gives name "arg1" and type "VARCHAR(64)"; a piece with no white space is a
					// name with an empty type.
					string param = Regex.Replace(arg, @"^(IN|OUT|INOUT)\s+", "", RegexOptions.IgnoreCase);
					Match nameAndType = Regex.Match(param, @"^(\S+)\s*(.*)$", RegexOptions.Singleline);
					string name = nameAndType.Groups[1].Value;

					// Add throws if two parameters have the same name.
					attributes.Add(name, new AttributeValues());
					attributes[name].Add("name", name);
					attributes[name].Add("sortOrder", sortCount.ToString());
					attributes[name].Add("type", nameAndType.Groups[2].Value);
					}
				}

			return attributes;
		}


		/// <summary>
		/// Always throws; this connector lists no schemas.
		/// </summary>
		public AttributeValuesList GetSchemaAttributes(string schemaName)
		{
			throw new Exception("Not implemented");
		}


		/// <summary>
		/// False tells callers that the two comment lookups below return only empty results.
		/// </summary>
		public bool CanGetComments { get { return false; } }


		public Dictionary<string, string> GetExistingObjectAttributeComments(GroupType type, string objectName)
		{				
			return new Dictionary<string, string>();
		}


		public string GetExistingObjectComment(GroupType type, string objectName)
		{
			return string.Empty;
		}
	}
}
