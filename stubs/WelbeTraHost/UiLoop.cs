// Part of the stand-in for the Android host: the app's main thread, one queue of work run in turn.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace WelbeTraHost;

sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
	readonly BlockingCollection<Action> queue = [];
	readonly Thread thread = Thread.CurrentThread;

	public bool IsDispatchRequired => Thread.CurrentThread != thread;

	public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;

	public bool Dispatch(Action action)
	{
		queue.Add(action);
		return true;
	}

	public bool DispatchDelayed(TimeSpan delay, Action action)
	{
		Task.Delay(delay).ContinueWith(_ => queue.Add(action));
		return true;
	}

	public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The app uses no dispatcher timer.");

	public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

	public override void Send(SendOrPostCallback callback, object state)
	{
		if (IsDispatchRequired)
		{
			using ManualResetEventSlim done = new();
			queue.Add(() => { callback(state); done.Set(); });
			done.Wait();
		}
		else
		{
			callback(state);
		}
	}

	/// <summary>
	/// Runs the work queued first, waiting for it at most this long. False when none came.
	/// </summary>
	public bool RunOne(TimeSpan wait)
	{
		if (!queue.TryTake(out Action action, wait))
		{
			return false;
		}
		SynchronizationContext outer = Current;
		SetSynchronizationContext(this);
		try
		{
			action();
		}
		finally
		{
			SetSynchronizationContext(outer);
		}
		return true;
	}

	public void RunFor(TimeSpan time)
	{
		DateTime end = DateTime.UtcNow + time;
		for (TimeSpan left = time; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
		{
			RunOne(left);
		}
	}

	/// <summary>
	/// Runs a command, then the queue until the async void handler that the command started has
	/// finished and nothing more is queued. Work that the handler starts, such as a timer's loop,
	/// runs on but isn't waited for.
	/// </summary>
	public void RunCommand(Action command)
	{
		CommandContext commandContext = new(this);
		SynchronizationContext outer = Current;
		SetSynchronizationContext(commandContext);
		try
		{
			command();
		}
		finally
		{
			SetSynchronizationContext(outer);
		}
		while (Volatile.Read(ref commandContext.Pending) > 0)
		{
			RunOne(TimeSpan.FromMilliseconds(20));
		}
		while (RunOne(TimeSpan.Zero))
		{
		}
	}

	/// <summary>
	/// Current while a command runs, so the async void handler that it starts reports to it. The
	/// handler's own body runs on the loop, so what it starts in turn doesn't report here.
	/// </summary>
	sealed class CommandContext(UiLoop loop) : SynchronizationContext
	{
		public int Pending;

		public override void Post(SendOrPostCallback callback, object state) => loop.Post(callback, state);

		public override void Send(SendOrPostCallback callback, object state) => loop.Send(callback, state);

		public override void OperationStarted()
		{
			Interlocked.Increment(ref Pending);
			SetSynchronizationContext(loop);
		}

		public override void OperationCompleted() => Interlocked.Decrement(ref Pending);
	}
}
