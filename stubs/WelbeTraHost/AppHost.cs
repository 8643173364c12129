// Stand-in for the Android host of WelbeTra, which can't run here. It does the platform's part and
// no more: it builds the app with MauiProgram.CreateMauiApp(), makes the App's window and shows
// AppShell's first page, then delivers taps, typed text and the back button read one a line, shows
// alerts, keeps Preferences in memory and quits. Nothing of the app's own code is copied or replaced.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using WelbeTra;

namespace WelbeTraHost;

public class AppHost
{
	readonly UiLoop loop = new();
	readonly IMauiContext context;
	readonly List<string> alerts = [];
	TextWriter output = Console.Out;
	public readonly Shell Shell;

	public AppHost()
	{
		DispatcherProvider.SetCurrent(loop);
		typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)
			.Invoke(null, [new MemoryPreferences()]);

		MauiApp mauiApp = MauiProgram.CreateMauiApp();
		context = new MauiContext(new HostServices(mauiApp.Services, this));
		IApplication app = mauiApp.Services.GetRequiredService<IApplication>();
		Attach(app, new HostElementHandler(Quit));
		Window window = (Window)app.CreateWindow(null);
		Attach(window, new HostElementHandler(Quit));
		Shell = (Shell)window.Page;
		Attach(Shell, new HostViewHandler());
		((IShellContentController)Shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
		Shell.Navigated += (s, e) => AttachPage();
		AttachPage();
	}

	/// <summary>
	/// The page shown: the top of the shell's navigation stack.
	/// </summary>
	public Page Page => Shell.CurrentPage;

	void Attach(IElement element, IElementHandler handler)
	{
		handler.SetMauiContext(context);
		element.Handler = handler;
	}

	void AttachPage()
	{
		if (Page?.Handler == null)
		{
			Attach(Page, new HostViewHandler());
		}
	}

	/// <summary>
	/// Reads one command a line until the end of the input, printing the page after each.
	/// </summary>
	public void Run(TextReader input, TextWriter output)
	{
		this.output = output;
		BlockingCollection<string> lines = [];
		Task.Run(() =>
		{
			for (string line; (line = input.ReadLine()) != null;)
			{
				lines.Add(line);
			}
			lines.CompleteAdding();
		});
		output.Write(Screen());
		while (!lines.IsCompleted)
		{
			if (lines.TryTake(out string line))
			{
				output.WriteLine("> " + line);
				try
				{
					output.Write(Do(line));
				}
				catch (ArgumentException e)
				{
					output.WriteLine(e.Message);
				}
			}
			else
			{
				loop.RunOne(TimeSpan.FromMilliseconds(20));
			}
		}
	}

	/// <summary>
	/// Runs one command: type TEXT, tap TEXT, back or wait SECONDS. Returns once the handlers that
	/// it started have finished, with the page shown then and the alerts raised.
	/// </summary>
	public string Do(string command)
	{
		string[] words = command.Trim().Split(' ', 2);
		string argument = words.Length > 1 ? words[1] : "";
		if (words[0] == "wait")
		{
			loop.RunFor(TimeSpan.FromSeconds(double.Parse(argument)));
			return Screen();
		}
		loop.RunCommand(words[0] switch
		{
			"type" => () => (Find<Entry>(Page).FirstOrDefault() ?? throw new ArgumentException($"No entry on {Page.GetType().Name}")).Text = argument,
			"tap" => () => ((IButtonController)FindButton(argument)).SendClicked(),
			"back" => () => Page.SendBackButtonPressed(),
			_ => throw new ArgumentException($"Unknown command: {command}"),
		});
		return Screen();
	}

	/// <summary>
	/// The Button with this text or x:Name, else the one laid over a Label with this text.
	/// </summary>
	Button FindButton(string text) =>
		Find<Button>(Page).FirstOrDefault(b => b.Text == text || b.StyleId == text)
		?? Find<Button>(Page).FirstOrDefault(b => LabelUnder(b)?.Text == text)
		?? throw new ArgumentException($"No button {text} on {Page.GetType().Name}");

	static Label LabelUnder(Button button) =>
		button.Parent is Layout layout ? layout.Children.OfType<Label>().FirstOrDefault() : null;

	/// <summary>
	/// The elements of a type below an element, in layout order: a Grid's by row, then column.
	/// </summary>
	public static IEnumerable<T> Find<T>(IVisualTreeElement element)
	{
		IEnumerable<IVisualTreeElement> children = element.GetVisualChildren();
		if (element is Grid)
		{
			children = children.OrderBy(c => Grid.GetRow((BindableObject)c)).ThenBy(c => Grid.GetColumn((BindableObject)c));
		}
		foreach (IVisualTreeElement child in children)
		{
			if (child is T found)
			{
				yield return found;
			}
			foreach (T below in Find<T>(child))
			{
				yield return below;
			}
		}
	}

	/// <summary>
	/// The page shown, then the alerts raised since the last call.
	/// </summary>
	public string Screen()
	{
		StringBuilder text = new($"== {Page.GetType().Name}\n");
		foreach (Element element in Find<Element>(Page))
		{
			string line = element switch
			{
				Label label => $"Label: {label.Text}",
				Entry entry => $"Entry: {entry.Text}",
				Button button when !string.IsNullOrEmpty(button.Text) || LabelUnder(button) == null =>
					$"Button: {(string.IsNullOrEmpty(button.Text) ? button.StyleId : button.Text)}{(button.IsEnabled ? "" : " (disabled)")}",
				Button button when !button.IsEnabled => "Button: (disabled)",
				Image image when image.Source != null => $"Image: {(image.Source as FileImageSource)?.File ?? "(photo)"}",
				Border border => $"Border: {border.BackgroundColor?.ToArgbHex()}",
				_ => null,
			};
			if (line != null)
			{
				text.AppendLine(line);
			}
		}
		lock (alerts)
		{
			alerts.ForEach(alert => text.AppendLine(alert));
			alerts.Clear();
		}
		return text.ToString();
	}

	Task<bool> ShowAlert(Page page, AlertArguments alert)
	{
		lock (alerts)
		{
			alerts.Add($"Alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
		}
		return Task.FromResult(false);
	}

	/// <summary>
	/// Quitting the app ends the process, once what it shows last is printed.
	/// </summary>
	void Quit()
	{
		output.Write(Screen());
		output.WriteLine("(the app quit)");
		Environment.Exit(0);
	}

	/// <summary>
	/// The app's services, with the alert delegate that the window's alert manager asks for.
	/// </summary>
	sealed class HostServices(IServiceProvider services, AppHost host) : IKeyedServiceProvider
	{
		public object GetService(Type serviceType) => services.GetService(serviceType);

		public object GetKeyedService(Type serviceType, object serviceKey) =>
			serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert" && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
				? new Func<Page, AlertArguments, Task<bool>>(host.ShowAlert)
				: null;

		public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
			GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType}");
	}

	/// <summary>
	/// The App's and the window's handler; Application.Quit sends it Terminate.
	/// </summary>
	sealed class HostElementHandler(Action quit) : ElementHandler<IElement, object>(
		new PropertyMapper<IElement, HostElementHandler>(),
		new CommandMapper<IElement, HostElementHandler> { ["Terminate"] = (handler, element, args) => quit() })
	{
		protected override object CreatePlatformElement() => new();
	}

	/// <summary>
	/// A shell's or page's handler: it draws nothing, and makes the page platform-enabled.
	/// </summary>
	sealed class HostViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, HostViewHandler>())
	{
		protected override object CreatePlatformView() => new();
	}

	sealed class MemoryPreferences : IPreferences
	{
		readonly ConcurrentDictionary<(string, string), object> values = new();

		public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey((sharedName, key));

		public void Remove(string key, string sharedName = null) => values.TryRemove((sharedName, key), out _);

		public void Clear(string sharedName = null)
		{
			foreach (var key in values.Keys.Where(k => k.Item1 == sharedName))
			{
				values.TryRemove(key, out _);
			}
		}

		public void Set<T>(string key, T value, string sharedName = null) => values[(sharedName, key)] = value;

		public T Get<T>(string key, T defaultValue, string sharedName = null) =>
			values.TryGetValue((sharedName, key), out object value) ? (T)value : defaultValue;
	}
}
