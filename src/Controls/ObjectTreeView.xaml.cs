/*
 * Shows the project's database model as a WPF tree with a model root, one folder per group type
 * and then the objects, filtered by the session's FilterSettings. Each object can be removed,
 * excluded or restored from a context menu. UpdateTreeView rebuilds the whole tree from
 * MainWindow.Session each time and reselects the previously selected object. CreateTreeViewItem
 * builds each row with a cached icon, a dimmed name prefix and a completeness badge. All rows
 * share one context menu, and a right-click first focuses the row so the menu handlers, which read
 * SelectedItem, act on it. Selection changes drive theMainWindow's object editor, while menu
 * actions change the model directly, add a history entry and set HasChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DatabaseNoteTaker.Model;

namespace DatabaseNoteTaker.Controls {
    public partial class ObjectTreeView : UserControl {
        /// <summary>
        /// Set from outside; while it is null, selection changes do not reach the object editor.
        /// </summary>
        public MainWindow theMainWindow;

        /// <summary>
        /// Built once and shared by every row; its headers and enabled states are rewritten each
        /// time it opens.
        /// </summary>
        ContextMenu itemContextMenu;
        MenuItem deleteMenuItem;
        MenuItem restoreMenuItem;
        MenuItem excludeMenuItem;

        /// <summary>
        /// Completeness badges: warningImageRed for 0, warningImageYellow above 0.5, and
        /// warningImage for anything else below 1.
        /// </summary>
        BitmapImage warningImage;
        BitmapImage warningImageRed;
        BitmapImage warningImageYellow;

        /// <summary>
        /// Icons keyed by their pack path, so each distinct path is decoded once for the life of
        /// the control and then shared by all rows.
        /// </summary>
        Dictionary<string, BitmapImage> cachedImages = new Dictionary<string, BitmapImage>();

        public ObjectTreeView() {
            InitializeComponent();

            warningImage = new BitmapImage();
            warningImage.BeginInit();
            warningImage.UriSource = new Uri("pack://application:,,,/Images/warningSm.png");
            warningImage.EndInit();

            warningImageRed = new BitmapImage();
            warningImageRed.BeginInit();
            warningImageRed.UriSource = new Uri("pack://application:,,,/Images/warningSmRed.png");
            warningImageRed.EndInit();

            warningImageYellow = new BitmapImage();
            warningImageYellow.BeginInit();
            warningImageYellow.UriSource = new Uri("pack://application:,,,/Images/warningSmYellow.png");
            warningImageYellow.EndInit();

            itemContextMenu = new ContextMenu();
            deleteMenuItem = new MenuItem() { Header = "Remove" };
            itemContextMenu.Items.Add(deleteMenuItem);
            deleteMenuItem.Click += new RoutedEventHandler(deleteMenuItem_Click);
            excludeMenuItem = new MenuItem() { Header = "Exclude" };
            itemContextMenu.Items.Add(excludeMenuItem);
            excludeMenuItem.Click += new RoutedEventHandler(excludeMenuItem_Click);
            restoreMenuItem = new MenuItem() { Header = "Restore" };
            itemContextMenu.Items.Add(restoreMenuItem);
            restoreMenuItem.Click += new RoutedEventHandler(restoreMenuItem_Click);
            // The opening handler is attached to the whole control, so it can cancel the menu
            // before it shows.
            ContextMenuOpening += new ContextMenuEventHandler(itemContextMenu_ContextMenuOpening);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the TreeViewItem that contains it.
        /// Returns null if it reaches the top, or if GetParent throws, which it does for elements
        /// that are not visuals.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source) {
            while (source != null && !(source is TreeViewItem)) {
                try {
                    source = VisualTreeHelper.GetParent(source);
                } catch (Exception) {
                    return null;
                }
            }
            return source as TreeViewItem;
        }

        public void UpdateTreeView() {
            // Only the Tag is kept because every item is recreated below; the new row holding that
            // same Tag object (reference equality) is selected again.
            object prevSelected = null;
            if (theTreeView.SelectedItem != null && theTreeView.SelectedItem.GetType() == typeof(TreeViewItem)) {
                prevSelected = ((TreeViewItem)theTreeView.SelectedItem).Tag;
            }
            var filter = MainWindow.Session.FilterSettings;

            // Clearing first means a missing project or model leaves an empty tree rather than
            // stale rows.
            theTreeView.Items.Clear();

            if (MainWindow.Session.Project == null || MainWindow.Session.Project.Model == null) {
                return;
            }
            var dbmodel = MainWindow.Session.Project.Model;

            // Root and folder rows pass no completeness and no dot splitting, so they never get a
            // badge or a dimmed prefix.
            var dbTvi = CreateTreeViewItem(dbmodel.Name, dbmodel, "/Images/db.png", false, null, false);
            dbTvi.IsExpanded = true;
            foreach (var type in dbmodel.Groups.Keys) {
                string iconSrc = null;
                // Tables and views share one icon; an unlisted type keeps a null icon and its rows
                // show text only.
                switch (type) {
                    case GroupType.Table:
                    case GroupType.View: iconSrc = "/Images/table.png"; break;
                    case GroupType.StoredProcedure: iconSrc = "/Images/object.png"; break;
                    case GroupType.Schema: iconSrc = "/Images/schema.png"; break;
                    case GroupType.Function: iconSrc = "/Images/function.png"; break;
                    default: break;
                }

                var tvi = CreateTreeViewItem(DatabaseGroup.GroupTypeNamePlural[type], dbmodel.Groups[type], "/Images/folder.png", false, null, false);

                tvi.IsExpanded = true;
                dbTvi.Items.Add(tvi);

                foreach (var objName in dbmodel.Groups[type].Objects.Keys) {
                    var dbObj = dbmodel.Groups[type].Objects[objName];
                    var show = false;

                    // Live objects follow ShowNonRemoved. Deleted ones follow ShowExcluded if
                    // excluded, and ShowRemoved if not.
                    if (!dbObj.Deleted) {
                        show = filter.ShowNonRemoved;
                    } else if (dbmodel.ExcludedObjects.Where(x => x.GroupType == dbObj.GroupType && x.Name == dbObj.Name).Count() == 0) {
                        show = filter.ShowRemoved;
                    } else {
                        show = filter.ShowExcluded;
                    }

                    // A null completeness never hides a row under MissingCommentsOnly; only an
                    // exact 1 counts as complete, so 0.9 stays visible.
                    double? completeness = dbObj.Completeness();
                    if (show && filter.MissingCommentsOnly && completeness == 1 && (completeness.HasValue)) {
                        show = false;
                    } else if (show && filter.SearchFilter.Length > 0 && dbmodel.Groups[type].Objects[objName].Name.IndexOf(filter.SearchFilter, StringComparison.OrdinalIgnoreCase) < 0) {
                        show = false;
                    }
                    if (show) {
                        var tvitem = CreateTreeViewItem(dbmodel.Groups[type].Objects[objName].Name, dbObj, iconSrc, true, completeness, dbmodel.Groups[type].Objects[objName].Deleted);
                        tvi.Items.Add(tvitem);
                        // Only the row whose Tag is the previously selected object becomes
                        // selected; folder and root rows are never reselected.
                        tvitem.IsSelected = tvitem.Tag == prevSelected;
                    }
                }
            }

            // The root is added only after all its children are built.
            theTreeView.Items.Add(dbTvi);
        }

        /// <summary>
        /// Builds one row. Tag holds the model object that the handlers later cast back, and the
        /// header is a horizontal panel of an optional icon, one or two name labels and an optional
        /// completeness badge.
        /// </summary>
        public TreeViewItem CreateTreeViewItem(string text, object tag, string icon, bool enableDotPrefixOpacityAdjustment, double? completeness, bool deleted) {
            var item = new TreeViewItem() { Tag = tag };

            item.Header = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(2, 2, 2, 2) };
            if (icon != null) {
                if (!cachedImages.ContainsKey(icon)) {
                    var img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri("pack://application:,,," + icon);
                    img.EndInit();
                    cachedImages.Add(icon, img);
                }

                var image = new Image {
                    Margin = new Thickness(0, 0, 0, 0),
                    Source = cachedImages[icon],
                    Width = 12,
                    Height = 12
                };
                // Icons are drawn at 12x12 with nearest-neighbour scaling to keep small bitmaps
                // sharp.
                RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);

                ((StackPanel)item.Header).Children.Add(image);
            }
            var indentWidth = 5;

            // Only the first dot splits: "dbo.Orders" becomes a half-opacity "dbo." and a full
            // "Orders", and "a.b.c" becomes "a." and "b.c".
            var dotIndex = enableDotPrefixOpacityAdjustment ? text.IndexOf('.') : -1;

            // Underscores are doubled because a Label treats a single underscore as an access-key
            // marker and would hide it.
            if (dotIndex < 0) {
                ((StackPanel)item.Header).Children.Add(new Label() { Content = text.Replace("_", "__"), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(indentWidth, 0, 0, 0) });
            } else {
                ((StackPanel)item.Header).Children.Add(new Label() { Content = text.Substring(0, dotIndex + 1).Replace("_", "__"), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(indentWidth, 0, 0, 0), Opacity = 0.5 });
                ((StackPanel)item.Header).Children.Add(new Label() { Content = text.Substring(dotIndex + 1).Replace("_", "__"), Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) });
            }


            item.ContextMenu = itemContextMenu;
            item.PreviewMouseRightButtonDown += new MouseButtonEventHandler(item_PreviewMouseRightButtonDown);

            // No badge when completeness is null or at least 1. Examples: 0 gives red, 0.75
            // yellow, and 0.5 or 0.2 the plain warning image.
            if (completeness != null && completeness < 1) {
                Image image = null;
                if (completeness == 0) {
                    image = new Image {
                        Margin = new Thickness(1, 0, 0, 0),
                        Source = warningImageRed,
                        Width = 12,
                        Height = 12
                    };
                } else if (completeness > 0.5) {
                    image = new Image {
                        Margin = new Thickness(1, 0, 0, 0),
                        Source = warningImageYellow,
                        Width = 12,
                        Height = 12
                    };
                } else {
                    image = new Image {
                        Margin = new Thickness(1, 0, 0, 0),
                        Source = warningImage,
                        Width = 12,
                        Height = 12
                    };
                }
                if (image != null) {
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
                    ((StackPanel)item.Header).Children.Add(image);
                }
            }
            return item;
        }

        /// <summary>
        /// Focusing a TreeViewItem selects it, so a right-click makes the row under the pointer the
        /// SelectedItem that the menu handlers read. Marking the event handled keeps the other
        /// rows' handlers along the route from repeating the search.
        /// </summary>
        void item_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            var tvi = VisualUpwardSearch(e.Source as DependencyObject);
            if (tvi != null) {
                tvi.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Editing of the previous object always stops before the new one starts. A cleared
        /// selection, as during UpdateTreeView or after a removal, calls notEditing and collapses
        /// the editor.
        /// </summary>
        private void theTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (theMainWindow != null && theMainWindow.theObjectEditor != null) {
                theMainWindow.theObjectEditor.stopEditing();
                if (theTreeView.SelectedItem != null && ((TreeViewItem)theTreeView.SelectedItem).Tag != null) {
                    theMainWindow.theObjectEditor.startEditing(((TreeViewItem)theTreeView.SelectedItem).Tag);
                    theMainWindow.theObjectEditor.Visibility = Visibility.Visible;
                } else {
                    theMainWindow.theObjectEditor.notEditing();
                    theMainWindow.theObjectEditor.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Setting Handled cancels the menu, so it opens only for rows whose Tag is exactly a
        /// DatabaseObject, not for the root or folders.
        /// </summary>
        private void itemContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            if (theTreeView.SelectedItem == null) {
                e.Handled = true; return;
            }
            if (((TreeViewItem)theTreeView.SelectedItem).Tag.GetType() != typeof(DatabaseObject)) {
                e.Handled = true; return;
            }

            var dbObj = (DatabaseObject)((TreeViewItem)theTreeView.SelectedItem).Tag;
            deleteMenuItem.Header = "Remove " + dbObj.Name.Replace("_", "__");
            excludeMenuItem.Header = "Remove and exclude " + dbObj.Name.Replace("_", "__");
            restoreMenuItem.Header = "Restore " + dbObj.Name.Replace("_", "__");
            // Remove and exclude are offered only for live objects, and restore only for deleted
            // ones.
            excludeMenuItem.IsEnabled = (dbObj.Deleted == false);
            deleteMenuItem.IsEnabled = (dbObj.Deleted == false);
            restoreMenuItem.IsEnabled = (dbObj.Deleted);
        }

        /// <summary>
        /// Removal only marks the object Deleted; it stays in the model, so it can appear again
        /// under ShowRemoved or be restored.
        /// </summary>
        private void deleteMenuItem_Click(object sender, RoutedEventArgs e) {
            if (theTreeView.SelectedItem == null) {
                return;
            }
            if (((TreeViewItem)theTreeView.SelectedItem).Tag.GetType() != typeof(DatabaseObject)) {
                return;
            }

            var dbObj = (DatabaseObject)((TreeViewItem)theTreeView.SelectedItem).Tag;

            if (MessageBox.Show("Removing will remove the object now, but allows it to be reloaded in the future if it still exists in the database.\n\nAre you sure this object should be removed?", "Remove object", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                dbObj.Deleted = true;
                var tvItem = (TreeViewItem)theTreeView.SelectedItem;
                // Deselecting first lets SelectedItemChanged stop and hide the editor before the
                // row is detached from its folder.
                tvItem.IsSelected = false;
                ((TreeViewItem)tvItem.Parent).Items.Remove(tvItem);
                dbObj.History.Add(new HistoryItem("Removed"));
                MainWindow.Session.Project.HasChanges = true;
            }
        }


        private void excludeMenuItem_Click(object sender, RoutedEventArgs e) {
            if (theTreeView.SelectedItem == null) {
                return;
            }
            if (((TreeViewItem)theTreeView.SelectedItem).Tag.GetType() != typeof(DatabaseObject)) {
                return;
            }

            var dbObj = (DatabaseObject)((TreeViewItem)theTreeView.SelectedItem).Tag;

            if (MessageBox.Show("Excluding will remove the object and also prevent is from being reloaded in the future.\n\nAre you sure this object should be excluded?", "Exclude object", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                // UpdateTreeView later matches this entry by GroupType and Name to treat the
                // deleted object as excluded.
                MainWindow.Session.Project.Model.ExcludedObjects.Add(dbObj.GetIdentifier());
                dbObj.Deleted = true;
                var tvItem = (TreeViewItem)theTreeView.SelectedItem;
                tvItem.IsSelected = false;
                ((TreeViewItem)tvItem.Parent).Items.Remove(tvItem);
                dbObj.History.Add(new HistoryItem("Excluded"));
                MainWindow.Session.Project.HasChanges = true;
            }
        }

        /// <summary>
        /// Restore asks for no confirmation; it drops any exclusion entry and clears Deleted. The
        /// tree is not rebuilt here, so the row shows the new state only after UpdateTreeView runs
        /// again.
        /// </summary>
        private void restoreMenuItem_Click(object sender, RoutedEventArgs e) {
            if (theTreeView.SelectedItem == null) {
                return;
            }
            if (((TreeViewItem)theTreeView.SelectedItem).Tag.GetType() != typeof(DatabaseObject)) {
                return;
            }

            var dbObj = (DatabaseObject)((TreeViewItem)theTreeView.SelectedItem).Tag;

            MainWindow.Session.Project.Model.ExcludedObjects.Remove(dbObj.GetIdentifier());
            dbObj.Deleted = false;
            dbObj.History.Add(new HistoryItem("Restored"));
            MainWindow.Session.Project.HasChanges = true;
        }
    }
}
