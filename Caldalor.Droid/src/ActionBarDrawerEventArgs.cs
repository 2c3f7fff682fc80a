/*
 * Carries a drawer event's details: the drawer view, its slide offset and a new state value, all
 * set through properties after construction.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;

namespace Caldalor.Droid
{
	public class ActionBarDrawerEventArgs : EventArgs
	{
		public ActionBarDrawerEventArgs () : base ()
		{
		}

		public View DrawerView { get; set; }
		public float SlideOffset { get; set; }
		public int NewState { get; set; }
	}
}
