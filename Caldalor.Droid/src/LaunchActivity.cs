/*
 * Splash activity that, on each resume, tries to restore a session from the stored credentials and
 * then starts DrawerMenuActivity. A failed or skipped sign-in never stops the start.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Caldalor.Droid
{
    // Splash Screen Activity
    [Activity (
        Theme = "@style/LaunchTheme", 
        MainLauncher = true, 
        NoHistory = true,
        Icon = "@drawable/app_icon",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class LaunchActivity : Activity
    {
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
        }
        
        /// <summary>
        /// The work runs on resume rather than on create, and NoHistory drops this activity from
        /// the back stack once the next one is shown.
        /// </summary>
        protected async override void OnResume ()
        {
            base.OnResume ();

            Intent mainIntent = new Intent(this, typeof(DrawerMenuActivity));
            mainIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);

            // Initiallize Session
            if (!String.IsNullOrEmpty (KeychainService.GetCredentials (Android.App.Application.Context) [0])) {
                // InitSession failures are swallowed, so the next activity starts whether or not
                // sign-in worked.
                try {
                    // User had signed in so automatically sign them in
                    var credentials = KeychainService.GetCredentials (Android.App.Application.Context);
                    await ((ApplicationState)Application).InitSession (credentials [0], credentials [1]);
                } catch {
                }
            }
            
            // Start the next activity
            StartActivity (mainIntent);
        }
    }
}
