using System;

namespace caltatra.DevTools.Sound
{
    /// <summary>
    /// Sound feedback for the reader jobs: a short high beep for success, a longer low one for failure.
    /// </summary>
    public static class BeepFunction
    {
        public static void SuccessBeep()
        {
            Console.Beep(2000, 100);
        }

        public static void FailBeep()
        {
            Console.Beep(400, 500);
        }
    }
}
