/*
 * Provides a form that inserts a new group row. Each time the page loads, it starts a fresh
 * GroupsExt as the data context and refills the type and parent lists. The parent choice decides
 * whether a type can be picked. Add validates the form, copies its values into a Groups record
 * with status 1, inserts it and keeps the page open for the next entry.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    public partial class AddGroupPage : Page
    {
        /// <summary>
        /// Bound as DataContext. It is replaced on every Loaded but kept across successive adds.
        /// </summary>
        private GroupsExt newItem;
        public AddGroupPage()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                newItem = new GroupsExt();
                InitSetting();
                ResetBindings();
                DataContext = newItem;

            };
            btnAdd.Click += (s, e) =>
            {
                UpdateDetails();
            };
            btnCancel.Click += (s, e) =>
            {
                NavigationService.GoBack();
            };
            cboxParentNames.SelectionChanged += CboxParentNames_SelectionChanged;
        }

        private void CboxParentNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (ComboItem)cboxParentNames.SelectedItem;
            if (selectedItem == null) return;

            // Value 0 is the "(No Parent Group)" entry, so only a top-level group may choose its
            // type; a group with a parent is held to the first type in the list.
            if (selectedItem.Value == 0)
            {
                cboxGroupTypes.IsEnabled = true;
            }
            else
            {
                cboxGroupTypes.SelectedIndex = 0;
                cboxGroupTypes.IsEnabled = false;
            }
        }

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateGroups(newItem, "Add")) return;

            var group = new Groups
            {
                Id = newItem.Id,
                Name = newItem.Name,
                ParentId = newItem.ParentId,

                Type = newItem.Type,
                Status = 1
            };
            // Only a positive result counts as success; otherwise no message is shown and the form
            // keeps its values.
            var ret = Database.Insert(group);
            if (ret > 0)
            {
                MsgBox.Information("Group added successfully.", "Add");
                ResetBindings();
            }
        }

        /// <summary>
        /// Clears only the name box, so the parent and type selections carry over to the next
        /// group.
        /// </summary>
        private void ResetBindings()
        {
            tbName.Text = "";
            tbName.Focus();
        }

        private void InitSetting()
        {
            var i = 0;
            // Loaded runs again when the page is navigated back to, so the lists are emptied first.
            cboxGroupTypes.Items.Clear();
            cboxParentNames.Items.Clear();
            foreach (var item in Enum.GetValues(typeof(GroupType)))
            {
                // Value is the position in Enum.GetValues order counting from 0, not the member's
                // own value. Underscores become spaces, so a member named A_B shows as "A B".
                cboxGroupTypes.Items.Add(new ComboItem { Text = item.ToString().Replace("_", " "), Value = i });
                i++;
            }
            cboxGroupTypes.DisplayMemberPath = "Text";
            cboxGroupTypes.SelectedValuePath = "Value";

            cboxParentNames.Items.Add(new ComboItem { Text = "(No Parent Group)", Value = 0 });            
            var sql = "SELECT * FROM Groups ORDER BY Name";
            var retVal = Database.Query(sql);
            foreach (var rec in retVal)
            {
                var m = Groups.GetData(rec);
                
                cboxParentNames.Items.Add(new ComboItem { Text = m.Name, Value = m.Id });
            }

            cboxParentNames.DisplayMemberPath = "Text";
            cboxParentNames.SelectedValuePath = "Value";
        }
    }
}
