/*
 * One row showing a single attribute of an object: its name, primary-key marker, type, nullability
 * and comment. The raw name is kept in Tag, and the row's context menu passes it to the owning
 * ObjectEditor for deletion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DatabaseNoteTaker.Panels;
using DatabaseNoteTaker.Misc;
using DatabaseNoteTaker.Model;

namespace DatabaseNoteTaker.Controls
{
    /// <summary>
    /// Interaction logic for ObjectAttributeRow.xaml
    /// </summary>
    public partial class ObjectAttributeRow : UserControl
    {
        public ObjectEditor Editor;
        public ObjectAttributeRow(AttributeValues attributeProperties,string comment, ObjectEditor editor)
        {
            InitializeComponent();
            Editor = editor;
            // Tag keeps the unescaped name because the label text below is altered, and deletion
            // must use the real name.
            this.Tag = attributeProperties["name"];
            // WPF labels treat a single underscore as an access-key marker, so underscores are
            // doubled. For example, "user_id" becomes "user__id", which displays as user_id.
            attribName.Content = attributeProperties["name"].Replace("_", "__");
            attribName.ToolTip = attributeProperties["name"];

            // The marker shows only when a "pk" entry equals "true" ignoring case, so "TRUE"
            // counts, and a missing key hides it.
            if (attributeProperties.ContainsKey("pk") && string.Compare(attributeProperties["pk"], "true", true) == 0)
            {
                pk.Visibility =  System.Windows.Visibility.Visible;
            }
            else
            {
                pk.Visibility = System.Windows.Visibility.Collapsed;
            }
            type.Content = attributeProperties.ContainsKey("type") ? attributeProperties["type"] : String.Empty;
            type.ToolTip = type.Content;
            nullable.Content = attributeProperties.ContainsKey("null") ? attributeProperties["null"] : String.Empty;
            attribComment.Text = comment;
        }

        private void UserControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // This reuses the escaped label text. A menu header also reads access keys, so the
            // name appears with single underscores.
            this.deleteMenuItem.Header = "Remove " + Convert.ToString(attribName.Content);
        }

        private void deleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Editor.DeleteAttribute((string)this.Tag);
        }
    }
}
