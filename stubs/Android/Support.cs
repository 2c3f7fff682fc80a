// Stand-in for the Android support libraries (Android.Support.V4.App, .View, .Widget and
// Android.Support.V13.App): the drawer, its toggle and up navigation. Only what the app calls.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Activity
    {
    }

    /// <summary>The action bar's button that opens and closes the drawer; the drawer tells it how it moves.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        readonly Android.Support.V4.Widget.DrawerLayout drawer;

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            drawer = drawerLayout;
        }

        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        /// <summary>The home button opens or closes the drawer.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != Android.Resource.Id.Home)
                return false;
            if (drawer.Open)
                drawer.CloseDrawer(null);
            else
                drawer.OpenDrawer();
            return true;
        }

        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
        {
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }
    }

    /// <summary>Up navigation to the parent named by an activity's PARENT_ACTIVITY metadata.</summary>
    public static class NavUtils
    {
        public static void NavigateUpFromSameTask(Activity sourceActivity)
        {
            var parent = sourceActivity.GetType().GetCustomAttributes<MetaDataAttribute>()
                .FirstOrDefault(m => m.Name == "android.support.PARENT_ACTIVITY");
            if (parent == null)
            {
                sourceActivity.Finish();
                return;
            }
            var type = Phone.AppAssembly.GetTypes().First(t => ((t.Namespace ?? "").ToLowerInvariant() + "." + t.Name) == parent.Value);
            NavigateUpTo(sourceActivity, new Intent(sourceActivity, type));
        }

        /// <summary>Finishes the activities above the target, or replaces them with it when it is not on the stack.</summary>
        public static void NavigateUpTo(Activity sourceActivity, Intent upIntent)
        {
            Phone.NavigateUpTo(sourceActivity, upIntent);
        }
    }
}

namespace Android.Support.V4.View
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A layout whose second child is a drawer that slides over the first.</summary>
    public class DrawerLayout : ViewGroup
    {
        IDrawerListener listener;

        public DrawerLayout(Context context) : base(context)
        {
        }

        internal bool Open;

        public interface IDrawerListener
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public void SetDrawerListener(IDrawerListener listener)
        {
            this.listener = listener;
        }

        public void SetDrawerShadow(int shadowDrawable, int gravity)
        {
        }

        internal void OpenDrawer()
        {
            Open = true;
            if (listener != null)
                listener.OnDrawerOpened(GetChildAt(1));
        }

        public void CloseDrawer(Android.Views.View drawerView)
        {
            Open = false;
            if (listener != null)
                listener.OnDrawerClosed(GetChildAt(1));
        }
    }
}

namespace Android.Support.V13.App
{
    /// <summary>The app imports this namespace and calls nothing in it.</summary>
    static class Namespace
    {
    }
}
