// Stand-in for the CommunityToolkit.Maui package, which no registry here serves: only the members
// that WelbeTra calls.
namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		/// <summary>
		/// The app uses nothing that needs registering, so the builder is handed back as it is.
		/// </summary>
		public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
	}
}

namespace CommunityToolkit.Maui.Converters
{
	public class ByteArrayToImageSourceConverter
	{
		/// <summary>
		/// Makes an image source that reads the given bytes, or null when there are none.
		/// </summary>
		public ImageSource ConvertFrom(byte[] value) =>
			value == null ? null : ImageSource.FromStream(() => new MemoryStream(value));
	}
}
