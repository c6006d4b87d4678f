using Simplify.UI.Helpers;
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
                    // The document is late-bound through dynamic, so a missing member only fails
                    // at run time. Passing true shows the print dialog.
                    dynamic idoc = webPrint.Document;
                    idoc.execCommand("Print", true, null);
            };

            btnCancel.Click += (s, e) =>
            {
                this.NavigationService.GoBack();
            };

            Loaded += (s, e) =>
            {
                // Blank first, then the given HTML is rendered in place.
                webPrint.Navigate("about:blank");
                webPrint.NavigateToString(content);
            };
        }
    }
}
