/*
 * Parses a JSON message into an Action and stores it in the current user's registry under
 * Software\SG17, in a subkey named by its GSTin, from which it can be read back later.
 * GetMessageForThisCompany deserializes and then writes, while ReadMessageFromRegistry reads the
 * subkey for a given GSTin. Missing keys are created on the way, so reading an unknown GSTin gives
 * an Action with empty strings.
 */
using System;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace Simplify.Core.DataHelpers
{
    public static class CheckRegistration
    {
        //Data will be in Json format

        public static Action GetMessageForThisCompany(string data, string gst = "")
        {
            // Returned as it is when deserialization throws, so callers get a blank Action rather
            // than null.
            Action action = new Action();
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                action = js.Deserialize<Action>(data);
                // Any exception from parsing or writing is swallowed below; a null result deletes
                // the subkey named by gst instead of writing.
                WriteActionToRegistry(action, gst);
            }
            catch (Exception ex)
            {
            }

            return action;
        }

        public static Action ReadMessageFromRegistry(string gst)
        {
            return ReadActionFromRegistry(gst);
        }

        private static void WriteActionToRegistry(Action action, string gst = "")
        {
            RegistryKey RootKey = Registry.CurrentUser.OpenSubKey("Software", true);
            // CreateSubKey makes sure SG17 exists, and the key is then reopened writable.
            RootKey.CreateSubKey("SG17");
            RootKey = RootKey.OpenSubKey("SG17", true);
            
            if (action == null)
            {
                // Passing false means no exception is thrown when that subkey is absent.
                RootKey.DeleteSubKeyTree(gst, false);
                return;
            }

            RootKey.CreateSubKey(action.GSTin);
            RootKey = RootKey.OpenSubKey(action.GSTin, true);
            RootKey.SetValue("GSTin", action.GSTin);
            RootKey.SetValue("Message", action.Message);
            RootKey.SetValue("Since", action.Since);
            RootKey.SetValue("Act", action.Act);
        }

        private static Action ReadActionFromRegistry(string gst)
        {
            Action action = new Action();

            RegistryKey RootKey = Registry.CurrentUser.OpenSubKey("Software", true);
            RootKey.CreateSubKey("SG17");
            RootKey = RootKey.OpenSubKey("SG17", true);

            RootKey.CreateSubKey(gst);
            RootKey = RootKey.OpenSubKey(gst, true);

            action.GSTin = RootKey.GetValue("GSTin", "").ToString();
            action.Message = RootKey.GetValue("Message", "").ToString();

            try
            {
                // Since was stored as text, so it is parsed back; a missing value becomes the
                // current time, and unparsable text leaves the default DateTime.
                action.Since = Convert.ToDateTime(RootKey.GetValue("Since", DateTime.Now).ToString());
            }
            catch (Exception ex)
            {
            }
            

            action.Act = RootKey.GetValue("Act", "").ToString();
            return action;
        }

        
    }

    public class Action
    {
        public string GSTin { get; set; }
        public string Message { get; set; }
        public DateTime Since { get; set; }
        public string Act { get; set; }
    }
}
