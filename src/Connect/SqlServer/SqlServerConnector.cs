/*
 * Connects to Microsoft SQL Server to list user tables, views, stored procedures, functions and
 * schemas, describe their columns or parameters, and read MS_Description extended properties as
 * existing comments. Every query method builds a fresh SqlConnection from the stored property
 * dictionary through CreateConnectionFromProperties, opens it, runs one or two commands and
 * disposes it before returning. Listing methods return names as "schema.name", and the per-object
 * methods take that same form back and split it into schema and object parameters. Under SQL
 * authentication with no stored password, the builder prompts on the UI thread and writes the
 * entered password into the shared dictionary, so later calls do not prompt again.
 */
using System.Collections.Generic;
using DatabaseNoteTaker.Controls;
using DatabaseNoteTaker.Dialogs;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Text;
using System.Data.SqlTypes;
using System.Windows.Threading;

namespace DatabaseNoteTaker.Connect.SqlServer {
    class SqlServerConnector : DatabaseConnector {

        /// <summary>
        /// Property key whose value selects the login mode: "sqlserver" in any letter case means
        /// SQL Server authentication with user and password, while a missing key or any other value
        /// means Windows integrated security.
        /// </summary>
        public static string AuthType = "AuthType";

        public const string ConnectorTypeNameString = @"Microsoft SQL Server";

        #region DatabaseConnector Members

        public string ConnectorTypeName {
            get { return ConnectorTypeNameString; }
        }

        /// <summary>
        /// Holds the very dictionary passed to SetProperties, not a copy, so a password filled in
        /// by the prompt in CreateConnectionFromProperties also lands in the caller's dictionary.
        /// </summary>
        private SortedDictionary<string, string> Properties = new SortedDictionary<string, string>();

        public SqlServerConnector() {
        }

        /// <summary>
        /// Each read builds a new, unopened connection, so the caller must open it and own its
        /// disposal; the query methods do both inside a using block.
        /// </summary>
        private SqlConnection CreateConnection {
            get {
                return CreateConnectionFromProperties(Properties);
            }
        }

        /// <summary>
        /// Builds a connection string from the property keys and returns an unopened SqlConnection.
        /// Example: Server "srv", Database "db", AuthType "SqlServer", User "u", Password "p" gives
        /// "Data Source=srv; Initial Catalog=db; User ID=u; Password=p; ", while the same without
        /// AuthType gives "Data Source=srv; Integrated Security=SSPI;". Throws if the server key is
        /// absent, or, under SQL authentication, if the user key is absent or no password key
        /// exists after prompting.
        /// </summary>
        static internal SqlConnection CreateConnectionFromProperties(SortedDictionary<string, string> properties) {
            bool sqlAuth = properties.ContainsKey(AuthType) && string.Compare(properties[AuthType], @"sqlserver", true) == 0;

            // The server is checked first, so a missing server fails before any password prompt
            // can appear.
            if (!properties.ContainsKey(ConnectorPropertiesKeys.ServerKey)) {
                throw new System.Exception(string.Format(@"Sql server connection requires {0}", ConnectorPropertiesKeys.ServerKey));
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"Data Source={0}; ", properties[ConnectorPropertiesKeys.ServerKey]);
            // A database value that is blank after trimming is left out of the string, so the
            // connection uses the login's default database.
            if (properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) && properties[ConnectorPropertiesKeys.DatabaseKey].Trim().Length > 0) {
                sb.AppendFormat(@"Initial Catalog={0}; ", properties[ConnectorPropertiesKeys.DatabaseKey]);
            }

            if (sqlAuth) {
                // Only the presence of the user key is checked; an empty user name still reaches
                // the connection string.
                if (!properties.ContainsKey(ConnectorPropertiesKeys.UserKey)) {
                    throw new System.Exception(string.Format(@"Sql server connection requires {0}", ConnectorPropertiesKeys.UserKey));
                }
                // A missing or empty password triggers the prompt; a stored non-empty password is
                // used without asking.
                if (!properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey) || properties[ConnectorPropertiesKeys.PasswordKey].Length == 0) {
                    // Invoke blocks until the prompt has run on the UI thread, so the lines below
                    // read the password typed.
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Send,
                        new System.Action(() => {
                            PasswordDialog pwd = new PasswordDialog();
                            // The database name is optional, so without one the prompt names
                            // the server.
                            pwd.theInfo.Content = @"Password required for '" + properties[properties.ContainsKey(ConnectorPropertiesKeys.DatabaseKey) ? ConnectorPropertiesKeys.DatabaseKey : ConnectorPropertiesKeys.ServerKey] + @"'";
                            // Only a dialog result of true stores the password; cancelling or
                            // closing the dialog leaves the dictionary unchanged.
                            bool? result = pwd.ShowDialog();
                            if (result == true && result.HasValue) {
                                properties[ConnectorPropertiesKeys.PasswordKey] = pwd.thePassword.Password;
                            }
                        }));
                    // Cancelled with no password key ever set.
                    if (!properties.ContainsKey(ConnectorPropertiesKeys.PasswordKey)) {
                        throw new System.Exception(string.Format(@"Sql server connection requires {0}", ConnectorPropertiesKeys.PasswordKey));
                    }
                }

                // If the password key existed with an empty value and the prompt was cancelled, no
                // exception is thrown and the empty password goes into the string.
                sb.AppendFormat(@"User ID={0}; ", properties[ConnectorPropertiesKeys.UserKey]);
                sb.AppendFormat(@"Password={0}; ", properties[ConnectorPropertiesKeys.PasswordKey]);
            }
            else {
                sb.Append(@"Integrated Security=SSPI;");
            }
            // The connection is returned closed; opening it, and any login failure that follows,
            // is left to the caller.
            return new SqlConnection(sb.ToString());
        }

        /// <summary>
        /// Returns a new editor on each call; this connector's current properties are not passed to
        /// it here.
        /// </summary>
        public DatabasePropertiesEditor CreateEditor() {
            SqlServerDatabasePropertiesEditor editor = new SqlServerDatabasePropertiesEditor();
            return editor;
        }

        /// <summary>
        /// Stores the reference itself, so later changes the caller makes to that dictionary affect
        /// the next connection built.
        /// </summary>
        public void SetProperties(SortedDictionary<string, string> properties) {
            Properties = properties;
        }

        public SortedDictionary<string, string> GetProperties() {
            return Properties;
        }

        /// <summary>
        /// Returns silently when the server accepts the login and the query runs; any connection or
        /// query failure propagates to the caller as an exception.
        /// </summary>
        public void TestConnection() {
            // The using block disposes the connection even when Open or the query throws.
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                // The rows are never read; running the statement is enough to show the catalog
                // views can be queried with these credentials.
                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"SELECT * FROM INFORMATION_SCHEMA.TABLES";
                query.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists user tables as "schema.name", for example "dbo.Orders"; objects flagged
        /// IsMSShipped are filtered out, and the diagram table sysdiagrams is also excluded by
        /// name.
        /// </summary>
        public List<string> GetTables() {
            List<string> tables = new List<string>();
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT SCHEMA_NAME(schema_id) + '.' + name AS name
FROM sys.tables
WHERE OBJECTPROPERTY(object_id, 'IsMSShipped') = 0
AND NAME NOT IN (
    'sysdiagrams'
)
ORDER BY name
";
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        tables.Add(reader[0].ToString());
                    }
                    reader.Close();
                }
                conn.Close();
            }
            return tables;
        }

        /// <summary>
        /// Same shape as GetTables but over sys.views; nothing is excluded beyond the IsMSShipped
        /// filter.
        /// </summary>
        public List<string> GetViews() {
            List<string> views = new List<string>();
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT SCHEMA_NAME(schema_id) + '.' + name AS name
FROM sys.views
WHERE OBJECTPROPERTY(object_id, 'IsMSShipped') = 0
ORDER BY name
";
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        views.Add(reader[0].ToString());
                    }
                    reader.Close();
                }
                conn.Close();
            }
            return views;
        }

        /// <summary>
        /// Lists user stored procedures as "schema.name"; besides the IsMSShipped filter, the
        /// procedures that support database diagrams are excluded by name.
        /// </summary>
        public List<string> GetStoredProcedures() {
            List<string> storedProcedures = new List<string>();
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT SCHEMA_NAME(schema_id) + '.' + name AS name
FROM sys.procedures
WHERE OBJECTPROPERTY(object_id, 'IsMSShipped') = 0
AND NAME NOT IN (
    'sp_alterdiagram',
    'sp_creatediagram',
    'sp_dropdiagram',
    'sp_helpdiagramdefinition',
    'sp_helpdiagrams',
    'sp_renamediagram',
    'sp_upgraddiagrams'
)
ORDER BY name
";
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        storedProcedures.Add(reader[0].ToString());
                    }
                    reader.Close();
                }
                conn.Close();
            }
            return storedProcedures;
        }

        /// <summary>
        /// The type codes cover scalar (FN), inline table-valued (IF) and multi-statement
        /// table-valued (TF) functions plus the CLR aggregate, scalar and table-valued kinds (AF,
        /// FS, FT); fn_diagramobjects is excluded by name.
        /// </summary>
        public List<string> GetFunctions() {
            List<string> functions = new List<string>();
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT SCHEMA_NAME(schema_id) + '.' + name AS name
FROM sys.objects
WHERE type IN ('FN','IF', 'TF','AF','FS','FT') 
AND OBJECTPROPERTY(object_id, 'IsMSShipped') = 0
AND name NOT IN ('fn_diagramobjects')
ORDER BY name
";
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        functions.Add(reader[0].ToString());
                    }
                    reader.Close();
                }
                conn.Close();
            }
            return functions;
        }

        /// <summary>
        /// Returns bare schema names rather than "schema.name", in no guaranteed order since the
        /// query has no ORDER BY; built-in schemas and fixed database role schemas are excluded,
        /// but db_owner sits inside a SQL comment and so is still returned.
        /// </summary>
        public List<string> GetSchemas() {
            List<string> values = new List<string>();
            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA
WHERE SCHEMA_NAME NOT IN (
    'INFORMATION_SCHEMA',
    'sys',
    'guest',
    'db_accessadmin',
    'db_backupoperator',
    'db_datareader',
    'db_datawriter',
    'db_ddladmin',
    'db_denydatareader',
    'db_denydatawriter',
    /*'db_owner',*/
    'db_securityadmin'
)
";
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        values.Add(reader[0].ToString());
                    }
                    reader.Close();
                }
                conn.Close();
            }
            return values;
        }

        /// <summary>
        /// Returns one entry per column keyed by column name, each holding name, sortOrder, type
        /// and null, plus pk set to "true" for primary key columns. The name must split into
        /// exactly two parts, used as schema and table; a name that matches no table yields an
        /// empty list rather than an error.
        /// </summary>
        public AttributeValuesList GetTableAttributes(string tableName) {
            AttributeValuesList attributes = new AttributeValuesList();

            string[] parts = Utils.separateSchemaAndObject(tableName);
            if (parts.Length != 2) {
                throw new System.Exception(@"Table " + tableName + @" is not of form schema.table");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand tableAttributeQuery = conn.CreateCommand();
                // Rows arrive ordered by column name, while sortOrder keeps each column's position
                // in the table, so a consumer can restore table order from it.
                tableAttributeQuery.CommandText = @"
SELECT COLUMN_NAME,ORDINAL_POSITION,COLUMN_DEFAULT,CASE IS_NULLABLE WHEN 'YES' THEN 'null' ELSE 'not null' END AS NULLABLE,DATA_TYPE,COLLATION_NAME,CHARACTER_MAXIMUM_LENGTH 
FROM INFORMATION_SCHEMA.COLUMNS 
WHERE TABLE_NAME=@table 
AND TABLE_SCHEMA=@schema
ORDER BY COLUMN_NAME;
";

                tableAttributeQuery.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"table", parts[1]));
                using (SqlDataReader tableReader = tableAttributeQuery.ExecuteReader()) {
                    while (tableReader.Read()) {
                        string colName = tableReader.GetString(tableReader.GetOrdinal(@"COLUMN_NAME"));
                        attributes.Add(colName, new AttributeValues());

                        attributes[colName].Add(@"name", colName);
                        attributes[colName].Add(@"sortOrder", tableReader[tableReader.GetOrdinal(@"ORDINAL_POSITION")].ToString());

                        // GetSqlInt32 lets a NULL length, as non-character types report, be tested
                        // with IsNull instead of throwing on read.
                        SqlInt32 character_maximum_length = tableReader.GetSqlInt32(tableReader.GetOrdinal(@"CHARACTER_MAXIMUM_LENGTH"));

                        // Example: DATA_TYPE "nvarchar" with length 50 gives "nvarchar(50)"; "int"
                        // has a NULL length and stays "int"; a length of 20000 or more gets no
                        // suffix.
                        attributes[colName].Add(@"type",
                                tableReader.GetString(tableReader.GetOrdinal(@"DATA_TYPE")) +
                                                        (!character_maximum_length.IsNull && character_maximum_length.Value < 20000
                                                         ? "(" + character_maximum_length.Value.ToString() + ")"
                                                         : ""));
                        // The value is already "null" or "not null", mapped from IS_NULLABLE by
                        // the CASE in the query.
                        attributes[colName].Add(@"null", tableReader.GetString(tableReader.GetOrdinal(@"NULLABLE")));
                    }

                    tableReader.Close();
                }

                // Get primary key attributes
                tableAttributeQuery = conn.CreateCommand();
                // sp_pkeys takes the table name first and the owner second, so the placeholders
                // appear in that positional order whatever order the parameters are added in.
                tableAttributeQuery.CommandText = @"EXEC sp_pkeys @table, @schema;";
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"table", parts[1]));
                using (SqlDataReader tableReader = tableAttributeQuery.ExecuteReader()) {
                    while (tableReader.Read()) {
                        string colName = tableReader.GetString(tableReader.GetOrdinal(@"COLUMN_NAME"));
                        // Only columns found by the first query get the pk flag; a key column
                        // missing from that result is skipped rather than creating a partial
                        // entry.
                        if (attributes.ContainsKey(colName)) {
                            attributes[colName].Add(@"pk", @"true");
                        }
                    }

                    tableReader.Close();
                }

                conn.Close();
            }

            return attributes;
        }

        /// <summary>
        /// Describes a view's columns exactly as GetTableAttributes does for tables, but with no
        /// primary key step, so no entry carries pk.
        /// </summary>
        public AttributeValuesList GetViewAttributes(string viewName) {
            AttributeValuesList attributes = new AttributeValuesList();

            string[] parts = Utils.separateSchemaAndObject(viewName);
            if (parts.Length != 2) {
                throw new System.Exception(@"View " + viewName + @" is not of form schema.table");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand tableAttributeQuery = conn.CreateCommand();
                tableAttributeQuery.CommandText = @"
SELECT COLUMN_NAME,ORDINAL_POSITION,COLUMN_DEFAULT,CASE IS_NULLABLE WHEN 'YES' THEN 'null' ELSE 'not null' END AS NULLABLE,DATA_TYPE,COLLATION_NAME,CHARACTER_MAXIMUM_LENGTH 
FROM INFORMATION_SCHEMA.COLUMNS 
WHERE TABLE_NAME=@view 
AND TABLE_SCHEMA=@schema
ORDER BY COLUMN_NAME;
";
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"view", parts[1]));
                using (SqlDataReader tableReader = tableAttributeQuery.ExecuteReader()) {
                    while (tableReader.Read()) {
                        string colName = tableReader.GetString(tableReader.GetOrdinal(@"COLUMN_NAME"));
                        attributes.Add(colName, new AttributeValues());

                        attributes[colName].Add(@"name", colName);
                        attributes[colName].Add(@"sortOrder", tableReader[tableReader.GetOrdinal(@"ORDINAL_POSITION")].ToString());

                        SqlInt32 character_maximum_length = tableReader.GetSqlInt32(tableReader.GetOrdinal(@"CHARACTER_MAXIMUM_LENGTH"));

                        attributes[colName].Add(@"type",
                                tableReader.GetString(tableReader.GetOrdinal(@"DATA_TYPE")) +
                                                        (!character_maximum_length.IsNull && character_maximum_length.Value < 20000
                                                         ? "(" + character_maximum_length.Value.ToString() + ")"
                                                         : ""));
                        attributes[colName].Add(@"null", tableReader.GetString(tableReader.GetOrdinal(@"NULLABLE")));
                    }

                    tableReader.Close();
                }

                conn.Close();
            }

            return attributes;
        }

        /// <summary>
        /// Describes a procedure's parameters keyed by parameter name, which in sys.parameters
        /// includes the leading @, with sortOrder taken from parameter_id and type from TYPE_NAME
        /// of the user type. A name that must split into schema and procedure but matches nothing
        /// yields an empty list.
        /// </summary>
        public AttributeValuesList GetStoredProcedureAttributes(string sprocName) {
            AttributeValuesList attributes = new AttributeValuesList();

            string[] parts = Utils.separateSchemaAndObject(sprocName);
            if (parts.Length != 2) {
                throw new System.Exception(@"Sproc " + sprocName + @" is not of form schema.sproc");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT P.parameter_id AS [ParameterID],
P.name AS [ParameterName],
TYPE_NAME(P.user_type_id) AS [DataType],
P.max_length AS [MaxBytes],
P.is_output AS [IsOutPutParameter]
FROM sys.objects AS SO
INNER JOIN sys.parameters AS P ON SO.OBJECT_ID = P.OBJECT_ID
WHERE SO.OBJECT_ID IN ( 
	SELECT OBJECT_ID FROM sys.objects WHERE TYPE IN ('P')
)
AND SCHEMA_NAME(SCHEMA_ID) = @schema
AND SO.name = @sproc
ORDER BY P.parameter_id,  P.name
";
                query.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                query.Parameters.Add(new SqlParameter(@"sproc", parts[1]));
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        string pname = reader.GetString(reader.GetOrdinal(@"ParameterName"));
                        attributes.Add(pname, new AttributeValues());

                        attributes[pname].Add(@"name", pname);
                        attributes[pname].Add(@"sortOrder", reader[reader.GetOrdinal(@"ParameterID")].ToString());
                        attributes[pname].Add(@"type", reader.GetString(reader.GetOrdinal(@"DataType")));
                    }

                    reader.Close();
                }

                conn.Close();
            }

            return attributes;
        }

        /// <summary>
        /// Works like GetStoredProcedureAttributes but matches the function type codes; despite
        /// their aliases, FunctionID and FunctionName hold the parameter id and parameter name.
        /// </summary>
        public AttributeValuesList GetFunctionAttributes(string functionName) {
            AttributeValuesList attributes = new AttributeValuesList();

            string[] parts = Utils.separateSchemaAndObject(functionName);
            if (parts.Length != 2) {
                throw new System.Exception(@"Function " + functionName + @" is not of form schema.function");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand query = conn.CreateCommand();
                query.CommandText = @"
SELECT P.parameter_id AS [FunctionID],
P.name AS [FunctionName],
TYPE_NAME(P.user_type_id) AS [DataType],
P.max_length AS [MaxBytes],
P.is_output AS [IsOutPutParameter]
FROM sys.objects AS SO
INNER JOIN sys.parameters AS P ON SO.OBJECT_ID = P.OBJECT_ID
WHERE SO.OBJECT_ID IN ( 
	SELECT OBJECT_ID FROM sys.objects WHERE TYPE IN ('FN','FS','FT','IF','TF')
)
AND SCHEMA_NAME(SCHEMA_ID) = @schema
AND SO.name = @function
ORDER BY P.parameter_id,  P.name
";
                query.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                query.Parameters.Add(new SqlParameter(@"function", parts[1]));
                using (SqlDataReader reader = query.ExecuteReader()) {
                    while (reader.Read()) {
                        string pname = reader.GetString(reader.GetOrdinal(@"FunctionName"));
                        attributes.Add(pname, new AttributeValues());

                        attributes[pname].Add(@"name", pname);
                        attributes[pname].Add(@"sortOrder", reader[reader.GetOrdinal(@"FunctionID")].ToString());
                        attributes[pname].Add(@"type", reader.GetString(reader.GetOrdinal(@"DataType")));
                    }

                    reader.Close();
                }

                conn.Close();
            }

            return attributes;
        }

        /// <summary>
        /// Returns an empty list without opening a connection.
        /// </summary>
        public AttributeValuesList GetSchemaAttributes(string schemaName) {
            AttributeValuesList attributes = new AttributeValuesList();

            return attributes;
        }

        /// <summary>
        /// Tells callers that the two GetExisting comment methods below can be used with this
        /// connector.
        /// </summary>
        public bool CanGetComments {
            get { return true; }
        }

        /// <summary>
        /// Only tables are handled: each column's MS_Description becomes an entry keyed by column
        /// name, and any other group type returns an empty dictionary without querying.
        /// </summary>
        public Dictionary<string,string> GetExistingObjectAttributeComments(GroupType type, string objectName) {
            Dictionary<string, string> commentList = new Dictionary<string, string>();

            switch (type) {
                case GroupType.Table:
                    GetExistingObjectAttributeCommentsWorker(objectName, commentList, @"
SELECT objname AS attributeName, value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, 'table', @object, 'column', default)
WHERE objType='COLUMN' AND name='MS_Description'
ORDER BY objname
");
                    break;
            }
            return commentList;
        }

        private void GetExistingObjectAttributeCommentsWorker(string objectName, Dictionary<string, string> list, string commandText) {
            string[] parts = Utils.separateSchemaAndObject(objectName);
            if (parts.Length != 2) {
                throw new System.Exception(@"Object " + objectName + @" is not of form schema.object");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand tableAttributeQuery = conn.CreateCommand();

                tableAttributeQuery.CommandText = commandText;
                
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                tableAttributeQuery.Parameters.Add(new SqlParameter(@"object", parts[1]));

                using (SqlDataReader tableReader = tableAttributeQuery.ExecuteReader()) {
                    while (tableReader.Read()) {
                        list.Add(tableReader.GetString(tableReader.GetOrdinal(@"attributeName")), tableReader.GetString(tableReader.GetOrdinal(@"attributeValue")));
                    }

                    tableReader.Close();
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Reads the object's own MS_Description, choosing the fn_listextendedproperty level type
        /// from the group type; schemas query only the schema level, so their name is not required
        /// to split in two. Unhandled group types return an empty string.
        /// </summary>
        public string GetExistingObjectComment(GroupType type, string objectName) {
            switch (type) {
                case GroupType.Table:
                    return GetExistingObjectCommentWorker(objectName, @"
SELECT value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, 'table', @object, default, default)
WHERE objType='TABLE' AND name='MS_Description'
", true);
                case GroupType.StoredProcedure:
                    return GetExistingObjectCommentWorker(objectName, @"
SELECT value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, 'procedure', @object, default, default)
WHERE objType='PROCEDURE' AND name='MS_Description'
", true);
                case GroupType.Function:
                    return GetExistingObjectCommentWorker(objectName, @"
SELECT value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, 'function', @object, default, default)
WHERE objType='FUNCTION' AND name='MS_Description'
", true);
                case GroupType.View:
                    return GetExistingObjectCommentWorker(objectName, @"
SELECT value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, 'view', @object, default, default)
WHERE objType='VIEW' AND name='MS_Description'
", true);
                case GroupType.Schema:
                    return GetExistingObjectCommentWorker(objectName, @"
SELECT value as attributeValue
FROM fn_listextendedproperty (NULL, 'schema', @schema, default, default, default, default)
WHERE objType='SCHEMA' AND name='MS_Description'
", false);
            }
            return string.Empty;
        }

        private string GetExistingObjectCommentWorker(string objectName, string commandText, bool splitSchema) {
            string value = string.Empty;
            string[] parts = Utils.separateSchemaAndObject(objectName);
            if (splitSchema && parts.Length != 2) {
                throw new System.Exception(@"Object " + objectName + @" is not of form schema.object");
            }

            using (SqlConnection conn = CreateConnection) {
                conn.Open();

                SqlCommand commentQuery = conn.CreateCommand();

                commentQuery.CommandText = commandText;

                commentQuery.Parameters.Add(new SqlParameter(@"schema", parts[0]));
                if (parts.Length > 1) {
                    commentQuery.Parameters.Add(new SqlParameter(@"object", parts[1]));
                }

                using (SqlDataReader commentReader = commentQuery.ExecuteReader()) {
                    while (commentReader.Read()) {
                        // Each row overwrites value, so if several rows matched, the last one read
                        // wins.
                        value = commentReader.GetString(commentReader.GetOrdinal(@"attributeValue"));
                    }

                    commentReader.Close();
                }

                conn.Close();
            }

            return value;
        }

        #endregion
    }
}
