using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Locations;

using Newtonsoft.Json;

namespace Caldalor.Droid
{
    public class KeychainService 
    {
        // [1] Local storage - access these using GetSharedPreference(app name);
        // Should take care of:
        //   -> 1a - Setting sharedpreferences based on keys/values sent through params
        //   -> 1b - Getting sharedpreferences based on keys/values sent through params 
        //   -> 1c - Clearing all sharedpreferences/(local stored data) 
        public KeychainService () 
        {
            
        }

        // 1a - Setting sharedpreferences based on keys/values sent through params
        public static void StoreCredentials (Context c, string username, string password) {
            // All three methods must use this same file name, or reads and clears miss the stored
            // values.
            var prefs = c.GetSharedPreferences ("wm_", FileCreationMode.Private);
            var prefEditor = prefs.Edit ();
            prefEditor.PutString ("USER", username);
            prefEditor.PutString ("PASS", password);
            // Commit writes synchronously and blocks until the values are saved.
            prefEditor.Commit ();
        }

        // 1b - Getting sharedpreferences based on keys/values sent through params
        public static string[] GetCredentials (Context c) {
            var prefRead = c.GetSharedPreferences ("wm_", FileCreationMode.Private);

            // Strings
            string u = prefRead.GetString ("USER", string.Empty);
            // A missing key yields an empty string rather than null, so "nothing stored" reads as
            // two empty strings.
            string p = prefRead.GetString ("PASS", string.Empty);

            // Callers index the result positionally: [0] is the username, [1] the password.
            return new string[] { u, p };
        }

        // 1c - Clearing all sharedpreferences/(local stored data)
        public static void ClearCredentials (Context c) {
            var prefRead = c.GetSharedPreferences ("wm_", FileCreationMode.Private);
            var prefEditor = prefRead.Edit ();
            // Clear wipes every key in the "wm_" file, not only USER and PASS, so anything else
            // stored there is lost too.
            prefEditor.Clear ();
            prefEditor.Commit ();
        }
    }
}
