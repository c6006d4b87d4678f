/*
 * Lists sales invoices on a WPF page and lets the user open, add, delete, search and print them.
 * The constructor wires the buttons and list keys to handlers. Each time the page loads,
 * RefreshDataSource reads every Sales row into the dataSource field, which the list shows and the
 * search box filters. Printing fills an invoice template: header, party, bank and total
 * placeholders are replaced first, then the block between <REPEAT> and </REPEAT> is copied once
 * per detail row and the joined rows are put back into the base text, which is handed to
 * PrintPage. Deleting removes the posted transactions, the sale and its detail rows, then reloads
 * the list.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    public partial class SalesPage : Page
    {
        /// <summary>
        /// Full, unfiltered list of sales loaded from the database. The search box filters from
        /// this collection, so it must be filled before any search runs.
        /// </summary>
        ObservableCollection<Sales> dataSource;

        public SalesPage()
        {
            InitializeComponent();

            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddSalePage());
            };

            btnClose.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this, true, false);
            };

            btnPrint.Click += (s, e) =>
            {
                // SelectedItem is null when nothing is selected, so printing does nothing in that
                // case.
                Sales item = (Sales)lboxItems.SelectedItem;
                if (item == null) return;
                try
                {
                    PrintSelectedInvoice(item);
                }
                catch (Exception ex)
                {
                    // Any failure while building or showing the invoice is reported in a message
                    // box with its source, target site and message, instead of ending the handler.
                    MsgBox.Error("Source: " + ex.Source + "\nTarget Site: " + ex.TargetSite + "\nMessage: " + ex.Message, "Error while printing ...");
                }
            };

            tbSearchBox.LostFocus += TbSearchBox_LostFocus;

            // Keys on the list: Return opens the selected sale, Delete removes all selected sales,
            // and Ctrl+P prints the selected one.
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                    LoadItem();
                else if (e.Key == Key.Delete)
                    DeleteSelectedItems();
                else if (e.Key == Key.P)
                {
                    // P alone does nothing; only left or right Ctrl held with P prints.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Sales item = (Sales)lboxItems.SelectedItem;
                        if (item == null) return;
                        try
                        {
                            PrintSelectedInvoice(item);
                        }
                        catch (Exception ex)
                        {
                            MsgBox.Error("Source: " + ex.Source + "\nTarget Site: " + ex.TargetSite + "\nMessage: " + ex.Message, "Error while printing ...");
                        }
                    }
                }
            };

            lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };

            // Runs on every Loaded event, so the list is rebuilt from the database whenever the
            // page is loaded.
            this.Loaded += (s, e) =>
            {
                RefreshDataSource();
                lboxItems.Focus();
            };
        }

        private void PrintSelectedInvoice(Sales inv)
        {
            // If the triplicate template loads as an empty string, the method returns without
            // printing or any message.
            string template = Helper.LoadInvoiceTemplate("triplicate");
            if (template == "") return;

            // Detail rows are appended to the Item list of the selected Sales object.
            var sql = "SELECT * FROM SaleDetails WHERE SalesId=" + inv.Id;
            foreach (var row in Database.Query(sql))
            {
                inv.Item.Add(SaleDetails.GetData(row));
            }

            // The first Profile row supplies the company header, and its StateId picks the
            // company's state name and code.
            var comp = Profile.GetData(Database.Select(new Profile()).FirstOrDefault());
            var compstate = States.GetData(Database.Select(new States { Id = comp.StateId }).FirstOrDefault());
            // Bank details are taken from the BankDetails row whose AccountId is 0.
            var bank = BankDetails.GetData(Database.Query("SELECT * FROM BankDetails WHERE AccountId=0").FirstOrDefault());

            // A ShippedId of 0 means there is no separate ship-to party, so the place of supply
            // falls back to the billing party's state.
            int spcode = inv.ShippedTo.StateId;
            if (inv.ShippedId == 0)
                spcode = inv.BilledTo.StateId;
            var buyer = States.GetData(Database.Select(new States { Id = inv.BilledTo.StateId }).FirstOrDefault());
            var shipper = States.GetData(Database.Select(new States { Id = spcode }).FirstOrDefault());

            // Replace common tags
            template = template.Replace("{{PATH}}", App.AppPath);
            template = template.Replace("{{COMPANY}}", comp.Name);
            template = template.Replace("{{ADDRESS}}", comp.Address);
            template = template.Replace("{{CITY}}", comp.City);
            template = template.Replace("{{PIN}}", comp.Pincode);
            template = template.Replace("{{STATE}}", compstate.Name);
            template = template.Replace("{{PHONE}}", comp.Phone);
            template = template.Replace("{{FAX}}", comp.Fax);
            template = template.Replace("{{MOBILE}}", comp.Mobile);
            template = template.Replace("{{EMAIL}}", comp.Email);
            template = template.Replace("{{WEBSITE}}", comp.Website);
            template = template.Replace("{{STATECODE}}", compstate.Code);
            template = template.Replace("{{GSTIN}}", comp.GSTin);

            template = template.Replace("{{BANK}}", bank.BankName);
            template = template.Replace("{{BRANCH}}", bank.Branch);
            template = template.Replace("{{ANO}}", bank.AccountNo);
            template = template.Replace("{{ATYPE}}", bank.AccountType);
            template = template.Replace("{{IFSC}}", bank.IFSCCode);

            // A ReverseCharge of 0 prints "No"; any other value prints "Yes".
            template = template.Replace("{{TRC}}", inv.ReverseCharge == 0 ? "No" : "Yes");
            template = template.Replace("{{INVNO}}", inv.InvoiceNo.ToString());

            template = template.Replace("{{INVDATE}}", inv.InvoiceDate.ToString("dd-MM-yyyy"));

            template = template.Replace("{{INVDATETIME}}", inv.InvoiceDate.ToString("dd-MM-yyyy h:mm tt"));

            template = template.Replace("{{PONO}}", inv.PONo);
            template = template.Replace("{{SUPPLYDT}}", inv.SuppliedOn.ToString("dd-MM-yyyy h:mm tt"));
            template = template.Replace("{{MOT}}", inv.TransportMode);
            template = template.Replace("{{VNO}}", inv.VehicleNo);
            template = template.Replace("{{SUPPLYPC}}", shipper.Name + " (" + shipper.Code + ")");

            template = template.Replace("{{BCOMPANY}}", inv.BilledTo.Name);
            template = template.Replace("{{BADDRESS}}", inv.BilledTo.Address);
            template = template.Replace("{{BCITY}}", inv.BilledTo.City);
            template = template.Replace("{{BPIN}}", inv.BilledTo.Pincode);
            template = template.Replace("{{BSTATE}}", buyer.Name);
            template = template.Replace("{{BPHONE}}", inv.BilledTo.Phone);
            template = template.Replace("{{BFAX}}", inv.BilledTo.Fax);
            template = template.Replace("{{BMOBILE}}", inv.BilledTo.Mobile);
            template = template.Replace("{{BSCODE}}", buyer.Code);
            template = template.Replace("{{BGST}}", inv.BilledTo.GSTin);

            // When there is no separate ship-to party, or it is the same as the billed party, the
            // shipping block repeats the billing party's details. The state still comes from the
            // shipper lookup, which in that case resolves to the billed state.
            if (inv.BillId == inv.ShippedId || inv.ShippedId == 0)
            {
                template = template.Replace("{{SCOMPANY}}", inv.BilledTo.Name);
                template = template.Replace("{{SADDRESS}}", inv.BilledTo.Address);
                template = template.Replace("{{SCITY}}", inv.BilledTo.City);
                template = template.Replace("{{SPIN}}", inv.BilledTo.Pincode);
                template = template.Replace("{{SSTATE}}", shipper.Name);
                template = template.Replace("{{SPHONE}}", inv.BilledTo.Phone);
                template = template.Replace("{{SFAX}}", inv.BilledTo.Fax);
                template = template.Replace("{{SMOBILE}}", inv.BilledTo.Mobile);
                template = template.Replace("{{SSCODE}}", shipper.Code);
                template = template.Replace("{{SGST}}", inv.BilledTo.GSTin);
            }
            else
            {
                template = template.Replace("{{SCOMPANY}}", inv.ShippedTo.Name);
                template = template.Replace("{{SADDRESS}}", inv.ShippedTo.Address);
                template = template.Replace("{{SCITY}}", inv.ShippedTo.City);
                template = template.Replace("{{SPIN}}", inv.ShippedTo.Pincode);
                template = template.Replace("{{SSTATE}}", shipper.Name);
                template = template.Replace("{{SPHONE}}", inv.ShippedTo.Phone);
                template = template.Replace("{{SFAX}}", inv.ShippedTo.Fax);
                template = template.Replace("{{SMOBILE}}", inv.ShippedTo.Mobile);
                template = template.Replace("{{SSCODE}}", shipper.Code);
                template = template.Replace("{{SGST}}", inv.ShippedTo.GSTin);
            }

            template = template.Replace("{{TQTY}}", Helper.ZeroHyphen(inv.TotalQuantity));
            template = template.Replace("{{PBV}}", Helper.ZeroHyphen(inv.BasicAmount));
            template = template.Replace("{{PDISC}}", Helper.ZeroHyphen(inv.InvoiceDiscount));
            // Taxable value is the basic amount less the discount. For example, 1000 - 100 = 900.
            decimal ti = inv.BasicAmount - inv.Discount;
            template = template.Replace("{{PTV}}", Helper.ZeroHyphen(ti));

            template = template.Replace("{{PCGST}}", Helper.ZeroHyphen(inv.CGST));
            template = template.Replace("{{PSGST}}", Helper.ZeroHyphen(inv.SGST));
            template = template.Replace("{{PIGST}}", Helper.ZeroHyphen(inv.IGST));
            template = template.Replace("{{PCESS}}", Helper.ZeroHyphen(inv.Cess));
            // Printed tax is the sum of all four taxes less the reverse-charge parts. For example,
            // 81 + 81 + 0 + 0 - 0 = 162; if all 162 is under reverse charge, ITAX is 0.
            decimal tt = (inv.CGST + inv.SGST + inv.IGST + inv.Cess);
            decimal rt = (inv.ReverseCGST + inv.ReverseSGST + inv.ReverseIGST + inv.ReverseCess);
            template = template.Replace("{{ITAX}}", Helper.ZeroHyphen(tt - rt));

            template = template.Replace("{{ERNO}}", inv.ERNo);

            // Subtotal after tax: taxable value plus taxes less reverse-charge tax. For example,
            // 900 + 162 - 0 = 1062.
            decimal it = ti + (inv.CGST + inv.SGST + inv.IGST + inv.Cess) - rt;
            template = template.Replace("{{IST}}", Helper.ZeroHyphen(it));
            template = template.Replace("{{IHC}}", Helper.ZeroHyphen(inv.HandlingCharge));
            template = template.Replace("{{IIC}}", Helper.ZeroHyphen(inv.InsuranceCharge));
            template = template.Replace("{{IOC}}", Helper.ZeroHyphen(inv.OtherCharge));
            template = template.Replace("{{IROUND}}", Helper.ZeroHyphen(inv.Rounding));
            // Grand total adds handling, insurance, other charges and rounding to the subtotal.
            // For example, 1062 + 10 + 0 + 0 + 0.40 = 1072.40; the same value is written out in
            // words.
            decimal tt2 = it + (inv.HandlingCharge + inv.InsuranceCharge + inv.OtherCharge + inv.Rounding);
            template = template.Replace("{{ITOTAL}}", Helper.ZeroHyphen(tt2));
            template = template.Replace("{{ITOTALWORDS}}", Helper.RupeesInwords(tt2));
            template = template.Replace("{{RCGST}}", Helper.ZeroHyphen(inv.ReverseCGST));
            template = template.Replace("{{RSGST}}", Helper.ZeroHyphen(inv.ReverseSGST));
            template = template.Replace("{{RIGST}}", Helper.ZeroHyphen(inv.ReverseIGST));
            template = template.Replace("{{RCESS}}", Helper.ZeroHyphen(inv.ReverseCess));

            // Header placeholders are already replaced at this point, so the repeated row block
            // copied from the template holds only per-row tags.
            string remp;
            remp = Helper.GetBase(template, "<REPEAT>", "</REPEAT>", "");
            string source, target, results = "";
            source = Helper.GetString(template, "<REPEAT>", "</REPEAT>");
            target = "";

            // Row counter for the 1-based serial number of each printed row.
            int r = 0;
            foreach (var item in inv.Item)
            {
                target = source;

                r = r + 1;
                // Each detail row looks up its product by ItemsId for the name, HSN/SAC code and
                // unit, which costs one query per row.
                var prod = Items.GetData(Database.Select(new Items { Id = item.ItemsId }).FirstOrDefault());
                target = target.Replace("{{SNO}}", r.ToString());
                target = target.Replace("{{PRODUCTNAME}}", prod.Name);
                // Serial number and description are wrapped in their HTML div only when non-empty;
                // otherwise the placeholder is removed.
                target = target.Replace("{{SERIALNO}}", item.SerialNo.Length > 0 ? "<div class='serial'>S.No.: <b>" + item.SerialNo + "</b></div>" : "");
                target = target.Replace("{{DESCRIPTION}}", item.Description.Length > 0 ? "<div class='details'>Details: <b>" + item.Description + "</b></div>" : "");
                target = target.Replace("{{HSNSAC}}", prod.HSNSAC);
                target = target.Replace("{{QTY}}", Helper.ZeroHyphen(item.Quantity));
                target = target.Replace("{{UOM}}", prod.Unit);
                target = target.Replace("{{RATE}}", Helper.ZeroHyphen(item.Rate));
                // Basic amount is quantity times rate. For example, 5 × 100 = 500.
                target = target.Replace("{{BAMT}}", Helper.ZeroHyphen(item.Quantity * item.Rate));
                target = target.Replace("{{DISC}}", Helper.ZeroHyphen(item.Discount));
                // The discounted amount per row is the SubTotal, quantity x rate less discount. For
                // example, 500 - 50 = 450.
                decimal da = item.SubTotal;
                target = target.Replace("{{PDA}}", Helper.ZeroHyphen(da));

                // These four are the tax rates on the row; the four that follow are the matching
                // tax amounts.
                target = target.Replace("{{CTR}}", Helper.ZeroHyphen(item.CGST));
                target = target.Replace("{{STR}}", Helper.ZeroHyphen(item.SGST));
                target = target.Replace("{{ITR}}", Helper.ZeroHyphen(item.IGST));
                target = target.Replace("{{CCR}}", Helper.ZeroHyphen(item.Cess));

                target = target.Replace("{{CTA}}", Helper.ZeroHyphen(item.CGSTAmount));
                target = target.Replace("{{STA}}", Helper.ZeroHyphen(item.SGSTAmount));
                target = target.Replace("{{ITA}}", Helper.ZeroHyphen(item.IGSTAmount));
                target = target.Replace("{{CCA}}", Helper.ZeroHyphen(item.CessAmount));

                results += target;
            }
            // The joined rows replace the <BASEREPEAT> marker in the text that GetBase returned,
            // and this becomes the full page sent to PrintPage.
            template = remp.Replace("<BASEREPEAT>", results);

            NavigationService.Navigate(new PrintPage(template));
        }

        private void RefreshDataSource()
        {
            // Ordered by Status descending, then newest invoice number first.
            var sql = "SELECT * FROM Sales ORDER BY Status DESC, InvoiceNo DESC";
            var p = Database.Query(sql);
            // A new collection is built on each refresh, and it replaces any filtered view the
            // list was showing.
            dataSource = new ObservableCollection<Sales>();
            foreach (var r in p)
            {
                var m = Sales.GetData(r);
                dataSource.Add(m);
            }
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            // The question is asked even when nothing is selected; declining it leaves everything
            // unchanged.
            if (MsgBox.Question("Do you want to delete all selected items in the list?", "Delete") == false)
                return;

            var itemlist = lboxItems.SelectedItems;
            foreach (Sales item in itemlist)
            {
                // For each selected sale, its posted transactions for that series and invoice
                // number are removed first, then the sale row, then its detail rows.
                Transactions.RemovePosted(Core.TransactionType.Sales, item.Series, item.InvoiceNo);
                Database.Delete(new Sales { Id = item.Id });
                Database.Query("DELETE FROM SaleDetails WHERE SalesId=" + item.Id);
            }
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            // Opening a sale requires a selection; the selected object is passed to UpdateSalePage
            // for editing.
            Sales item = (Sales)lboxItems.SelectedItem;
            if (item == null) return;
            NavigationService.Navigate(new UpdateSalePage(item));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Filtering runs only when the search box loses focus. Matching ignores case and finds
            // substrings in the billed name, GSTIN, ER number and advance receipt number, but the
            // invoice number must match exactly: "12" matches invoice 12, not 112.
            if (tbSearchBox.Text != "")
            {
                var search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where(a => a.BilledTo.Name.ToLower().Contains(search) || a.BilledTo.GSTin.ToLower().Contains(search) ||
                 a.InvoiceNo.ToString() == search || a.ERNo.ToLower().Contains(search) || a.AdvanceReceiptNo.ToLower().Contains(search));
            }
            else if (tbSearchBox.Text == "")
            {
                // An empty search box restores the full, unfiltered list.
                lboxItems.ItemsSource = dataSource;
            }
        }
    }
}
