/*
 * Polls a condition every 10 ms until it holds, or stops holding; a condition already met
 * completes without any delay.
 */
using System;
using System.Threading.Tasks;

namespace Helpers
{
    public static class Timer
    {
        public static async Task WaitUntil(Func<bool> condition)
        {
            while (!condition())
                await Task.Delay(10);
        }

        public static Task WaitWhile(Func<bool> condition) => WaitUntil(() => !condition());
    }
}
