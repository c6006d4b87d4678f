/*
 * Copies the database file into a backup folder, naming the copy from the profile's fiscal year,
 * the profile name and the current hour. The folder and source path come from app settings. When
 * they are absent, it uses a Backup folder beside the executable and Database.Filename, and it
 * creates the folder if missing. Any exception ends the call silently, so callers get no sign of
 * whether a copy was made.
 */
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using System;
using System.Configuration;
using System.IO;

namespace Simplify.Core.DataHelpers
{
    public static class BackupDatabase
    {
        public static void PerformBackup(Profile profile)
        {
            try
            {
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                string bakPath = ConfigurationManager.AppSettings["BackupFolder"];
                if (string.IsNullOrEmpty(bakPath))
                {
                    bakPath = AppDomain.CurrentDomain.BaseDirectory + "Backup";
                    if (!Directory.Exists(bakPath))
                    {
                        Directory.CreateDirectory(bakPath);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(bakPath) && !Directory.Exists(bakPath))
                    {
                        Directory.CreateDirectory(bakPath);
                    }
                }
                string dbPath = ConfigurationManager.AppSettings["BackupFile"];
                if (string.IsNullOrEmpty(dbPath))
                {
                    dbPath = Database.Filename;
                }
                string fileName = GlobalHelper.DateTimeToFiscalString(profile.Fiscal) + "_" + profile.Name + " " + DateTime.Now.ToString("dd-MM-yyyy HH");
                fileName = fileName.Replace("/", "");
                fileName = fileName.Replace("&", "and");
                fileName = fileName.Replace(",", "");
                fileName = fileName.Replace(".", "");
                fileName += ".bak";
                // The name goes no finer than the hour and overwrite is on, so a second backup
                // within the same hour replaces the first.
                File.Copy(dbPath, bakPath + "\\" + fileName, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
