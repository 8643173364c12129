/*
 * Builds the MAUI app: sets App as the root, registers two OpenSans fonts under aliases that
 * markup can use, and enables the Community Toolkit.
 */
using CommunityToolkit.Maui;

namespace WelbeTra
{
    public static class MauiProgram
	{
		public static MauiApp CreateMauiApp()
		{
			var builder = MauiApp.CreateBuilder();
			builder
				.UseMauiApp<App>()
				.ConfigureFonts(fonts =>
				{
					fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
					fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				})
				.UseMauiCommunityToolkit();

			return builder.Build();
		}
	}
}
