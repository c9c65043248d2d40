using DatabaseNoteTaker.Connect.MySqlOdbc;
using DatabaseNoteTaker.Connect.SqlServer;

namespace DatabaseNoteTaker.Connect {
    class ConnectorUtils {
        /// <summary>
        /// Makes a new connector from the type name that NewProjectDialog lists and the project
        /// file stores; any other name, "" included, gives null.
        /// </summary>
        public static DatabaseConnector NewConnectorFromType(string connectorTypeName) {
            switch (connectorTypeName) {
                case SqlServerConnector.ConnectorTypeNameString:
                    return new SqlServerConnector();
                case MySqlOdbcConnector.ConnectorTypeNameString:
                    return new MySqlOdbcConnector();
            }
            return null;
        }
    }
}
