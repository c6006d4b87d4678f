using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Simplify.UI.Helpers
{
    /// <summary>
    /// Static helpers shared by the pages: text-box formatting, amounts in words, invoice templates
    /// and page navigation.
    /// </summary>
    public class Helper
    {

        /// <summary>
        /// Returns the Client type name <Customer / Supplier>
        /// </summary>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public static string ClientTypeName(int clientType)
        {
            // Only 11 maps to "Customer". Every other value, including 0, reads as "Supplier".
            return (clientType == 11) ? "Customer" : "Supplier";
        }

        /// <summary>
        /// Return the series expression as configured in the application
        /// [appSettings.Series]
        /// </summary>
        /// <returns></returns>
        public static string Series()
        {
            // This throws if the "Series" key is missing from appSettings.
            return ConfigurationManager.AppSettings["Series"].ToString();
        }

        /// <summary>
        /// Return the DateTime as a Financial Year string, e.g. 2017-18
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DateTimeToFiscalString(DateTime value)
        {
            // The year of the value is always taken as the start year, and the second part is the
            // two-digit year one day before the same date next year. Any date in 2017 gives
            // "2017-18", so a January value is not moved back into the previous fiscal year.
            return value.Year + "-" + value.AddYears(1).AddDays(-1).ToString("yy");
        }


        /// <summary>
        /// Check for profile name if equal to default.
        /// If not initialize product activation.
        /// This activation is to over see the legality of the user.
        /// </summary>
        public static void CheckForLegality()
        {
            // The default profile name skips the activation report entirely. The check ignores
            // case.
            if (App.profile.Name.ToLower() == "company name")
                return;

            string fiscalParam = App.profile.GSTin;
            string userName = App.profile.Name;
            // This field holds the fiscal year string, not a GSTIN. It is sent first in the query.
            string userGSTIN = DateTimeToFiscalString(App.profile.Fiscal);
            string mobile = App.profile.Mobile;
            string city = App.profile.City;

            //Checks for Legality
            string param = string.Format("{0}~|~{1}~|~{2}~|~{3}~|~{4}", userGSTIN, userName, fiscalParam, mobile, city);
            // The five fields are joined with "~|~", so that sequence must not appear inside any
            // profile value.
            string path = "http://activation.vendor.example/?q=" + param;

            using (WebClient client = new WebClient())
            {
                // The upload is started asynchronously and the method returns without waiting for
                // it. A successful reply, the message for this GSTIN, is stored for StartWindow.
                client.UploadStringCompleted += (s, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                        CheckRegistration.GetMessageForThisCompany(e.Result, App.profile.GSTin);
                };
                client.UploadStringAsync(new Uri(path), "");
            }
        }

        /// <summary>
        /// Check the connectivity of the internet connection before performing 
        /// any execution functions.
        /// </summary>
        /// <returns></returns>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Reaching the host and opening a stream counts as connected. Any exception,
                    // including a timeout, reports false.
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Get the application build version as defined in AssemblyInfo.
        /// </summary>
        /// <returns></returns>
        public static string GetAppBuildVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.ToString();
        }

        /// <summary>
        /// To find the visual children in a dependency
        /// </summary>
        /// <typeparam name="T">Dependency object to search for</typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Depth-first: each match is yielded before its own descendants, and a match's
                // children are still searched.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Validate the text box controls based if any tags are attached
        /// to them. The Tag represents the validation type of the Text
        /// box control, to be validated against.
        /// e.g., <<Money>> | <<Number>> | <<EMail>> | <<URL>> | <<Proper>>
        ///       <<Upper>> | <<Lower>> | <<Mobile>>
        /// </summary>
        /// <param name="textBox"></param>
        public static void ValidateTextBox(TextBox textBox)
        {
            //Format: {Money, Number, EMail, URL, Proper, Upper, Lower, Mobile}
            string param = textBox.Tag.ToString().Replace("*", "").ToLower();

            switch (param)
            {
                case "money":
                    //{Money}
                    decimal result = 0;
                    // Unparseable text becomes 0, so the box shows "0.00" instead of keeping bad
                    // input.
                    Decimal.TryParse(textBox.Text, out result);
                    textBox.Text = result.ToString("N2");
                    break;

                case "number":
                    //{Number}
                    int val = 0;
                    // "N0" adds group separators, so the parse accepts them for a box validated
                    // again.
                    int.TryParse(textBox.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out val);
                    textBox.Text = val.ToString("N0");
                    break;

                case "email":
                    //{EMail}
                    textBox.Text = textBox.Text.ToLower();
                    break;

                case "url":
                    //{URL}
                    textBox.Text = textBox.Text.ToLower();
                    break;

                case "upper":
                    //{Uppercase}
                    textBox.Text = textBox.Text.ToUpper();
                    break;

                case "lower":
                    //{lowercase}
                    textBox.Text = textBox.Text.ToLower();
                    break;

                case "proper":
                    //{Capitalize}
                    TextInfo ti = new CultureInfo("en-US", false).TextInfo;
                    textBox.Text = ti.ToTitleCase(textBox.Text);
                    break;

                case "mobile":
                    //{mobile}
                    string contact = textBox.Text.Trim();
                    long phone = 0;

                    long.TryParse(contact, out phone);

                    // Exactly 10 characters after trimming, and the number must be from 7000000000
                    // to 9999999999. Anything else, including non-numeric text (parsed as 0),
                    // clears the box.
                    if (contact.Length != 10)
                    {
                        textBox.Text = "";
                        break;
                    }
                    else if (phone >= 7000000000 && phone <= 9999999999)
                    {
                        textBox.Text = phone.ToString();
                        break;
                    }
                    else
                    {
                        textBox.Text = "";
                    }
                    break;
            }
        }

        /// <summary>
        /// Convert the numbers into words - usually used by Currency
        /// </summary>
        /// <param name="numbers"></param>
        /// <returns></returns>
        private static String InWords(int numbers)
        {
            if (numbers == 0)
                return "Zero";

            // int.MinValue cannot be negated within int, so its words are returned directly.
            if (numbers == int.MinValue)
                return "Minus Two Hundred and Fourteen Crore Seventy Four Lakh Eighty Three Thousand Six Hundred and Forty Eight";

            int number = numbers;
            int[] Piles = new int[4];
            int hPile = 0, i, units, tens, hundreds;
            StringBuilder sb = new StringBuilder();

            if (number < 0)
            {
                sb.Append("Minus ");
                number = -number;
            }
            String[] Small = { "", "One ", "Two ", "Three ", "Four ", "Five ", "Six ", "Seven ", "Eight ", "Nine " };
            String[] Twenty = { "Ten ", "Eleven ", "Twelve ", "Thirteen ", "Fourteen ", "Fifteen ", "Sixteen ", "Seventeen ", "Eighteen ", "Nineteen " };
            String[] Thousands = { "Twenty ", "Thirty ", "Forty ", "Fifty ", "Sixty ", "Seventy ", "Eighty ", "Ninety " };
            String[] Lakh = { "Thousand ", "Lakh ", "Crore " };
            // This splits the number into Indian groups: units below 1000, then thousands, lakhs
            // and crores, each 0–99 except crores. For 12345678 the piles are [678, 45, 23, 1],
            // which gives "One Crore Twenty Three Lakh Forty Five Thousand Six Hundred and Seventy
            // Eight".
            Piles[0] = number % 1000; Piles[1] = number / 1000;
            Piles[2] = number / 100000;
            Piles[1] = Piles[1] - 100 * Piles[2];
            Piles[3] = number / 10000000;
            Piles[2] = Piles[2] - 100 * Piles[3];
            // Find the highest non-zero pile so that output starts there.
            for (i = 3; i > 0; i--)
            {
                if (Piles[i] != 0)
                {
                    hPile = i;
                    break;
                }
            }
            for (i = hPile; i >= 0; i--)
            {
                if (Piles[i] != 0)
                {
                    units = Piles[i] % 10;
                    tens = Piles[i] / 10;
                    hundreds = Piles[i] / 100; tens = tens - 10 * hundreds;
                    if (hundreds > 0) sb.Append(Small[hundreds] + "Hundred ");
                    if (units > 0 || tens > 0)
                    {
                        // "and" is written before the tens and units of any pile that has
                        // hundreds, and always for the lowest pile. A number below 100 therefore
                        // starts with "and", for example 45 gives "and Forty Five".
                        if (hundreds > 0 || i == 0) sb.Append("and ");
                        if (tens == 0) sb.Append(Small[units]);
                        else if (tens == 1) sb.Append(Twenty[units]);
                        else sb.Append(Thousands[tens - 2] + Small[units]);
                    }
                    // Lakh[i - 1] names the pile: 1 is Thousand, 2 is Lakh, 3 is Crore.
                    if (i != 0) sb.Append(Lakh[i - 1]);
                }
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Convert rupees to in words
        /// </summary>
        /// <param name="money"></param>
        /// <returns></returns>
        public static string RupeesInwords(decimal money)
        {
            string retval = "";
            money = Math.Round(money, 2);

            // The split relies on the decimal's string form using "." as the separator.
            if (money.ToString().Contains("."))
            {
                // Rupees beyond the int range make Convert.ToInt32 throw.
                var rupees = Convert.ToInt32(money.ToString().Substring(0, money.ToString().IndexOf(".")));
                // Paise are the two decimals of the rounded amount. For example, 12.5 gives 50.
                var paise = (int)((money - rupees) * 100);

                var rups = InWords(rupees);
                var pss = InWords(paise);

                // This removes the leading "and " that InWords gives for values below 100.
                if (rups.StartsWith("and"))
                {
                    rups = rups.Substring(4);
                }

                if (pss.StartsWith("and"))
                {
                    pss = pss.Substring(4) + " paise";
                }

                // A zero paise part, such as 100.00, prints rupees only.
                if (paise > 0)
                {
                    retval = rups + " and " + pss;
                }
                else
                {
                    retval = rups;
                }
            }
            else
            {
                retval = InWords(Convert.ToInt32(money.ToString()));
                if (retval.StartsWith("and"))
                {
                    retval = retval.Substring(4);
                }
            }
            return retval;
        }

        /// <summary>
        /// Function to load the HTML Template for printing invoices.
        /// This is to reuse the entire HTML so as not to rewrite the code
        /// for the sales and sales return invoice.
        /// </summary>
        /// <returns></returns>
        public static string LoadInvoiceTemplate(string type)
        {
            // Any type other than "duplicate" uses the first template.
            string template = "invoice-gst-01.html";

            switch (type)
            {
                case "triplicate":
                    template = "invoice-gst-01.html";
                    break;

                case "duplicate":
                    template = "invoice-gst-02.html";
                    break;
            }

            // The path is relative to the current working directory. If the file is missing, an
            // error is shown and an empty string is returned.
            if (File.Exists("Formats/" + template))
            {
                return File.ReadAllText("Formats/" + template);
            }
            else
            {
                MsgBox.Error("Invoice Template not found. Please check and try again!", "Print Invoice");
            }
            return "";
        }

        /// <summary>
        /// Function to get the text between the start and end expressions.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static string GetString(string d, string start, string end)
        {
            int Start, End;
            // This returns the text after the first occurrence of start, up to the next occurrence
            // of end.
            Start = d.IndexOf(start) + start.Length;
            End = d.IndexOf(end, Start);

            return d.Substring(Start, End - Start);
        }

        /// <summary>
        /// To remove the repeated base string
        /// </summary>
        /// <param name="d"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="expanded"></param>
        /// <returns></returns>
        public static string GetBase(string d, string start, string end, string expanded = "")
        {
            string result = "";
            int Start, End;
            // The span from start through the end marker is replaced by a single "<BASEREPEAT" +
            // expanded + ">" marker. The text on both sides is kept.
            Start = d.IndexOf(start);
            End = d.IndexOf(end, Start) + end.Length;

            result = d.Substring(0, Start);
            result += "<BASEREPEAT" + expanded + ">" + d.Substring(End);

            return result;
        }

        /// <summary>
        /// Function to return a hyphen if the value is zero
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ZeroHyphen(decimal value)
        {
            // Zero is shown as "-". Other values always have two decimals.
            return (value != 0 ? value.ToString("0.00") : "-");
        }

        /// <summary>
        /// Confirm if the user wants to quit the entire application.
        /// This is a application call scope.
        /// </summary>
        public static void ConfirmAndCloseWindow()
        {
            if (MsgBox.Question("Do you want to close " + App.AppName + "?", "Close"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Confirm if the user wants to cancel just the page being ported.
        /// This is a page call scope.
        /// </summary>
        public static void ConfirmAndClosePage(Page page)
        {
            if (MsgBox.Question("Do you want to cancel this update?", "Cancel Update"))
            {
                if (page.NavigationService.CanGoBack)
                {
                    page.NavigationService.GoBack();
                }
                else
                {
                    // With no back history, the whole hosting window is closed.
                    Window.GetWindow(page).Close();
                }
            }
        }

        /// <summary>
        /// Common form action to close the form or go 1 step previous
        /// by means of checking the back navigation frame
        /// </summary>
        /// <param name="page"></param>
        public static void GoBackOrClose(Page page, bool forceClose = false, bool questionClose = false)
        {
            if (questionClose)
            {
                if (!MsgBox.Question("Do you want to cancel the current process?", "Cancel"))
                    return;

                if (page.NavigationService.CanGoBack)
                {
                    page.NavigationService.GoBack();
                }
                else
                {
                    // With no history, navigating to null clears the frame content instead of
                    // closing the window.
                    page.NavigationService.Navigate(null);
                }
                return;
            }

            if (forceClose)
            {
                page.NavigationService.Navigate(null);
                return;
            }

            if (page.NavigationService.CanGoBack)
            {
                page.NavigationService.GoBack();
            }
            else
            {
                page.NavigationService.Navigate(null);
            }
        }
    }
}
