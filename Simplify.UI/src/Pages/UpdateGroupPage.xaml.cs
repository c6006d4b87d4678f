/*
 * Edits an existing account group passed in as GroupsExt. On Loaded it fills the group-type,
 * parent-group and status combo boxes, and only then binds the item, so the bound selected values
 * can find their entries. Choosing any parent group locks the type to its first entry; only "(No
 * Parent Group)" leaves the type editable. Update validates the item, writes a Groups record built
 * from the bound fields and navigates back on success.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for UpdateGroupPage.xaml
    /// </summary>
    public partial class UpdateGroupPage : Page
    {
        /// <summary>
        /// The same instance the caller passed in, bound as the DataContext.
        /// </summary>
        private GroupsExt newItem;

        public UpdateGroupPage(GroupsExt item)
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                this.InitSetting();
                this.newItem = item;
                this.ResetBindings();
                this.DataContext = this.newItem;
            };

            btnUpdate.Click += (s, e) =>
            {
                this.UpdateDetails();
            };

            btnCancel.Click += (s,e) =>
            {
                Helper.ConfirmAndClosePage(this);
            };

            cboxParentNames.SelectionChanged += CboxParentNames_SelectionChanged;
        }

        private void CboxParentNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboItem item = (ComboItem)cboxParentNames.SelectedItem;
            if (item == null) return;
            // Value 0 is the "(No Parent Group)" entry added in InitSetting.
            if (item.Value == 0)
            {
                cboxGroupTypes.IsEnabled = true;
                return;
            }
            else
            {
                // With a parent chosen, the type resets to the first enum entry and is locked.
                cboxGroupTypes.SelectedIndex = 0;
                cboxGroupTypes.IsEnabled = false;
            }
        }

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateGroups(newItem, "Update")) return;
            // Only these five fields are copied into a plain Groups record; no other GroupsExt
            // data is written.
            if (Database.Update(new Groups() {Id = this.newItem.Id, Name = this.newItem.Name, ParentId = this.newItem.ParentId, Type = this.newItem.Type, Status = this.newItem.Status }))
            {
                MsgBox.Information("Group updated successfully.", "Update");
                // The page goes back only on success; a false result leaves it open with no
                // message.
                this.NavigationService.GoBack();
            }
        }

        void ResetBindings()
        {
            // Only sets focus; the binding itself happens in the Loaded handler.
            tbName.Focus();
        }

        private void InitSetting()
        {
            int i = 0;
            // Each Value is the position in Enum.GetValues order, not the enum's numeric value,
            // and underscores display as spaces, so a member First_Second shows as "First Second".
            foreach (var item in Enum.GetValues(typeof(GroupType)))
            {
                cboxGroupTypes.Items.Add(new ComboItem() { Text = item.ToString().Replace("_", " "), Value = i });
                i++;
            }
            cboxGroupTypes.DisplayMemberPath = "Text";
            cboxGroupTypes.SelectedValuePath = "Value";

            cboxParentNames.Items.Add(new ComboItem() { Text = "(No Parent Group)", Value = 0 });
            // Every group is listed as a possible parent, including the group being edited.
            foreach (IDataRecord item in Database.Query("SELECT * FROM Groups ORDER BY Name"))
            {
                Groups grp = Groups.GetData(item);
                cboxParentNames.Items.Add(new ComboItem() { Text = grp.Name, Value = grp.Id });
            }
            cboxParentNames.DisplayMemberPath = "Text";
            cboxParentNames.SelectedValuePath = "Value";

            cboxItemStatus.Items.Add(new ComboItem() { Value = 0, Text = "Inactive" });
            cboxItemStatus.Items.Add(new ComboItem() { Value = 1, Text = "Active" });
            cboxItemStatus.DisplayMemberPath = "Text";
            cboxItemStatus.SelectedValuePath = "Value";
        }
    }
}
