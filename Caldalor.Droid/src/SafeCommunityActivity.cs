/*
 * Shows a fixed text page about community safety with an up button. Any menu action navigates back
 * toward the drawer screen; the two toggle actions first set PageSaver so that DrawerMenuActivity,
 * a single instance that receives the return through OnNewIntent, opens People (0) or Events (1).
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;

namespace Caldalor.Droid
{
    /// <summary>
    /// The PARENT_ACTIVITY metadata names the target that NavUtils.NavigateUpFromSameTask uses when
    /// AndroidService.NavigateUp falls back to it.
    /// </summary>
    [Activity(Label = "Safe Community", Icon = "@drawable/safety", ScreenOrientation = ScreenOrientation.Portrait)]
	[MetaData("android.support.PARENT_ACTIVITY", Value = "caldalor.droid.DrawerMenuActivity")]
    public class SafeCommunityActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SafeCommunityLayout);

            ActionBar.SetBackgroundDrawable(((ApplicationState)Application).ActionBarBackground);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetHomeButtonEnabled(true);

            TextView paragraph = FindViewById<TextView>(Resource.Id.about_text);
            paragraph.Text = "Wing Ma’am is a community for us, by us. And, we need your help protecting this app and keeping our users safe. Please use the flagging feature we provide to report suspicious or unsafe behavior. General reasons for flagging include harassment, obscene profile pictures, obscene events or suspisions that a person is a cis male. We do not allow cis males on our app. \n\nWhen flagging, let us know details and we will investigate whether that person should be removed from the app. Though we will try our best to monitor, there are bound to be a few bad seeds that pass under our nose. That is where your feedback is greatly appreciated in helping to maintain a safe community that’s for us, by us.";
		}
        
        //built-in action buttons on the right side
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the two toggles change the saved page; any other item leaves it as it was.
            if (item.ItemId == Resource.Id.events_toggle)
                ((ApplicationState)Application).PageSaver = 1;
            else if (item.ItemId == Resource.Id.people_toggle)
                ((ApplicationState)Application).PageSaver = 0; 


            // Every item, including home, leaves this screen. The parent stack in ApplicationState
            // is consulted first.
            AndroidService.NavigateUp(this, true);

            return base.OnOptionsItemSelected(item);
        }
    }
}
