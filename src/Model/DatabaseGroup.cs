/*
 * Collects the database objects of one GroupType in a dictionary sorted by key. Static tables give
 * singular and plural display names for each GroupType.
 */
using System;
using System.Collections.Generic;

namespace DatabaseNoteTaker.Model
{
    class DatabaseGroup
    {
        public GroupType Type { get; set; }

        /// <summary>
        /// Enumeration yields objects in the default string order of their keys.
        /// </summary>
        public SortedDictionary<string, DatabaseObject> Objects = new SortedDictionary<string, DatabaseObject>();

        public DatabaseGroup(GroupType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// A GroupType with no entry here throws KeyNotFoundException when read through the
        /// indexer; the plural table below must be kept in step.
        /// </summary>
        public static Dictionary<GroupType, string> GroupTypeName = new Dictionary<GroupType, string>
        {
            {GroupType.Table, "Table"},
            {GroupType.StoredProcedure, "Stored Procedure"},
            {GroupType.Function, "Function"},
            {GroupType.View, "View"},
            {GroupType.Schema, "Schema"}
        };

        public static Dictionary<GroupType, string> GroupTypeNamePlural = new Dictionary<GroupType, string>
        {
            {GroupType.Table, "Tables"},
            {GroupType.StoredProcedure, "Stored Procedures"},
            {GroupType.Function, "Functions"},
            {GroupType.View, "Views"},
            {GroupType.Schema, "Schemas"}
        };
    }
}
