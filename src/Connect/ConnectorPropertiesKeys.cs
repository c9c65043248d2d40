namespace DatabaseNoteTaker.Connect {
    /// <summary>
    /// Keys of a connector's settings map. DatabaseProject writes each one as an XML element
    /// under Connection, so each must be a distinct valid element name.
    /// </summary>
    class ConnectorPropertiesKeys {
        public static string ServerKey = "Server";
        public static string DatabaseKey = "Database";
        public static string UserKey = "User";
        public static string PasswordKey = "Password";
        public static string PortKey = "Port";
        public static string StorePassword = "StorePassword";
    }
}
