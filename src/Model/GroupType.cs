/*
 * The five kinds of database object the model groups by.
 */
using System.Windows.Documents;
using System.Xml.Serialization;

namespace DatabaseNoteTaker.Model {
    public enum GroupType {Table, StoredProcedure, Function, View, Schema }



}
