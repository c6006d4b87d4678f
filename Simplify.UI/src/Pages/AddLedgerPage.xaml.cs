/*
 * Provides a form that inserts a new ledger under a chosen group. On every load it refills the
 * group list and then binds a fresh LedgersExt with defaults. Add validates that object, copies it
 * into a Ledgers record and inserts it, and on success binds a fresh object again for the next
 * entry.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    public partial class AddLedgerPage : Page
    {
        /// <summary>
        /// Null until the first Loaded; each ResetBindings call replaces it.
        /// </summary>
        private LedgersExt newItem;
        
        public AddLedgerPage()
        {
            InitializeComponent();
            // The group list is filled on Loaded, so it is emptied and filled again each time this
            // page is navigated back to.
            Loaded += (s, e) =>
            {
                InitSetting();
                ResetBindings();
            };
            btnAdd.Click += (s, e) =>
            {
                UpdateDetails();
            };
            btnCancel.Click += (s, e) =>
            {
                NavigationService.GoBack();
            };
        }

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateLedgers(newItem, "Add")) return;

            var ledger = new Ledgers
            {
                Id = newItem.Id,
                Name = newItem.Name,
                GroupId = newItem.GroupId,
                OpeningBalance = newItem.OpeningBalance,

                Status = newItem.Status
            };
            var ret = Database.Insert(ledger);
            // Any nonzero result counts as success, unlike the group page, which needs a positive
            // one.
            if (ret != 0)
            {
                MsgBox.Information("Ledger added successfully.", "Add");
                ResetBindings();
            }
        }

        private void ResetBindings()
        {
            // A new object, rather than cleared fields, makes every bound control show the
            // defaults: empty name, zero balance, group 0 and status 1.
            newItem = new LedgersExt
            {
                Name = "", Id = 0,
                OpeningBalance = 0,
                GroupId = 0, Status = 1,
            };
            DataContext = newItem; tbName.Focus();
        }

        private void InitSetting()
        {
            var sql = "SELECT * FROM Groups ORDER BY Name";
            var retVal = Database.Query(sql);
            cboxParentNames.Items.Clear();
            foreach (var rec in retVal)
            {
                var model = Groups.GetData(rec);

                cboxParentNames.Items.Add(new ComboItem { Text = model.Name, Value = model.Id });
            }

            cboxParentNames.DisplayMemberPath = "Text";
            cboxParentNames.SelectedValuePath = "Value";
        }
    }
}
