/*
 * Startup splash that loads settings, prepares the application and then opens either the company
 * picker or the main window. The constructor reads theme and stock settings from app config. Once
 * the window has loaded, Initialize runs on a thread-pool thread to load the profile, check
 * legality, update the database and resources, apply theme and culture, and register app-wide
 * keyboard handlers. Creating the next window and closing this splash are marshalled back to the
 * UI thread through the Dispatcher.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Simplify.UI
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : Window
    {
        readonly string themeColor = "";
        readonly string themeBackground = "";

        public StartWindow()
        {
            InitializeComponent();
            themeColor = ConfigurationManager.AppSettings["ThemeColor"].ToString();
            themeBackground = ConfigurationManager.AppSettings["ThemeBackground"].ToString();

            try
            {
                // A missing DisableNegativeStock key gives null, so the null-coalescing operator
                // stores the string "False". The setting is kept as text, not as a bool.
                App.DisableNegativeStock = ConfigurationManager.AppSettings["DisableNegativeStock"]?.ToString() ?? "False";
            }
            catch (Exception)
            {
                App.DisableNegativeStock = "False";
            }

            Loaded += (s, e) =>
            {
                // The comparison ignores case, so "Dark" and "dark" both give the black border.
                if (themeBackground.ToLower() == "dark")
                    borderBackground.Background = new SolidColorBrush(Colors.Black);

                // Initialize runs off the UI thread and its return value is discarded. It reaches
                // the UI only through Dispatcher.Invoke.
                Task.Run(() => Initialize());
            };
        }

        private bool Initialize()
        {
            bool result = false;

            // The first Profile row is used, and its GSTin is read below whenever the legality
            // check throws.
            App.profile = Database.GetList<Profile>().FirstOrDefault();

            try
            {
                Helper.CheckForLegality();
            }
            catch (Exception)
            {
                // A failed legality check does not stop startup by itself. Only an Act of "stop"
                // ends initialization, and in that case no window is opened and this splash stays
                // as it is.
                var r = CheckRegistration.ReadMessageFromRegistry(App.profile.GSTin);
                if (r.Message.Length > 0)
                {
                    MsgBox.Warning(r.Message, "Information");
                }
                if (r.Act.ToLower() == "stop")
                {
                    MsgBox.Warning(r.Message, "Information");
                    result = false;
                    return result;
                }
            }

            UpdateDatabase.Update();
            UpdateDatabase.UpdateResources();

            UpdateTheme();
            UpdateCultureInfo();
            RegisterEventManager();

            // Windows must be created and closed on the thread that owns the Dispatcher, so this
            // block is marshalled from the worker thread.
            this.Dispatcher.Invoke(() =>
            {
                if (App.canUseTheSoftware)
                {
                    // Any saved company entry sends the user to the picker. With none, MainWindow
                    // opens on the database file already set.
                    if (CompanyExtensions.ReadCompanies().ConvertToCompanies().Count() > 0)
                    {
                        var window = new CompanyWindow();
                        window.Show();
                    }
                    else
                    {
                        var window = new MainWindow();
                        window.Show();
                    }
                }
                else
                {
                    // When App.canUseTheSoftware is false, the registry message is shown and
                    // "stop" shuts the application down. Any other Act continues to the same
                    // window choice as above.
                    var r = CheckRegistration.ReadMessageFromRegistry(App.profile.GSTin);
                    if (r.Message.Length > 0)
                    {
                        MsgBox.Warning(r.Message, "Information");
                    }
                    if (r.Act.ToLower() == "stop")
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                    else
                    {
                        if (CompanyExtensions.ReadCompanies().ConvertToCompanies().Count() > 0)
                        {
                            var window = new CompanyWindow();
                            window.Show();
                        }
                        else
                        {
                            var window = new MainWindow();
                            window.Show();
                        }
                    }
                }

                // Close is skipped only on the "stop" path, where the application is already
                // shutting down.
                Close();
            });

            return result;
        }

        private void RegisterEventManager()
        {
            // Class handlers apply to every instance of the type in all windows, and each call
            // adds another handler, so this must run once per process.
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.KeyDownEvent, new KeyEventHandler(TextBox_KeyDown));
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.LostFocusEvent, new RoutedEventHandler(TextBox_LostFocus));
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotFocusEvent, new RoutedEventHandler(TextBox_GotFocus));
            EventManager.RegisterClassHandler(typeof(CheckBox), CheckBox.KeyDownEvent, new KeyEventHandler(CheckBox_KeyDown));
            EventManager.RegisterClassHandler(typeof(ComboBox), ComboBox.KeyDownEvent, new KeyEventHandler(ComboBox_KeyDown));
            EventManager.RegisterClassHandler(typeof(DatePicker), DatePicker.PreviewKeyUpEvent, new KeyEventHandler(DatePicker_PreviewKeyUpEvent));
        }

        private void UpdateCultureInfo()
        {
            // With en-IN and a dd-MM-yyyy short date, 5 March 2024 is shown as 05-03-2024.
            CultureInfo culture = new CultureInfo("en-IN");
            culture.DateTimeFormat.ShortDatePattern = "dd-MM-yyyy";

            // The default cultures cover threads created later. The current-thread lines affect
            // only the worker thread running Initialize.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Without this override, WPF elements format bindings as en-US whatever the thread
            // culture is. OverrideMetadata throws if called twice for the same type, which is
            // another reason this runs only once.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                        typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(
                                XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private void UpdateTheme()
        {
            App.ThemeColor = themeColor;
            App.ThemeBackground = themeBackground;

            // The pack URIs splice the config values into resource names, so ThemeBackground and
            // ThemeColor must match theme files shipped in those assemblies, for example Dark for
            // MaterialDesignTheme.Dark.xaml.
            var r1 = new ResourceDictionary(){Source=new Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme."+ themeBackground + ".xaml", UriKind.RelativeOrAbsolute)};
            Application.Current.Resources.MergedDictionaries.Add(r1);

            var r2 = new ResourceDictionary(){Source=new Uri("pack://application:,,,/MaterialDesignColors;component/Themes/Recommended/Primary/MaterialDesignColor." + themeColor + ".xaml", UriKind.RelativeOrAbsolute)};
            Application.Current.Resources.MergedDictionaries.Add(r2);
        }

        private void DatePicker_PreviewKeyUpEvent(object sender, KeyEventArgs e)
        {
            // With no selected date, the shortcuts start from today. AddMonths clamps the day, so
            // Ctrl+Up from 31-01-2024 gives 29-02-2024.
            DateTime dt = (sender as DatePicker).SelectedDate ?? DateTime.Now;
            // Only the left Ctrl key counts, whether or not its toggled state is set.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                e.Handled = true;
                if (e.Key == Key.Up) (sender as DatePicker).SelectedDate = dt.AddMonths(1);
                else if (e.Key == Key.Down) (sender as DatePicker).SelectedDate = dt.AddMonths(-1);
            }
            else
            {
                // Delete resets the date to today and is left unhandled. Every other key pressed
                // without Ctrl is marked handled, even when it changes nothing.
                if (e.Key == Key.Delete) (sender as DatePicker).SelectedDate = DateTime.Now;
                else
                {
                    e.Handled = true;
                    if (e.Key == Key.Up) (sender as DatePicker).SelectedDate = dt.AddDays(1);
                    else if (e.Key == Key.Down) (sender as DatePicker).SelectedDate = dt.AddDays(-1);
                    else if (e.Key == Key.Prior) (sender as DatePicker).SelectedDate = dt.AddDays(10);
                    else if (e.Key == Key.Next) (sender as DatePicker).SelectedDate = dt.AddDays(-10);
                }
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.Tag != null)
                Helper.ValidateTextBox(textBox);

            // Selecting all on focus lets typing replace the existing value.
            if (textBox.Text.Length > 0) textBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.Tag != null)
                Helper.ValidateTextBox(textBox);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            // Return moves to the next control only in single-line boxes; a box that accepts
            // returns keeps the newline.
            if (e.Key == Key.Return & !textBox.AcceptsReturn)
                MoveToNextUIElement(e);
        }

        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                MoveToNextUIElement(e);
        }

        private void CheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            // MoveToNextUIElement ignores which key was pressed, so any key press that succeeds in
            // moving focus also toggles the check box.
            MoveToNextUIElement(e);
            if (e.Handled)
            {
                var checkBox = (CheckBox)sender;
                checkBox.IsChecked = !checkBox.IsChecked;
            }
        }

        /// <summary>
        /// e.Handled is set only when focus actually moved, and CheckBox_KeyDown relies on that to
        /// decide whether to toggle.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                if (elementWithFocus.MoveFocus(request))
                    e.Handled = true;
            }
        }
    }
}
