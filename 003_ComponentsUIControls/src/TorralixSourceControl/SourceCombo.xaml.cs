/*
 * A Menu styled as a drop-down that picks one source or local item; the choice lives in
 * SelectedItem, and a single root MenuItem shows it as its header. PopulateDevicesMenu rebuilds
 * the root's children from scratch: a None entry, an optional Local submenu built from
 * SetLocalItems, then nested submenus for each slash-separated source group. The rebuild runs on
 * construction, on each mouse enter after the source list is refreshed, and after every
 * SelectedItem change, so check marks are worked out again from SelectedItem each time. Entry
 * clicks only set SelectedItem, and the change callback does the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Components.UI.Controls.TorralixSourceControl
{
    public class SourceCombo : Menu
    {
        /// <summary>
        /// Header of the entry that clears the selection, and the root header until something is
        /// chosen.
        /// </summary>
        public const string _DEFAULT = "None";

        #region Properties in XAMLS

        /// <summary>
        /// Null means nothing is chosen; otherwise it holds a SourceItem from the source tree or
        /// one of the objects passed to SetLocalItems.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedItem. So that xaml can bind.
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(SourceCombo),
                new PropertyMetadata((object)null, SelectedItemChanged));


        #endregion

        #region Events

        /// <summary>
        /// Raised with null arguments on mouse enter, before the source list is refreshed and the
        /// menu rebuilt.
        /// </summary>
        public event EventHandler PreviewRefresh;
        /// <summary>
        /// Raised with the new value before the header and check marks are updated.
        /// </summary>
        public event EventHandler<object> SelectedItemChangedEvent;

        #endregion

        #region Fields

        /// <summary>
        /// The only top-level item; its header shows the selection and its children are replaced on
        /// every rebuild.
        /// </summary>
        private readonly MenuItem m_rootMenu= new MenuItem();
        private readonly SourceItemControl m_blackMenuItem = new SourceItemControl(_DEFAULT);
        private readonly SourceItemControl m_localMenuItem = new SourceItemControl("Local");
        private readonly List<SourceItemControl> m_sourceItemControls = new List<SourceItemControl>();

        /// <summary>
        /// Maps each path prefix, such as "A" and "A/B", to the submenu for that level; cleared at
        /// the start of each rebuild.
        /// </summary>
        private readonly ConcurrentDictionary<string, MenuItem> m_menus =
            new ConcurrentDictionary<string, MenuItem>();

        /// <summary>
        /// Keyed by the local item itself; the controls are kept across rebuilds and only re-added
        /// to the Local submenu.
        /// </summary>
        private readonly ConcurrentDictionary<object, MenuItem> m_localItems =
            new ConcurrentDictionary<object, MenuItem>();

        #endregion

        #region Top Level Elements

        /// <summary>
        /// TorralixSourceController.Init runs before the first PopulateDevicesMenu, which reads its
        /// source list. FindResource throws if a style key cannot be found from this element.
        /// </summary>
        public SourceCombo()
        {
            TorralixSourceController.Init();
            PopulateDevicesMenu(TorralixSourceController.GetCurrentSources);

            //bug fix for disabled menuItem
            Style menuStyle = this.FindResource("MenuComboBox_RootMenu_Style") as Style;
            this.Style = menuStyle;

            menuStyle = this.FindResource("MenuComboBox_MenuItemAsComboBox_Style") as Style;
            m_rootMenu.Style = menuStyle;
            m_rootMenu.Header = _DEFAULT;

            m_blackMenuItem.IsChecked = true;
            // The change callback then re-checks this entry and resets the root header.
            m_blackMenuItem.Click += (a, b) => { SelectedItem = null; };

            this.Items.Add(m_rootMenu);

            MouseEnter += SourceCombo_MouseEnter;
        }

        public void SetLocalItems(IEnumerable<object> items)
        {
            // Clearing comes before the null check, so passing null empties the local list. New
            // entries appear only after the next rebuild.
            m_localItems.Clear();

            if (items == null)
                return;

            foreach (var item in items)
            {
                var itemControl = new SourceItemControl(item);
                // Setting SelectedItem first runs the change callback and its rebuild; the two
                // check marks set afterwards also cover a repeated click on the current item,
                // which raises no change.
                itemControl.Click += (a, b) =>
                {
                    SelectedItem = item;
                    itemControl.IsChecked = true;
                    m_localMenuItem.IsChecked = true;
                };
                // For an item already in the dictionary, TryAdd keeps the first control.
                m_localItems.TryAdd(item, itemControl);
            }
        }

        private void SourceCombo_MouseEnter(object sender, MouseEventArgs e)
        {
            PreviewRefresh?.Invoke(this, null);
            TorralixSourceController.RefreshSourceList();
            PopulateDevicesMenu(TorralixSourceController.GetCurrentSources);
        }

        /// <summary>
        /// With a null selection the None entry is checked; otherwise the header takes ToString of
        /// the item, which is FullName for a SourceItem.
        /// </summary>
        public static void SelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SourceCombo control = d as SourceCombo;
            if (control == null)
                return;

            control.SelectedItemChangedEvent?.Invoke(control, control.SelectedItem);

            if (control.SelectedItem == null)
            {
                control.m_blackMenuItem.IsChecked = true;
                control.m_rootMenu.Header = control.m_blackMenuItem.Header;
                // Rebuilt so that the entries checked for the old choice are cleared.
                control.PopulateDevicesMenu(TorralixSourceController.GetCurrentSources);
                return;
            }

            control.m_blackMenuItem.IsChecked = false;
            control.m_rootMenu.Header = control.SelectedItem.ToString();
            TorralixSourceController.RefreshSourceList();
            control.PopulateDevicesMenu(TorralixSourceController.GetCurrentSources);
        }

        /// <summary>
        /// Each pair holds a slash path and the sources in that group; keys sharing a prefix share
        /// submenus.
        /// </summary>
        private void PopulateDevicesMenu(List<KeyValuePair<string, List<SourceItem>>> sources)
        {
            m_menus.Clear();
            m_rootMenu.Items.Clear();
            m_sourceItemControls.Clear();

            // Add the black menu item - this is the only one that ever exists at the root level, besides sub menus
            m_rootMenu.Items.Add(m_blackMenuItem);
            // The Local submenu is added only when local items exist. A local item matches when
            // SelectedItem is not a SourceItem and their ToString values are equal.
            if (m_localItems.Any())
            {
                m_localMenuItem.Items.Clear();
                m_rootMenu.Items.Add(m_localMenuItem);
                //If there were no items that matched the given source then keep the default as checked
                bool localIsChecked = false;
                foreach (var item in m_localItems.OrderBy(x => x.Key.ToString()))
                {
                    if (SelectedItem != null
                        && !(SelectedItem is SourceItem)
                        && SelectedItem.ToString().Equals(item.Key.ToString()))
                    {
                        localIsChecked = true;
                        item.Value.IsChecked = true;
                    }
                    else
                    {
                        item.Value.IsChecked = false;
                    }

                    m_localMenuItem.Items.Add(item.Value);
                }

                m_localMenuItem.IsChecked = localIsChecked;
            }

            foreach (KeyValuePair<string, List<SourceItem>> sourceMenu in sources)
            {
                MenuItem target;
                MenuItem currentMenu = null;
                // For "A/B/C" the inner loop builds keys "A", "A/B" and "A/B/C", one per level.
                string[] splitItems = sourceMenu.Key.Split('/');
                for (int i = 0; i < splitItems.Length; i++)
                {
                    string key = splitItems[0];
                    for (int j = 1; j < i + 1; j++)
                    {
                        key = key + "/" + splitItems[j];
                    }

                    // A level is checked when its key leads to the selected source's path.
                    MenuItem newMenu = new MenuItem()
                        {
                            Header = splitItems[i]
                        };
                    if (SelectedItem != null)
                    {
                        SourceItem theSourceItem = SelectedItem as SourceItem;
                        // A slash is appended to both sides so that path "A/BC" does not match key
                        // "A/B": "A/BC/" does not start with "A/B/".
                        if (theSourceItem != null
                            && !string.IsNullOrEmpty(theSourceItem.Path)
                            && (theSourceItem.Path + "/").StartsWith(key + "/"))
                        {
                            newMenu = new MenuItem()
                            {
                                Header = splitItems[i],
                                IsChecked = true
                            };
                        }
                    }

                    // GetOrAdd keeps the first item stored for a key, so deeper levels hang under
                    // that item, and only a new item is added under its parent.
                    MenuItem storedMenu = m_menus.GetOrAdd(key, newMenu);
                    if (storedMenu == newMenu)
                        currentMenu?.Items.Add(newMenu);
                    currentMenu = storedMenu;
                }

                if (!m_menus.TryGetValue(sourceMenu.Key, out target))
                {
                    throw new Exception("Key was not present in the dictionary");
                }

                // Only the source entries are cleared, so subgroups already hung under this group
                // stay when a nested key comes before its parent's.
                foreach (var oldItemControl in target.Items.OfType<SourceItemControl>().ToList())
                    target.Items.Remove(oldItemControl);

                // A source whose FullName equals the selected one is checked, together with its
                // group menu.
                sourceMenu.Value.ToList().ForEach(x =>
                {
                    SourceItemControl itemControl;
                    if (SelectedItem != null
                        && SelectedItem is SourceItem selectedItem
                        && x.FullName.Equals(selectedItem.FullName))
                    {
                        currentMenu.IsChecked = true;
                        target.IsChecked = true;
                        itemControl = new SourceItemControl(x)
                        {
                            IsChecked = true
                        };
                    }
                    else
                    {
                        itemControl = new SourceItemControl(x);
                    }

                    m_sourceItemControls.Add(itemControl);
                    target.Items.Add(itemControl);
                    // Clicking stores the source itself; the change callback then rebuilds the
                    // menu with new checks.
                    itemControl.Click += (a, b) => { SelectedItem = x; };
                });
            }

            // Only single-segment keys go on the root, sorted by key and placed after None and
            // Local; deeper menus already hang under their parents.
            foreach (KeyValuePair<string, MenuItem> source in m_menus.OrderBy(x => x.Key))
            {
                if (source.Key.Split('/').Length == 1)
                    m_rootMenu.Items.Add(source.Value);
            }
        }
        #endregion
    }
}
