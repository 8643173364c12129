/*
 * Shell-based navigation host; its constructor only loads the layout defined in markup.
 */
using WelbeTra.Pages;

namespace WelbeTra
{
    public partial class AppShell : Shell
	{
		public AppShell()
		{
			InitializeComponent();
		}
	}
}
