using Android.Views.InputMethods;
using Android.Views;
using Android.Content;
using Android.Support.V4.App;
using Android.App;

namespace Caldalor.Droid
{
	internal class AndroidService
	{
		public static void ShowKeyboard (View pView, Context context)
		{
			pView.RequestFocus ();
			InputMethodManager inputMethodManager = (InputMethodManager) context.ApplicationContext.GetSystemService (Context.InputMethodService);
			inputMethodManager.ShowSoftInput (pView, ShowFlags.Explicit);
			inputMethodManager.ToggleSoftInput (ShowFlags.Explicit, HideSoftInputFlags.ImplicitOnly);
		}

		public static void HideKeyboard (View pView, Context context)
		{
			InputMethodManager inputMethodManager = (InputMethodManager) context.ApplicationContext.GetSystemService (Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow (pView.WindowToken, HideSoftInputFlags.None);
		}
		
		
		//http://stackoverflow.com/questions/12699283/correct-implementation-of-the-navigateupfromsametask-method
		public static void NavigateUp(Context c, bool checkParentStack){
			
			//Context Namechanger
			Activity activity = (Activity) c;
			
			//If you want to consider the parent stack
			if(checkParentStack == true){
				
				//If there are any items in the stack
				if(((ApplicationState)c.ApplicationContext).ParentActivityStack.Count > 0){
					
					//Get the last activity
					Activity pActivity = ((ApplicationState)c.ApplicationContext).ParentActivityStack.Pop();
					
					//If the last activity is the same as the activity, then clear that one too.
					if(pActivity.Class != c.Class){
						
						//Navigate to the activity
						Intent upIntent = new Intent(activity, pActivity.Class);
						NavUtils.NavigateUpTo(activity, upIntent);
					}
					else{
						
						//Navigate from the same using the same task
						NavUtils.NavigateUpFromSameTask(activity);
					}	
				}
				else{
					
					//Navigate from the same using the same task
					NavUtils.NavigateUpFromSameTask (activity);
				}
			}
			else{
				
				//Navigate from the same using the same task
				NavUtils.NavigateUpFromSameTask (activity);
			}
		}
	}
}
