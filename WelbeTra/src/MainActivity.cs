/*
 * Declares the Android launcher activity, shown with the splash theme, which handles the listed
 * configuration changes itself rather than being recreated for them.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace WelbeTra
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
	public class MainActivity : MauiAppCompatActivity
	{
	}
}
