using System.Threading;

using Xunit.Runner.InProc.SystemConsole;

namespace Tests
{
	/// <summary>
	/// Runs the tests with xunit's console runner. As it returns, the runner queues a watchdog that
	/// starts a timer; under Mono 6.8, a timer started while the process shuts down aborts it, so
	/// the watchdog is given a moment to start before Main returns.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
			Thread.Sleep(200);
			return result;
		}
	}
}
