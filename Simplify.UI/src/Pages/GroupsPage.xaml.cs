/*
 * Lists all groups and is where they are added, edited and deleted. The list reloads from the
 * database on every Loaded, so changes made on the add or update page show once navigation returns
 * here. Enter or double-click opens the selection for editing, Delete removes the selected rows,
 * and the search box filters the loaded list in memory.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    public partial class GroupsPage
    {
        /// <summary>
        /// Full unfiltered list; the search filter always reads from it.
        /// </summary>
        private ObservableCollection<GroupsExt> dataSource;
        public GroupsPage()
        {
            InitializeComponent();
            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddGroupPage());
            };
            btnClose.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this);
            };
            tbSearchBox.LostFocus += TbSearchBox_LostFocus;
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                {
                    LoadItem();
                }else if(e.Key == Key.Delete)
                {
                    DeleteSelectedItems();
                }
            };
            lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };
            Loaded += (s, e) =>
            {
                RefreshDataSource();
                lboxItems.Focus();
            };
        }

        private void RefreshDataSource()
        {
            // Sorted by Status from highest down, then by name.
            var retVal = Database.Query("SELECT * FROM Groups ORDER BY Status DESC, Name ASC");

            dataSource = new ObservableCollection<GroupsExt>();

            foreach (var rec in retVal)
            {
                var m = Groups.GetData(rec);

                dataSource.Add(new GroupsExt
                {
                    Id = m.Id,
                    Name = m.Name,
                    ParentId = m.ParentId,
                    Type = m.Type,
                    Status = m.Status
                });
            }
            // Assigning the new collection also drops any search filter still shown.
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if(!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;

            foreach (GroupsExt item in lboxItems.SelectedItems)
            {
                // Rows are removed by Id alone. The list is rebuilt only after the loop, so the
                // selection stays intact while rows are deleted.
                Database.Delete(new Groups { Id = item.Id });
            }
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            var selectedItem = (GroupsExt)lboxItems.SelectedItem;
            if (selectedItem == null) return;

            NavigationService.Navigate(new UpdateGroupPage(selectedItem));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Filtering runs when the box loses focus, not on each keystroke. It matches without
            // regard to case on name, parent name or type name, so "cash" matches a name "Petty
            // Cash".
            if(tbSearchBox.Text != "")
            {
                var search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where(a => a.Name.ToLower().Contains(search) || a.ParentName.ToLower().Contains(search) || a.TypeName.ToLower().Contains(search));
            }
            else if (tbSearchBox.Text == "")
            {
                lboxItems.ItemsSource = dataSource;
            }
        }
    }
}
