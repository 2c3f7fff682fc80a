/*
 * Each override first keeps the base toggle's own drawer behaviour and then raises its event only
 * when a handler is attached. The null check lets the toggle run with no subscribers at all.
 */
using System;

using Android.App;
using Android.Views;
using Android.Support.V4.Widget;

namespace Caldalor.Droid
{
	/// <summary>
	/// The drawer's toggle: the support library's ActionBarDrawerToggle, whose drawer callbacks are
	/// also raised as events carrying ActionBarDrawerEventArgs. The base runs first in each.
	/// </summary>
	public class MyActionBarDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle
	{
		/// <summary>
		/// All four events share one handler type. Each event arguments object fills only the
		/// fields of its callback: DrawerView for open and close, DrawerView and SlideOffset for
		/// slide, and NewState alone for a state change.
		/// </summary>
		public event ActionBarDrawerChangedEventHandler DrawerClosed;
		public event ActionBarDrawerChangedEventHandler DrawerOpened;
		public event ActionBarDrawerChangedEventHandler DrawerSlide;
		public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

		public MyActionBarDrawerToggle (Activity activity, DrawerLayout drawerLayout, int drawerImageRes,
		                                int openDrawerContentDescRes, int closeDrawerContentDescRes)
			: base (activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
		{
		}

		public override void OnDrawerClosed (View drawerView)
		{
			base.OnDrawerClosed (drawerView);
			if (DrawerClosed != null)
				DrawerClosed (this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}

		public override void OnDrawerOpened (View drawerView)
		{
			base.OnDrawerOpened (drawerView);
			if (DrawerOpened != null)
				DrawerOpened (this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
		}

		/// <summary>
		/// Called for every step of a drag, so a new arguments object is built on each call while
		/// handlers are attached.
		/// </summary>
		public override void OnDrawerSlide (View drawerView, float slideOffset)
		{
			base.OnDrawerSlide (drawerView, slideOffset);
			if (DrawerSlide != null)
				DrawerSlide (this, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
		}

		/// <summary>
		/// Only the state value is passed on; DrawerView stays unset in these arguments.
		/// </summary>
		public override void OnDrawerStateChanged (int newState)
		{
			base.OnDrawerStateChanged (newState);
			if (DrawerStateChanged != null)
				DrawerStateChanged (this, new ActionBarDrawerEventArgs { NewState = newState });
		}
	}
}
