using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DatabaseNoteTaker.Misc;

namespace DatabaseNoteTaker.Model
{
    /// <summary>
    /// One documented database item: an object comment, per-attribute values and comments keyed by
    /// attribute name, and a change history. WriteXml and LoadFrom must stay symmetric.
    /// </summary>
    class DatabaseObject
    {
        public string Name { set; get; }
        public Comment Comment { set; get; }
        public AttributeValuesList Attributes { set; get; } // Attributes assigned to this object such as, "dead", "passed QC", "misnamed", "migrated", "backup", etc
        public Dictionary<string, Comment> AttributeComments { set; get; }
        public List<HistoryItem> History { set; get; }
        // This flags the object as being deleted, rather than delete it outright.
        public bool Deleted { get; set; }
        /// <summary>
        /// Timestamps are held in local time; WriteXml stores them as UTC in the sortable "s"
        /// format and LoadFrom converts them back.
        /// </summary>
        public DateTime Created = DateTime.Now;
        public DateTime CommentModified = DateTime.Now;
        public string CommentModifiedBy = String.Empty;
        public GroupType GroupType { get; set; }


        /// <summary>
        /// Create an empty database object
        /// </summary>
        /// <param name="type"></param>
        public DatabaseObject(GroupType type)
        {
            AttributeComments = new Dictionary<string, Comment>();
            Attributes = new AttributeValuesList();
            Comment = new Comment(String.Empty);
            History = new List<HistoryItem>();
            Deleted = false;
            GroupType = type;
        }

        /// <summary>
        /// Get an identifier that uniquely identifies this object. This contains its type, such as Database or View, and its UI name
        /// </summary>
        /// <returns></returns>
        public DatabaseObjectId GetIdentifier()
        {
            return new DatabaseObjectId(this.GroupType, Name);
        }

        /// <summary>
        /// Write this object out to XML and any other XML's we need
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="sortAttributesForUI">Sort attributes for UI rather than for consistent diffs with subversion. Attributes are sorted first by ordinal and then by name rather than by just the name</param>
        internal void WriteXml(XmlWriter writer, bool headerOnly = false, bool sortAttributesForUI = false, MarkdownSharp.Markdown md = null)
        {
            writer.WriteStartElement("Object");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Created", Created.ToUniversalTime().ToString("s"));
            writer.WriteAttributeString("CommentModified", CommentModified.ToUniversalTime().ToString("s"));
            writer.WriteAttributeString("CommentModifiedBy", CommentModifiedBy);

            // Only written when true; a missing attribute reads back as false.
            if (Deleted) writer.WriteAttributeString("Deleted", Deleted.ToString());
            // A header-only element carries the name and timestamps but no comment, attributes or
            // history.
            if (headerOnly)
            {
                writer.WriteEndElement();
                return;
            }
            // Create a list of changes for the history so we can merge our history for this comment with the current comment changes. 
            List<HistoryItem> newItems = new List<HistoryItem>();
            // The cast requires WhenChanged to hold a value whenever HasChanged is true.
            if (Comment.HasChanged) newItems.Add(new HistoryItem("Changed object comment", (DateTime)Comment.WhenChanged));
            if (Comment.HasValue)
            {
                writer.WriteStartElement("Comment");
                // With a Markdown instance the object comment is written as HTML, while attribute
                // comments below are always written as raw text.
                if (md == null)
                    writer.WriteString(Comment.Text);
                else
                    writer.WriteString(md.Transform(Comment.Text));
                writer.WriteEndElement();
            }

            List<string> attributeOrder;
            // The UI sort reads each attribute's "name" entry, so every AttributeValues must carry
            // one; LoadFrom keeps it because it copies all XML attributes.
            if (sortAttributesForUI) attributeOrder = DatabaseNoteTaker.Misc.Utils.SortAttributesForUI(Attributes).Select(x => x["name"]).ToList();
            else attributeOrder = Attributes.Keys.ToList();
            foreach (string name in attributeOrder)
                if (AttributeComments.ContainsKey(name) && AttributeComments[name].HasChanged) newItems.Add(new HistoryItem(name + " comment changed"));
            writer.WriteStartElement("Attributes");
            foreach (string name in attributeOrder)
            {
                writer.WriteStartElement("Attribute");
                // Every stored key, including "name", "created" and "modified", becomes an XML
                // attribute, so keys must be valid XML attribute names.
                foreach (string key in Attributes[name].Keys)
                {
                    writer.WriteAttributeString(key, Attributes[name][key]);
                }
                if ((AttributeComments.ContainsKey(name)) && (AttributeComments[name].HasValue))
                {
                    writer.WriteStartElement("Comment");
                    writer.WriteString(AttributeComments[name].Text);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); //End Attributes

            // When the project does not save history, existing records are left out of the file as
            // well as new ones.
            if (History.Count + newItems.Count > 0 && MainWindow.Session.Project.saveObjectHistory)
            {
                writer.WriteStartElement("History");
                foreach (HistoryItem item in History)
                {
                    // Stored records come before this save's records, keeping them in the order
                    // they were added.
                    WriteHistoryItem(writer, item);
                }
                foreach (HistoryItem item in newItems)
                {
                    WriteHistoryItem(writer, item);
                }
                writer.WriteEndElement(); // End History
            }

            writer.WriteEndElement(); //End Object
        }

        private static void WriteHistoryItem(XmlWriter writer, HistoryItem historyItem)
        {
            writer.WriteStartElement("Record");
            writer.WriteAttributeString("When", historyItem.When.ToUniversalTime().ToString("s"));
            writer.WriteAttributeString("Who", historyItem.Who);
            writer.WriteAttributeString("Description", historyItem.Description);
            writer.WriteEndElement();
        }

        internal void LoadFrom(XmlNode node)
        {
            // Only Name is required; the other header attributes keep their constructor defaults
            // when absent.
            if (node.Attributes["Name"] == null) throw new Exception("Object has no Name");
            Name = node.Attributes["Name"].Value;
            // Marking the parsed value as UTC reverses the ToUniversalTime done in WriteXml.
            if (node.Attributes["Created"] != null) Created = DateTime.SpecifyKind(DateTime.Parse(node.Attributes["Created"].Value), DateTimeKind.Utc).ToLocalTime();
            if (node.Attributes["CommentModified"] != null) CommentModified = DateTime.SpecifyKind(DateTime.Parse(node.Attributes["CommentModified"].Value), DateTimeKind.Utc).ToLocalTime();
            if (node.Attributes["CommentModifiedBy"] != null) CommentModifiedBy = node.Attributes["CommentModifiedBy"].Value;
            if (node.Attributes["Deleted"] != null) Deleted = Convert.ToBoolean(node.Attributes["Deleted"].Value);

            XmlNode attributes = node.SelectSingleNode("Attributes");
            if (attributes != null)
            {
                foreach (XmlNode xmlNode in attributes.SelectNodes("Attribute"))
                {
                    if (xmlNode.Attributes["name"] == null) throw new Exception("Object attribute for 'name' does not exist");
                    string name = xmlNode.Attributes["name"].Value;
                    AttributeValues values = new AttributeValues();
                    foreach (XmlAttribute attribValue in xmlNode.Attributes)
                    {
                        values.Add(attribValue.Name, attribValue.Value);
                    }
                    Attributes.Add(name, values);
                    XmlNode comment = xmlNode.SelectSingleNode("Comment");
                    if (comment != null)
                    {
                        AttributeComments.Add(name, new Comment(comment.InnerText));
                    }
                }
            }

            XmlNode objectComment = node.SelectSingleNode("Comment");
            if (objectComment != null)
            {
                Comment = new Comment(objectComment.InnerText);
            }

            XmlNode xNodeHistory = node.SelectSingleNode("History");
            if (xNodeHistory != null)
            {
                foreach (XmlNode xNodeHist in xNodeHistory.SelectNodes("Record"))
                {
                    // Each Record must have Description, Who and When, or reading it throws.
                    History.Add(new HistoryItem(xNodeHist.Attributes["Description"].Value,
                        xNodeHist.Attributes["Who"].Value,
                        DateTime.SpecifyKind(DateTime.Parse(xNodeHist.Attributes["When"].Value), DateTimeKind.Utc).ToLocalTime()
                        ));
                }
            }

        }

        /// <summary>
        /// Update the object with a new list of attribute values
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns>boolean if the attribute list or it's values have changed</returns>
        internal bool UpdateAttributes(AttributeValuesList attributes)
        {
            // An object with no attributes yet gets one summary history record instead of one per
            // attribute.
            bool newObject = Attributes.Count == 0;
            bool hasChanged = false;
            foreach (string name in attributes.Keys)
            {
                if (!Attributes.ContainsKey(name))
                {
                    Attributes.Add(name, new AttributeValues());
                    if (!newObject) History.Add(new HistoryItem("Loaded " + name));
                    // Set before the incoming values are copied, so an incoming "created" key
                    // overwrites this stamp.
                    Attributes[name]["created"] = DateTime.Now.ToUniversalTime().ToString("s");
                    hasChanged = true;
                }
                // Incoming keys are only added or overwritten; keys and attribute names missing
                // from the incoming list are kept.
                foreach (string attrib in attributes[name].Keys)
                {
                    if (!Attributes[name].ContainsKey(attrib))
                    {
                        Attributes[name].Add(attrib, attributes[name][attrib]);
                        Attributes[name]["modified"] = DateTime.Now.ToUniversalTime().ToString("s");
                        hasChanged = true;
                    }
                    else
                    {
                        // String.Compare is case-sensitive and culture-sensitive.
                        if (String.Compare(Attributes[name][attrib], attributes[name][attrib]) != 0)
                        {
                            Attributes[name][attrib] = attributes[name][attrib];
                            Attributes[name]["modified"] = DateTime.Now.ToUniversalTime().ToString("s");
                            hasChanged = true;
                        }
                    }
                }
            }
            // For example, loading 5 attributes onto an empty object records only "Loaded 5
            // attributes".
            if (newObject && Attributes.Count > 0) History.Add(new HistoryItem("Loaded " + Attributes.Count + " attributes")); // Else if this is the first time this is loaded, simplify the history text
            return hasChanged;
        }

        /// <summary>
        /// Return a percentage of completeness based on statistics about attribute comments and the object
        /// comments. We count the number of comments out of the number of places there can be comments. The
        /// formula is 1 for the object comment plus 1 for each attribute = total; completed is 1 for the object comment and 1 for each attribute comment with a value.
        /// If there are no comments, thus nothing filled out, return 0.
        /// </summary>
        /// <returns></returns>
        internal double Completeness()
        {
            // The result is a fraction from 0 to 1. For example, an object comment plus comments
            // on 2 of 4 attributes gives 3 / (1 + 4) = 0.6.
            int completed = 0, total = 0;

            if (Comment.HasValue) completed++;

            foreach (string name in Attributes.Keys)
                if (AttributeComments.ContainsKey(name) && AttributeComments[name].HasValue) completed++;

            // With nothing filled in, 0 is returned before dividing. An object with a comment and
            // no attributes scores 1.0.
            if (completed == 0) return 0;
            return (double)completed / (total + 1 + Attributes.Keys.Count);
        }
    }
}
