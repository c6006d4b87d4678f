/*
 * Checks form and record input before it is saved, warning the user with a message box and
 * returning false on the first problem found. ValidateForm walks a page's visual tree for required
 * controls. The per-entity methods check required fields and then query the database by name to
 * reject duplicates. The title argument is both the message box caption and the mode: "Add"
 * rejects any existing row with the same name, "Update" rejects one whose Id differs from the
 * record being edited, and any other value skips both duplicate tests.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Helpers
{
    public static class FormsValidatation
    {
        /// <summary>
        /// Function to validate the form
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static bool ValidateForm(this Page page)
        {
            // Stays true unless a required control is found empty; the loop stops at that first
            // one, so only one warning is shown and focus lands on that control.
            bool result = true;

            // Only controls carrying a Tag are considered, and a Tag containing "*" marks the
            // field as required; Helper.ValidateTextBox reads the same Tag after stripping the
            // "*".
            var colls = Helper.FindVisualChildren<Control>(page).Where(a => a.Tag != null);
            foreach (Control item in colls)
            {
                if (item.Tag.ToString().Contains("*"))
                {
                    // Types are matched exactly, so controls of a class derived from TextBox or
                    // ComboBox are not checked, and required controls of any other type are
                    // ignored.
                    if (item.GetType() == typeof(TextBox) || item.GetType() == typeof(ComboBox))
                    {
                        if (item.GetType() == typeof(TextBox))
                        {
                            // Whitespace-only text counts as filled, since only null or empty text
                            // fails.
                            if (string.IsNullOrEmpty(((TextBox)item).Text))
                            {
                                result = false;
                                MsgBox.Warning("Some fields are invalid or contains invalid data. Please check and try again!", "Invalid Data");
                                item.Focus();
                                break;
                            }
                        }

                        if (item.GetType() == typeof(ComboBox))
                        {
                            var selectedValue = ((ComboBox)item).SelectedValue;
                            // A null selection or a selected value of 0 counts as nothing chosen;
                            // the value is unboxed as int, so the combo's SelectedValue must hold
                            // an int.
                            if (selectedValue == null || (int)selectedValue == 0)
                            {
                                result = false;
                                MsgBox.Warning("Some fields are invalid or contains invalid data. Please check and try again!", "Invalid Data");
                                item.Focus();
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Function to check for data duplicacy in items server side.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public static bool ValidateItems(Simplify.Core.Models.Items item, string title = "Add")
        {
            // The name is trimmed first, so a name of only spaces is rejected here, unlike the
            // IsNullOrEmpty checks in the other methods.
            if (item.Name.Trim().Length == 0)
            {
                MsgBox.Warning("Product Name is required.", title);
                return false;
            }

            // The lookup filters on the name alone, and only the first returned row is compared
            // against the item below.
            var find = Database.Select(new Simplify.Core.Models.Items() { Name = item.Name });
            var row = find.FirstOrDefault();

            if (row == null)
                return true;

            // For "Add" any match is a duplicate; for example, adding "Pen" when a row named "Pen"
            // exists fails here.
            if (find.Count() > 0 && title == "Add")
            {
                MsgBox.Warning("Product Name already exists. Can't create a duplicate.", title);
                return false;
            }

            // For "Update" the match is allowed when it is the record being edited: editing Id 4
            // named "Pen" passes if the found row also has Id 4, and fails if it has Id 7.
            if ((int)row["Id"] != item.Id && title == "Update")
            {
                MsgBox.Warning("Product Name already exists. Can't create a duplicate.", title);
                return false;
            }

            return true;
        }

        public static bool ValidateAccounts(Simplify.Core.Models.Accounts item, string title = "Add")
        {
            if (string.IsNullOrEmpty(item.Name))
            {
                MsgBox.Warning("An Account Name is required. Please check and try again!", title);
                return false;
            }

            var find = Database.Select(new Simplify.Core.Models.Accounts() { Name = item.Name });
            var row = find.FirstOrDefault();

            if (row == null)
                return true;

            if (find.Count() > 0 && title == "Add")
            {
                MsgBox.Warning("Account Name already exists. Can't create a duplicate.", title);
                return false;
            }

            if ((int)row["Id"] != item.Id && title == "Update")
            {
                MsgBox.Warning("Account Name already exists. Can't create a duplicate.", title);
                return false;
            }

            return true;
        }

        public static bool ValidateGroups(Simplify.Core.Models.Groups item, string title = "Add")
        {
            if (string.IsNullOrEmpty(item.Name))
            {
                MsgBox.Warning("A Group Name is required. Please check and try again!", title);
                return false;
            }

            // A group must have a parent or a type; leaving both at 0 is rejected before the
            // database is queried.
            if (item.ParentId == 0 && item.Type == 0)
            {
                MsgBox.Warning("A Group Name needs to be under a Parent Group or have a Group Type defined. Please check and try again!", title);
                return false;
            }

            var find = Database.Select(new Simplify.Core.Models.Groups() { Name = item.Name });
            var row = find.FirstOrDefault();

            if (row == null)
                return true;

            if (find.Count() > 0 && title == "Add")
            {
                MsgBox.Warning("Group Name already exists. Can't create a duplicate.", title);
                return false;
            }

            if ((int)row["Id"] != item.Id && title == "Update")
            {
                MsgBox.Warning("Group Name already exists. Can't create a duplicate.", title);
                return false;
            }

            return true;
        }

        public static bool ValidateTransactions(Simplify.Core.Models.Transactions item, string title = "Add")
        {
            // A ledger value of 0 means no ledger was chosen; this method checks values only and
            // never queries the database.
            if (item.Debit == 0 || item.Credit == 0)
            {
                MsgBox.Warning("Choose both the Debit and the Credit ledger. Please check and try again!", title);
                return false;
            }

            if (item.Debit == item.Credit)
            {
                MsgBox.Warning("Debit and Credit can't be the same ledger. Please check and try again!", title);
                return false;
            }

            // Zero and negative amounts are both rejected.
            if (item.Amount <= 0)
            {
                MsgBox.Warning("The Amount must be more than zero. Please check and try again!", title);
                return false;
            }

            return true;
        }

        public static bool ValidateLedgers(Simplify.Core.Models.Ledgers item, string title = "Add")
        {
            if (string.IsNullOrEmpty(item.Name))
            {
                MsgBox.Warning("A Ledger Name is required. Please check and try again!", title);
                return false;
            }

            if (item.GroupId == 0)
            {
                MsgBox.Warning("Choose a Group under which this Ledger operates.", title);
                return false;
            }

            // On update, ledger Id 1 may only stay in group 9 and Id 2 only in group 22, while
            // other ledgers can change group freely; on "Add" this test is skipped.
            if(title == "Update" && ((item.Id == 1 && item.GroupId != 9) || (item.Id == 2 && item.GroupId != 22)))
            {
                MsgBox.Warning("You can't regroup primary accounts.", title);
                return false;
            }

            var find = Database.Select(new Simplify.Core.Models.Ledgers() { Name = item.Name });
            var row = find.FirstOrDefault();

            if (row == null)
                return true;

            if (find.Count() > 0 && title == "Add")
            {
                MsgBox.Warning("Ledger Name already exists. Can't create a duplicate.", title);
                return false;
            }

            if ((int)row["Id"] != item.Id && title == "Update")
            {
                MsgBox.Warning("Ledger Name already exists. Can't create a duplicate.", title);
                return false;
            }

            return true;
        }
    }
}
