using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Screens start their work from async void handlers (commands, Load); tests wait for its effect.
    /// </summary>
    public static class Wait
    {
        public static async Task Until(Func<bool> condition, int timeoutMilliseconds = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                    throw new TimeoutException("The screen did not reach the expected state.");
                await Task.Delay(10);
            }
        }
    }
}
