/*
 * Displays an HTML report or invoice in a browser control and lets the user print it. Special
 * fragment links inside that HTML open other report pages or the invoice edit pages. Loaded puts
 * the content into the browser. Every navigation the browser starts passes through
 * WebPrint_Navigating, which parses the link with ParseQuery. For a known name it cancels the
 * browser's navigation and navigates the page's frame instead.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for PrintPage.xaml
    /// </summary>
    public partial class PrintPage : Page
    {
        public PrintPage(string content, string title = "Print")
        {
            InitializeComponent();
            Title = title;

            btnPrint.Click += (s, e) =>
            {
                    // The document is reached through dynamic, and execCommand "Print" with showUI
                    // set to true asks for the print dialog.
                    dynamic idoc = webPrint.Document;
                    idoc.execCommand("Print", true, null);
            };

            btnCancel.Click += (s, e) =>
            {
                this.NavigationService.GoBack();
            };

            Loaded += (s, e) =>
            {
                webPrint.Navigate("about:blank");
                webPrint.NavigateToString(content);
            };

            webPrint.Navigating += WebPrint_Navigating;
        }

        /// <summary>
        /// Opens the report or invoice named by a report link such as
        /// #LedgerReport?id=1&amp;from=..&amp;upto=.. Any other navigation proceeds unchanged.
        /// </summary>
        private void WebPrint_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only links whose fragment holds a '?' are handled; navigations with no Uri or no
            // query go on unchanged.
            string fragment = e.Uri?.Fragment ?? "";
            int q = fragment.IndexOf('?');
            if (q < 0) return;
            try
            {
                var query = ParseQuery(fragment.Substring(q + 1));
                Page page;
                // The name sits between the leading '#' and the '?'. For example,
                // "#GotoSales?id=5" gives q = 10, the name "GotoSales" and the query "id=5".
                switch (fragment.Substring(1, q - 1))
                {
                    case "LedgerReport":
                        page = new PrintPage(LedgerReport.Prepare(int.Parse(query["id"]), DateTime.Parse(query["from"]), DateTime.Parse(query["upto"])), "Ledger Report");
                        break;
                    case "GroupSummaryReport":
                        page = new PrintPage(new TrialBalanceReport().PrepareGSR(int.Parse(query["id"]), DateTime.Parse(query["from"]), DateTime.Parse(query["upto"])), "Group Summary Report");
                        break;
                    case "DayBookReport":
                        page = new PrintPage(new DayBookReport().Prepare(DateTime.Parse(query["from"]), DateTime.Parse(query["upto"])), "Day Book Report");
                        break;
                    case "ProductHistoryReport":
                        // 77 is the product history report; the link carries the product's Id as its filter.
                        page = new PrintPage(new ClosingStockReport().Prepare(77, DateTime.Parse(query["from"]), DateTime.Parse(query["upto"]), query["id"]), "Product History Report");
                        break;
                    // Invoice links carry the invoice's Id, not its number.
                    case "GotoSales":
                        page = new UpdateSalePage(Database.GetList<Sales>().First(a => a.Id == int.Parse(query["id"])));
                        break;
                    case "GotoSalesReturn":
                        page = new UpdateSaleReturnPage(Database.GetList<SalesReturn>().First(a => a.Id == int.Parse(query["id"])));
                        break;
                    case "GotoPurchases":
                        page = new UpdatePurchasePage(Database.GetList<Purchases>().First(a => a.Id == int.Parse(query["id"])));
                        break;
                    case "GotoPurchasesReturn":
                        page = new UpdatePurchaseReturnPage(Database.GetList<PurchasesReturn>().First(a => a.Id == int.Parse(query["id"])));
                        break;
                    // Unknown names return without cancelling, so the browser follows the link
                    // itself.
                    default:
                        return;
                }
                // The browser's own navigation is cancelled so that only the new page is shown, in
                // the frame hosting this page.
                e.Cancel = true;
                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                // A missing query key, an unparsable number or date, or no matching invoice throws
                // here; the link is then cancelled and the error details are shown.
                e.Cancel = true;
                MsgBox.Error($"Source: {ex.Source}\nTarget Site: {ex.TargetSite}\nMessage: {ex.Message}", "Error while opening the link ...");
            }
        }

        /// <summary>
        /// Splits name=value pairs on '&amp;' and URL-decodes each value. '+' is kept as it is,
        /// since product names may contain it.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>();
            // Each pair is split on its first '=' only, so a value may itself hold '='. A name
            // without '=' maps to an empty string, and a repeated name keeps its last value. For
            // example, "a=1&b=x%20y=z" gives a = "1" and b = "x y=z".
            foreach (var pair in query.Split('&').Select(p => p.Split(new[] { '=' }, 2)))
                values[pair[0]] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
            return values;
        }
    }
}
