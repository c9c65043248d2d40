/*
 * Keeps a model of a database's objects, grouped by kind, and merges fresh listings from a
 * DatabaseConnector into it. load takes the names of tables, views, stored procedures, functions
 * and schemas, filters them with regex include and exclude lists, adds new objects or revives
 * deleted ones, and refreshes each object's attributes through a getter delegate for its kind.
 * loadComments then copies comments already stored in the database onto objects and attributes
 * that have none. Both methods mark the session project as changed when anything was merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseNoteTaker.Connect;

namespace DatabaseNoteTaker.Model
{
    class DatabaseModel
    {
        public string Name { get; set; }
        public Comment Comment { get; set; }
        /// <summary>
        /// A group is created only when a load finds at least one object of that kind, so every
        /// lookup checks ContainsKey first.
        /// </summary>
        public SortedDictionary<GroupType, DatabaseGroup> Groups = new SortedDictionary<GroupType, DatabaseGroup>();
        /// <summary>
        /// A deleted object whose group type and name match an entry here stays deleted when it
        /// shows up again in a load.
        /// </summary>
        public List<DatabaseObjectId> ExcludedObjects = new List<DatabaseObjectId>();

        public DatabaseModel()
        {
            Name = "";
            Comment = new Comment("");
        }


        /// <summary>
        /// The results are combined with |= so that every kind is still merged after an earlier
        /// kind has reported changes. The same include and exclude patterns apply to names of every
        /// kind.
        /// </summary>
        internal void load(DatabaseConnector connector, List<string> includeFilter, List<string> excludeFilter)
        {
            bool hasChanges = false;
            hasChanges |= mergeGroupObjects(Filter(connector.GetTables(), includeFilter, excludeFilter),
                            GroupType.Table,
                            delegate(string objName) { return connector.GetTableAttributes(objName); });

            hasChanges |= mergeGroupObjects(Filter(connector.GetViews(), includeFilter, excludeFilter),
                            GroupType.View,
                            delegate(string objName) { return connector.GetViewAttributes(objName); });

            hasChanges |= mergeGroupObjects(Filter(connector.GetStoredProcedures(), includeFilter, excludeFilter),
                            GroupType.StoredProcedure,
                            delegate(string objName) { return connector.GetStoredProcedureAttributes(objName); });

            hasChanges |= mergeGroupObjects(Filter(connector.GetFunctions(), includeFilter, excludeFilter),
                            GroupType.Function, 
                            delegate(string objName) { return connector.GetFunctionAttributes(objName); });

            hasChanges |= mergeGroupObjects(Filter(connector.GetSchemas(), includeFilter, excludeFilter),
                            GroupType.Schema,
                            delegate(string objName) { return connector.GetSchemaAttributes(objName); });

            if (hasChanges)
            {
                // Only sets the flag and never clears it, so earlier unsaved changes are not lost
                // by a load that finds nothing new.
                MainWindow.Session.Project.HasChanges = true;
            }
        }

        /// <summary>
        /// Walks every GroupType value, including kinds that have no group yet; mergeLoadedComments
        /// skips those.
        /// </summary>
        internal bool loadComments(DatabaseConnector connector)
        {
            bool hasChanges = false;

            foreach (GroupType groupType in Enum.GetValues(typeof(GroupType)))
            {
                hasChanges |= mergeLoadedComments(groupType, connector);
            }

            if (hasChanges)
            {
                MainWindow.Session.Project.HasChanges = true;
            }
            return hasChanges;
        }

        private bool mergeLoadedComments(GroupType groupType, DatabaseConnector connector)
        {
            bool hasChanges = false;
            if (Groups.ContainsKey(groupType))
            {
                foreach (string objectName in Groups[groupType].Objects.Keys)
                {
                    string comment = connector.GetExistingObjectComment(groupType, objectName);
                    // A database comment only fills an empty model comment, so a comment already
                    // in the model is never overwritten, and a whitespace-only database comment is
                    // ignored.
                    if (comment.Trim().Length > 0 && Groups[groupType].Objects[objectName].Comment.HasValue == false)
                    {
                        Groups[groupType].Objects[objectName].Comment.Text = comment;
                        hasChanges = true;
                    }
                    Dictionary<string, string> attrComments = connector.GetExistingObjectAttributeComments(groupType, objectName);
                    foreach (string attrName in attrComments.Keys)
                    {
                        // Comments for attributes that the model does not know are dropped.
                        if (Groups[groupType].Objects[objectName].Attributes.ContainsKey(attrName))
                        {
                            // A missing entry is added with the database text as it is, without
                            // the blank check that object comments get.
                            if (!Groups[groupType].Objects[objectName].AttributeComments.ContainsKey(attrName))
                            {
                                Groups[groupType].Objects[objectName].AttributeComments.Add(attrName, new Comment(attrComments[attrName]));
                                hasChanges = true;
                            }
                            else if(Groups[groupType].Objects[objectName].AttributeComments[attrName].HasValue == false)
                            {
                                Groups[groupType].Objects[objectName].AttributeComments[attrName].Text = attrComments[attrName];
                                hasChanges = true;
                            }
                        }
                    }
                }
            }
            return hasChanges;
        }

        internal delegate AttributeValuesList ObjectAttributeGetter(string objectName);
        /// <summary>
        /// With an empty name list no group is created and false is returned, so a kind with
        /// nothing in the database adds no empty group.
        /// </summary>
        private bool mergeGroupObjects(List<string> objectNames, GroupType groupType, ObjectAttributeGetter getter)
        {
            bool hasChanges = false;
            if (objectNames.Count > 0)
            {
                if (!Groups.ContainsKey(groupType))
                {
                    Groups.Add(groupType, new DatabaseGroup(groupType));
                    hasChanges = true;
                }
                foreach (string objName in objectNames)
                {
                    DatabaseObject obj = null;

                    if (Groups[groupType].Objects.ContainsKey(objName))
                    {
                        obj = Groups[groupType].Objects[objName];
                        // Reviving a deleted object adds history but does not set hasChanges by
                        // itself; only the attribute update below can report it.
                        if (obj.Deleted)
                        {
                            if (ExcludedObjects.Where(x => x.GroupType == obj.GroupType && x.Name == obj.Name).Count() == 0)
                            {
                                obj.History.Add(new HistoryItem("Reloaded"));
                                obj.Deleted = false;
                            }
                        }
                    }
                    else
                    {
                        obj = new DatabaseObject(groupType) { Name = objName };
                        obj.History.Add(new HistoryItem("Loaded"));
                        Groups[groupType].Objects.Add(objName, obj);
                        hasChanges = true;
                    }

                    if (getter != null)
                    {
                        // Runs for existing and new objects alike, so attributes of objects
                        // already in the model are refreshed on every load.
                        hasChanges |= UpdateDatabaseObjectAttributes(getter, obj);
                    }
                }
            }
            return hasChanges;
        }

        /// <summary>
        /// Fetches the current attributes by object name and returns whatever obj.UpdateAttributes
        /// reports as changed.
        /// </summary>
        internal static bool UpdateDatabaseObjectAttributes(ObjectAttributeGetter getter, DatabaseObject obj)
        {
            AttributeValuesList attributes = getter(obj.Name);
            return obj.UpdateAttributes(attributes);
        }

        /// <summary>
        /// Keeps a name if it matches at least one include pattern, or if there are none, and
        /// matches no exclude pattern. Regex.Match is unanchored, so a pattern can match anywhere
        /// in the name. For example, with include "^dbo" and exclude "_tmp$", "dbo.Orders" is kept,
        /// while "dbo.Orders_tmp" and "sales.Items" are dropped.
        /// </summary>
        private List<string> Filter(List<string> list, List<string> includeFilter, List<string> excludeFilter)
        {
            List<string> res = new List<string>();
            foreach (string s in list)
            {
                bool add = true;

                if (includeFilter.Count > 0)
                {
                    bool included = false;
                    foreach (string pat in includeFilter)
                    {
                        if (System.Text.RegularExpressions.Regex.Match(s, pat).Success == true)
                        {
                            included = true;
                            break;
                        }
                    }
                    // Skips the exclude check entirely for names that no include pattern matched.
                    if (!included)
                        continue;
                }

                if (excludeFilter.Count > 0)
                {
                    foreach (string pat in excludeFilter)
                    {
                        if (System.Text.RegularExpressions.Regex.Match(s, pat).Success == true)
                        {
                            add = false;
                            break;
                        }
                    }
                }

                if (add)
                {
                    res.Add(s);
                }
            }
            return res;
        }

        internal delegate Dictionary<string, string> AttributeCommentGetter(string objectName);
    }
}
