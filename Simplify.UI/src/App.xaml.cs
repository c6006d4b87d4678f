using Simplify.Core.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Simplify.UI
{
    /// <summary>
    /// The program's shared state: the open company's profile, the lists the pages read, the theme
    /// and the dates of the last report.
    /// </summary>
    public partial class App : Application
    {
        public static string AppName = "Simplify";
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;
        public static Profile profile;
        public static List<Accounts> accounts = new List<Accounts>();
        public static List<Items> products = new List<Items>();
        public static List<States> states = new List<States>();
        public static bool canUseTheSoftware;
        public static string DisableNegativeStock = "False";
        public static string ThemeColor = "";
        public static string ThemeBackground = "";
        public static DateTime globalFrom;
        public static DateTime globalUpto;
    }
}
