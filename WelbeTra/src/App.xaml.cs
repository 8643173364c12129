/*
 * Builds the application and makes an AppShell its main page.
 */
namespace WelbeTra
{
    public partial class App : Application
	{
		public App()
		{
			InitializeComponent();

			MainPage = new AppShell();
		}
	}
}
