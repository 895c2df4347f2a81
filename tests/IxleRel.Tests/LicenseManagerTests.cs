using LicenseServer;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Valdavan.License;
using Valdavan.License.Events;
using Xunit;

namespace IxleRel.Tests
{
    /// <summary>
    /// Every test that sets LICENSE_SERVICE_URL stays in this class, so none runs in parallel with
    /// another.
    /// </summary>
    public class LicenseManagerTests : IDisposable
    {
        private const string Nip = "1234567890";
        /// <summary>
        /// The refusing server's text is expected verbatim in both ErrorMessage and LicenseProblem.
        /// </summary>
        private const string Refusal = "Brak licencji dla NIP " + Nip + ".";
        private readonly RefusingLicenseServer server;
        private readonly string serverUrl;

        public LicenseManagerTests()
        {
            serverUrl = $"http://127.0.0.1:{FreePort()}/";
            server = new RefusingLicenseServer(serverUrl);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// The OS picks an unused loopback port, which is then released for the server to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static LicenseManager NewManager(string baseUrl)
        {
            // The variable is set before the manager is built, so each manager gets the address of
            // its own test.
            Environment.SetEnvironmentVariable("LICENSE_SERVICE_URL", baseUrl + "api/v1/App/");
            return new LicenseManager(Nip, "token", "SXZ117", "1.0.0.0");
        }

        [Fact]
        public void CreateSessionIsRefused()
        {
            LicenseManager manager = NewManager(serverUrl);
            CreateSessionCompletedEventArgs completed = null;
            manager.CreateSessionCompleted += (sender, e) => completed = e;

            // A refused create returns 0 and raises the event before returning. LastKeepAlive is
            // still set.
            Assert.Equal(0, manager.CreateSession());

            Assert.Equal(0, manager.SessionID);
            Assert.False(completed.Success);
            Assert.Equal(0, completed.SessionId);
            Assert.Equal(Refusal, completed.ErrorMessage);
            Assert.Equal(Refusal, completed.LicenseProblem);
            Assert.NotNull(manager.LastKeepAlive);
        }

        [Fact]
        public void WorkerEndsAfterRefusedCreateAndStopClosesNothing()
        {
            LicenseManager manager = NewManager(serverUrl);
            var created = new ManualResetEventSlim();
            bool keptAlive = false, closed = false;
            manager.CreateSessionCompleted += (sender, e) => created.Set();
            manager.KeepAliveCompleted += (sender, e) => keptAlive = true;
            manager.CloseSessionCompleted += (sender, e) => closed = true;

            manager.Start();
            // The 30-second bound makes a hung worker fail the test instead of blocking it.
            Assert.True(created.Wait(TimeSpan.FromSeconds(30)));
            manager.Stop();

            // After a refused create the worker sends no keep-alive, and Stop has no session to
            // close.
            Assert.False(keptAlive);
            Assert.False(closed);
        }

        [Fact]
        public void KeepAliveAndCloseWithoutSessionThrow()
        {
            LicenseManager manager = NewManager(serverUrl);

            // Without a session both calls throw exactly Exception, which Assert.Throws requires
            // rather than a subtype.
            Assert.Throws<Exception>(() => manager.KeepSessionAlive());
            Assert.Throws<Exception>(() => manager.CloseSession());
        }

        [Fact]
        public void DemoCheckIsRefused()
        {
            LicenseManager manager = NewManager(serverUrl);
            CheckIfCanUseDemoCompletedEventArgs completed = null;
            manager.CheckDemoSessionCompleted += (sender, e) => completed = e;

            Assert.False(manager.CreateDemoSession());

            Assert.False(completed.Success);
            Assert.Equal(Refusal, completed.LicenseProblem);
        }

        [Fact]
        public void UnreachableServiceIsAWebAuthorisationProblem()
        {
            // A fresh port with no server behind it is reported with the fixed web-authorisation
            // message, not with the server's refusal text.
            LicenseManager manager = NewManager($"http://127.0.0.1:{FreePort()}/");
            CreateSessionCompletedEventArgs completed = null;
            manager.CreateSessionCompleted += (sender, e) => completed = e;

            Assert.Equal(0, manager.CreateSession());

            Assert.False(completed.Success);
            Assert.Equal("Problem z autoryzacją webową", completed.LicenseProblem);
        }
    }
}
