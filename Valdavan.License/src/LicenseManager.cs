/*
 * Drives one licensed application session against the license service. The constructor builds a
 * session request and a demo request from the caller's identity. CreateSession, KeepSessionAlive
 * and CloseSession each block on a LicenseWebHelper call, update the stored session Id and raise
 * the matching event on the calling thread. Start runs the same sequence on a BackgroundWorker: it
 * creates a session if needed, then pings every 25 minutes until Stop cancels the worker, wakes it
 * through the shared monitor and closes any open session. CreateDemoSession is a separate one-shot
 * check whose counters come back through the shared demo object.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Valdavan.License
{
    public class LicenseManager
    {
        /// <summary>
        /// At 25 minutes, the worker's wait in Start is 1000 * 60 * 25 = 1,500,000 ms.
        /// </summary>
        private const int keepAliveMinutesInterval = 25; //co ile siê bêdzie zg³asza³ serwerowi
        /// <summary>
        /// Serves both as the request body for session/new and as the holder of the current Id; an
        /// Id of 0 or less means no open session.
        /// </summary>
        private JsonModels.Session _session;
        /// <summary>
        /// Shared with LicenseWebHelper.CheckIfCanUseDemo, which writes the server's day and start
        /// counters into this object.
        /// </summary>
        private JsonModels.DemoSession _demoSession;
        public event EventHandler<Events.CreateSessionCompletedEventArgs> CreateSessionCompleted;

        public event EventHandler<Events.KeepAliveCompletedEventArgs> KeepAliveCompleted;

        public event EventHandler<Events.CloseSessionCompletedEventArgs> CloseSessionCompleted;

        public event EventHandler<Events.CheckIfCanUseDemoCompletedEventArgs> CheckDemoSessionCompleted;

        protected virtual void OnCreateSessionCompleted(Events.CreateSessionCompletedEventArgs e)
        {
            CreateSessionCompleted?.Invoke(this, e);
        }

        protected virtual void OnKeepAliveCompleted(Events.KeepAliveCompletedEventArgs e)
        {
            KeepAliveCompleted?.Invoke(this, e);
        }

        protected virtual void OnCloseSessionCompleted(Events.CloseSessionCompletedEventArgs e)
        {
            CloseSessionCompleted?.Invoke(this, e);
        }

        protected virtual void OnCheckDemoSessionCompleted(Events.CheckIfCanUseDemoCompletedEventArgs e)
        {
            CheckDemoSessionCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Stamped after every create and keep-alive call, whether or not the server accepted it.
        /// </summary>
        private DateTime? lastKeepAlive { get; set; } // ostatni czas wys³ania KeepAlive


        /// <summary>
        /// Returns 0 when no session object exists; after CloseSession it is also 0 because the Id
        /// is reset there.
        /// </summary>
        public long SessionID { get { return _session == null ? 0 : _session.Id; } }
        public long DemoSessionID { get { return _demoSession == null ? 0 : _demoSession.Id; } }
        public DateTime? LastKeepAlive { get { return lastKeepAlive; } }

        BackgroundWorker _sessionWorker;
        private LicenseWebHelper _licenseWebHelper;
        /// <summary>
        /// Lock object for the Wait in Start's loop and the Pulse in Stop, which lets Stop cut the
        /// 25-minute wait short.
        /// </summary>
        private object monitor = String.Empty;
        /// <summary>
        /// Makes no network call. A blank machineAccount or machineName falls back to the current
        /// user and machine names from System.Environment. The nip and token go to the web helper,
        /// and nip also goes into the demo request.
        /// </summary>
        public LicenseManager(string nip, string token, string appCode, string appVersion, int variantNumber = 0, string machineAccount = "", string machineName = "", string contactMail = "")
        {
            _session = new JsonModels.Session()
            {
                AppCode = appCode,
                AppVersion = appVersion,
                MachineAccount = String.IsNullOrWhiteSpace(machineAccount) ?
                                           System.Environment.UserName : machineAccount,
                MachineName = String.IsNullOrWhiteSpace(machineName) ?
                                           System.Environment.MachineName : machineName,
                VariantID = variantNumber
            };

            _demoSession = new JsonModels.DemoSession()
            {
                NIP = nip,
                AppCode = appCode,
                AppVersion = appVersion,
                Email = contactMail
            };



            _licenseWebHelper = new LicenseWebHelper(nip, token);
        }


        /// <summary>
        /// Metoda tworzy sesjê, jednoczeœnie ustawia pole session.Id na wygenerowane Id
        /// </summary>
        public long CreateSession()
        {
            // Reading Result blocks this thread until the HTTP call finishes. The helper catches
            // its own failures, so a failed call yields Success false and Result 0 rather than an
            // exception.
            var result = _licenseWebHelper.CreateSession(_session);

            // Stored even on failure, so a failed create leaves Id at 0 and the caller gets 0
            // back.
            _session.Id = result.Result.Result;
            var e = new Events.CreateSessionCompletedEventArgs()
            {
                Success = result.Result.Success,
                ErrorMessage = result.Result.Error,
                SessionId = result.Result.Result,
                LicenseProblem = result.Result.LicenseProblem
            };
            lastKeepAlive = DateTime.Now;
            this.OnCreateSessionCompleted(e);


            return _session.Id;
        }

        /// <summary>
        /// Metoda oznacza sesjê jako aktywn¹
        /// </summary>
        public bool KeepSessionAlive()
        {
            // Guards the web helper, whose own check rejects only negative Ids; an Id of 0 is
            // stopped here.
            if (_session.Id <= 0)
                throw new Exception("Nie utworzona została sesja");

            var result = _licenseWebHelper.KeepSessionAlive(SessionID);

            var e = new Events.KeepAliveCompletedEventArgs()
            {
                LicenseProblem = result.Result.LicenseProblem,
                ErrorMessage = result.Result.Error,
                Success = result.Result.Success
            };

            // Updated even when the server rejects the ping.
            lastKeepAlive = DateTime.Now;
            this.OnKeepAliveCompleted(e);

            // True only for a success status; Error and LicenseProblem reach the caller only
            // through the event.
            return result.Result.Result;
        }


        /// <summary>
        /// Metoda zamyka sesjê
        /// </summary>
        public bool CloseSession()
        {
            if (_session.Id <= 0)
                throw new Exception("Sesja nie została utworzona.");

            var result = _licenseWebHelper.CloseSession(SessionID);

            var e = new Events.CloseSessionCompletedEventArgs();
            e.Success = result.Result.Success;

            // Reset before the event fires and regardless of the outcome. Handlers therefore see
            // SessionID 0, a later Stop skips closing, and a second CloseSession throws.
            _session.Id = 0;
            this.OnCloseSessionCompleted(e);

            return result.Result.Success;
        }

        /// <summary>
        /// Funkcja uruchamiaj¹ca w¹tek sprawdzaj¹cy co 25 minut czy sesja jest ¿yw¹ i tworz¹cy sesje dla licencji sieciowej
        /// </summary>
        public void Start()
        {
            _sessionWorker = new BackgroundWorker();

            // Runs on a thread-pool thread, so the events raised by the calls below reach their
            // handlers on that thread, not on the caller's.
            _sessionWorker.DoWork += (sender, e) =>
            {

                // Reuses an already open session. If creating one returns Id 0, the worker ends
                // without ever pinging.
                if (_session.Id <= 0)
                    if (this.CreateSession() <= 0)
                        return;



                // Cancellation is checked only here, between a ping and the next wait. An
                // exception thrown by KeepSessionAlive ends DoWork and with it the loop.
                while (!_sessionWorker.CancellationPending)
                {
                    // update session if is open
                    this.KeepSessionAlive();

                    //czekaj 
                    lock (monitor)
                    {
                        // Sleeps up to 25 minutes unless Stop pulses the monitor first; the first
                        // ping comes right after the session is created.
                        Monitor.Wait(monitor, 1000 * 60 * keepAliveMinutesInterval);
                    }

                }
            };

            // Required for CancelAsync in Stop, which otherwise throws InvalidOperationException.
            _sessionWorker.WorkerSupportsCancellation = true;
            _sessionWorker.RunWorkerAsync();
        }

        public void Stop()
        {
            // Null when Start was never called; the session is still closed below in that case.
            if (_sessionWorker != null)
            {
                _sessionWorker.CancelAsync();
            }
            // Wakes a worker that is currently waiting, so it sees the cancellation at once
            // instead of after the full interval.
            lock (monitor)
            {
                Monitor.Pulse(monitor);
            }

            // Closes on the calling thread, blocking until the server replies.
            if (_session.Id > 0)
                this.CloseSession();

        }

        public bool CreateDemoSession()
        {
            // Blocks on the helper call; on failure the result's Id is 0 and the demo counters are
            // left as they were.
            var result = _licenseWebHelper.CheckIfCanUseDemo(_demoSession);

            _demoSession.Id = result.Result.Result;
            // Counters are read after the call, so on success they carry the server's numbers and
            // on failure the previous values, initially zero.
            var e = new Events.CheckIfCanUseDemoCompletedEventArgs()
            {
                Success = result.Result.Success,
                SessionId = result.Result.Result,
                ErrorMessage = result.Result.Error,
                LicenseProblem = result.Result.LicenseProblem,
                CurrentDaysCount = _demoSession.CurrentDaysCount,
                CurrentStartsCount = _demoSession.CurrentStartsCount,
                DemoDaysLimitCount = _demoSession.DemoDaysLimitCount,
                DemoStartsLimitCount = _demoSession.DemoStartsLimitCount
            };
            this.OnCheckDemoSessionCompleted(e);

            // Reflects only the HTTP and parse outcome; callers must read the event for the
            // counters and the license problem.
            return result.Result.Success;
        }
    }
}
