using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI
{
    /// <summary>
    /// A window that shows one page as a dialog over the main window.
    /// </summary>
    public class DialogHostWindow : Window
    {
        public DialogHostWindow(Page page)
        {
            Title = page.Title;
            Content = new Frame { Content = page, NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;
        }
    }
}
