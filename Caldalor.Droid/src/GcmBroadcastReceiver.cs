/*
 * Receives push broadcasts and passes them to GcmService through the generic base class. Senders
 * must hold the C2DM SEND permission, and only receive, registration and retry intents in the
 * app's category get through.
 */
using Android.App;
using Android.Content;
using Gcm.Client;

namespace Caldalor.Droid
{
    [BroadcastReceiver(Permission="com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new string[]{"com.google.android.c2dm.intent.RECEIVE"}, Categories = new string[]{"net.galravex.caldalor.android"})]
    [IntentFilter(new string[]{"com.google.android.c2dm.intent.REGISTRATION"}, Categories = new string[]{"net.galravex.caldalor.android"})]
    [IntentFilter(new string[]{"com.google.android.c2dm.intent.RETRY"}, Categories = new string[]{"net.galravex.caldalor.android"})]
    public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
    {
        // GcmService's constructor passes these ids to its base class.
        public static string[] SENDER_IDS = {"YOUR_GCM_SENDER_ID"};

    }
}
