/*
 * Android application entry point that passes app construction to MauiProgram.CreateMauiApp; the
 * handle constructor is the form the Android runtime calls.
 */
using System;
using System.Runtime;

using Android.App;
using Android.Runtime;

namespace WelbeTra
{
    [Application]
	public class MainApplication : MauiApplication
	{
		public MainApplication(IntPtr handle, JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
	}
}
