/*
 * Declares the delegate type for handlers that receive a sender and ActionBarDrawerEventArgs.
 */
namespace Caldalor.Droid {
	public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
