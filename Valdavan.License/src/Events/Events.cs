/*
 * Event argument types that LicenseManager fills from a web call's result. It raises them after
 * creating a session, keeping it alive, closing it or checking demo use. None of them hold logic.
 */
using System;

namespace Valdavan.License.Events
{
    public class CreateSessionCompletedEventArgs : EventArgs
    {

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public long SessionId { get; set; }

        public string LicenseProblem { get; set; }
    }

    public class KeepAliveCompletedEventArgs : EventArgs
    {

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string LicenseProblem { get; set; }
    }

    /// <summary>
    /// Carries only the HTTP success flag, so error text from closing is not passed on to handlers.
    /// </summary>
    public class CloseSessionCompletedEventArgs : EventArgs
    {

        public bool Success { get; set; }
    }

    public class CheckIfCanUseDemoCompletedEventArgs : EventArgs
    {

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public long SessionId { get; set; }

        public string LicenseProblem { get; set; }

        /// <summary>
        /// The limit and current counts are copied from the demo session object after the server's
        /// reply has been written into it.
        /// </summary>
        public int DemoDaysLimitCount { get; set; }

        public int CurrentDaysCount { get; set; }

        public int DemoStartsLimitCount { get; set; }

        public int CurrentStartsCount { get; set; }
    }
}
