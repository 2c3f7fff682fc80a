/*
 * Handles push callbacks from the GCM client library. On registration it registers the device's id
 * with Kinvey for the person held in ApplicationState. On each message it sets
 * ApplicationState.PageSaver to 4 and posts a notification whose tap opens DrawerMenuActivity. Its
 * sender ids come from GcmBroadcastReceiver, which routes broadcasts here.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Gcm.Client;

namespace Caldalor.Droid
{
    [Service]
    public class GcmService : GcmServiceBase
    {
        public GcmService ()
            : base(GcmBroadcastReceiver.SENDER_IDS)
        {
        }

        protected override async void OnRegistered (Context context, string registrationId)
        {
            Console.WriteLine ("Registered! Id: " + registrationId);
            // The application context is cast to ApplicationState, so Person must already be set
            // when registration completes, or this line throws.
            string user = ((ApplicationState)context.ApplicationContext).Person.Id;

            Kinvey.Core.IKinveyUserService userService = Kinvey.Core.KinveyFactory.GetUserService();

            // Runs after OnRegistered has returned to its caller, as the method is async void; a
            // failure here cannot reach that caller, so it is caught here.
            try
            {
                var response = await userService.RegisterDeviceForPush("android", registrationId, user);

                Console.WriteLine("Status Code: " + response);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Push registration failed: " + ex);
            }
        }

        protected override void OnUnRegistered (Context context, string registrationId)
        {

        }

        protected override void OnMessage (Context context, Intent intent)
        {
            var notifManager = GetSystemService(NotificationService) as NotificationManager;
            Intent mainActivity = new Intent(this, typeof(DrawerMenuActivity));
            ((ApplicationState) context.ApplicationContext).PageSaver = 4;

            Notification notif = new Notification(Resource.Drawable.app_icon, "New Message!");

            notif.Flags = NotificationFlags.AutoCancel;
            notif.Defaults = NotificationDefaults.Sound;

            // The title comes from the intent's msg extra and the body is left empty; the pending
            // intent gets request code 0 and no flags.
            notif.SetLatestEventInfo(this, intent.Extras.GetString("msg"), string.Empty, PendingIntent.GetActivity(this, 0, mainActivity, 0));

            // Because the id is fixed at 1, a new message replaces an earlier notification that is
            // still showing.
            notifManager.Notify(1, notif);
        }

        protected override bool OnRecoverableError (Context context, string errorId)
        {
            return false;
        }

        protected override void OnError (Context context, string errorId)
        {

        }
    }
}
