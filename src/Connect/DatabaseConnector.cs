/*
 * Contract for a database back end. It stores its connection settings as a sorted name-to-value
 * map and supplies an editor for them. It can test the connection, list each kind of object by
 * name and return the attributes of a named object. Reading existing comments is optional:
 * CanGetComments signals support, and the comment calls are keyed by GroupType plus object name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DatabaseNoteTaker.Model;

namespace DatabaseNoteTaker.Connect {
    public interface DatabaseConnector {
        String ConnectorTypeName { get; }

        void SetProperties(SortedDictionary<string, string> properties);
        SortedDictionary<string, string> GetProperties();
        DatabasePropertiesEditor CreateEditor();
        void TestConnection();

        List<string> GetTables();
        List<string> GetStoredProcedures();
        List<string> GetFunctions();
        List<string> GetSchemas();
        List<string> GetViews();

        AttributeValuesList GetTableAttributes(string tableName);
        AttributeValuesList GetStoredProcedureAttributes(string sprocName);
        AttributeValuesList GetFunctionAttributes(string functionName);
        AttributeValuesList GetSchemaAttributes(string schemaName);
        AttributeValuesList GetViewAttributes(string viewName);

        bool CanGetComments { get; }
        Dictionary<String, String> GetExistingObjectAttributeComments(GroupType type, String objectName);
        String GetExistingObjectComment(GroupType type, String objectName);
    }
}
