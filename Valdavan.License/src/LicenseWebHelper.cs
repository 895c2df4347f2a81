/*
 * Sends the license service's HTTP requests and folds their outcomes into an APIResult rather than
 * throwing. Each request uses a fresh HttpClient and goes to a path appended to the base URL. On a
 * non-success status, the code tries to read an ErrorResponse body and falls back to the raw body
 * text; on success, it reads the reply JSON where one is expected. Transport and parse failures
 * are caught and turned into Success false with a message. The three session calls share the
 * Authorization helper, which sends the token and NIP held since construction.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Valdavan.License
{
    internal class LicenseWebHelper
    {
        /// <summary>
        /// Read once per helper from the LICENSE_SERVICE_URL environment variable, else a built-in
        /// default. Paths are appended directly, so the base must end with a slash.
        /// </summary>
        private readonly string webServiceUrl = Environment.GetEnvironmentVariable("LICENSE_SERVICE_URL") ?? @"https://licensing.vendor.example/api/v1/App/";

        private string _nip { get; set; } // NIP u¿ytkownika, który za³o¿y³ licencje
        /// <summary>
        /// Paired with the NIP as token:nip in the Authorization header by the Authorization
        /// method.
        /// </summary>
        private string _token { get; set; }

        public LicenseWebHelper(string nip, string token)
        {
            this._nip = nip;
            this._token = token;

            // This is a process-wide setting, so it also affects other connections made through
            // ServicePointManager in the same application.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }



        /// <summary>
        /// Tworzy now¹ sesjê
        /// </summary>
        public async Task<APIResult<long>> CheckIfCanUseDemo(JsonModels.DemoSession session)
        {
            // Posts the demo request without an Authorization header. On success it also writes
            // the server's four counters into the passed object, which LicenseManager reads
            // afterwards.
            var result = new APIResult<long>();

            try
            {
                // Every DemoSession field is serialized, including the Id and counters at their
                // current values.
                string json = JsonConvert.SerializeObject(session);
                using (var httpClient = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), webServiceUrl + "session/demo/check"))
                    {
                        request.Content = new StringContent(json);
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");


                        // ConfigureAwait(false) matters because callers block on Result; resuming
                        // on a captured synchronization context such as a UI thread would
                        // deadlock.
                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                        // Set from the status first; later branches can only lower it to false.
                        result.Success = response.IsSuccessStatusCode;
                        if (!response.IsSuccessStatusCode)
                        {
                            try
                            {
                                // An empty body deserializes to null, so reading ErrorMessage
                                // throws and control moves to the catch below.
                                var json_error_response = JsonConvert.DeserializeObject<JsonModels.ErrorResponse>(response.Content.ReadAsStringAsync().Result);
                                result.Error = json_error_response.ErrorMessage;
                                // The server's message is reported both as the error and as the
                                // license problem.
                                result.LicenseProblem = result.Error;
                            }
                            catch (Exception ex)
                            {
                                // For an empty or whitespace body, the exception text is reported;
                                // otherwise the body itself is returned with a prefix.
                                if (string.IsNullOrWhiteSpace(response.Content.ReadAsStringAsync().Result))
                                {
                                    result.Error = "Błąd podczas zwracania błędu: " + ex.Message;
                                }
                                else
                                {
                                    result.Error = "Błąd: " + response.Content.ReadAsStringAsync().Result;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // A null or mismatched reply body throws here and is reported as a
                                // format error instead of a success.
                                var responseJson = JsonConvert.DeserializeObject<JsonModels.DemoSession>(response.Content.ReadAsStringAsync().Result);
                                result.Result = responseJson.Id;

                                // Writes into the caller's object, which is the only way the
                                // counters leave this method.
                                session.CurrentDaysCount = responseJson.CurrentDaysCount;
                                session.CurrentStartsCount = responseJson.CurrentStartsCount;
                                session.DemoDaysLimitCount = responseJson.DemoDaysLimitCount;
                                session.DemoStartsLimitCount = responseJson.DemoStartsLimitCount;

                            }
                            catch (Exception)
                            {
                                // Result stays 0 here, so LicenseManager records a demo Id of 0.
                                result.Error = "Niepoprawny format z API, spodziewano się innego formatu odpowiedzi.";
                                result.Success = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached on transport failures, such as an unreachable host or a TLS handshake
                // failure, and also marked as a license problem.
                result.LicenseProblem = "Problem z autoryzacją webową";
                result.Success = false;
                result.Error = e.Message;
            }
            return result;
        }


        /// <summary>
        /// Tworzy now¹ sesjê
        /// </summary>
        public async Task<APIResult<long>> CreateSession(JsonModels.Session session)
        {
            // Follows the same flow as the demo check but adds the Authorization header; only the
            // Id is taken from the reply.
            var result = new APIResult<long>();

            try
            {
                string json = JsonConvert.SerializeObject(session);
                // A new HttpClient per call, disposed by the using block once the reply has been
                // read.
                using (var httpClient = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), webServiceUrl + "session/new"))
                    {
                        // Goes into the request headers, so it can be added before the content is
                        // set.
                        Authorization(request);
                        request.Content = new StringContent(json);
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");


                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                        result.Success = response.IsSuccessStatusCode;
                        if (!response.IsSuccessStatusCode)
                        {
                            try
                            {
                                var json_error_response = JsonConvert.DeserializeObject<JsonModels.ErrorResponse>(response.Content.ReadAsStringAsync().Result);
                                result.Error = json_error_response.ErrorMessage;
                                result.LicenseProblem = result.Error;
                            }
                            catch (Exception ex)
                            {
                                if (string.IsNullOrWhiteSpace(response.Content.ReadAsStringAsync().Result))
                                {
                                    result.Error = "Błąd podczas zwracania błędu: " + ex.Message;
                                }
                                else
                                {
                                    result.Error = "Błąd: " + response.Content.ReadAsStringAsync().Result;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                var responseJson = JsonConvert.DeserializeObject<JsonModels.Session>(response.Content.ReadAsStringAsync().Result);
                                // Other reply fields are ignored; a reply without an id leaves
                                // Result at 0, which LicenseManager treats as no session.
                                result.Result = responseJson.Id;

                            }
                            catch (Exception)
                            {
                                result.Error = "Niepoprawny format z API, spodziewano się innego formatu odpowiedzi.";
                                result.Success = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Packs the message, the full exception text and the inner exception into one
                // error string.
                result.Error = string.Format("{0} {1} {2}", e.Message, e.ToString(), e.InnerException);
                // The license-problem text is a fixed message, so handlers can tell a transport
                // failure from a server-reported problem.
                result.LicenseProblem = "Problem z autoryzacją webową";
                result.Success = false;
            }
            return result;

        }


        /// <summary>
        /// Informuje serwer, ¿e sesja jest wci¹¿ aktywna
        /// </summary>
        /// <param name="sessionID"></param>
        public async Task<APIResult<bool>> KeepSessionAlive(long sessionID)
        {
            // Only negative Ids are rejected here; an Id of 0 would be sent, which LicenseManager
            // prevents with its own check.
            if (sessionID < 0)
                return new APIResult<bool>() { Success = false, Result = false, Error = "Sesja nie została ustanowiona" };

            var result = new APIResult<bool>();
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // PUT with the session Id in the path and no body.
                    using (var request = new HttpRequestMessage(new HttpMethod("PUT"), $"{webServiceUrl}session/keepAlive/{sessionID}"))
                    {
                        Authorization(request);

                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                        result.Success = response.IsSuccessStatusCode;
                        // Result mirrors the status, so true means the server accepted the ping.
                        result.Result = response.IsSuccessStatusCode;
                        if (!response.IsSuccessStatusCode)
                        {
                            try
                            {
                                var json_error_response = JsonConvert.DeserializeObject<JsonModels.ErrorResponse>(response.Content.ReadAsStringAsync().Result);
                                result.Error = json_error_response.ErrorMessage;
                                // As in the create calls, the server's message also becomes the
                                // license problem.
                                result.LicenseProblem = result.Error;
                            }
                            catch (Exception ex)
                            {
                                if (string.IsNullOrWhiteSpace(response.Content.ReadAsStringAsync().Result))
                                {
                                    result.Error = "Błąd podczas zwracania błędu: " + ex.Message;
                                }
                                else
                                {
                                    result.Error = "Błąd: " + response.Content.ReadAsStringAsync().Result;
                                }
                            }
                        }


                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the create calls, a transport failure here leaves LicenseProblem null.
                result.Error = "Problem z usługą webową: " + e.Message;
                result.Success = false;
            }

            return result;
        }


        /// <summary>
        /// Informuje serwer o tym, ¿e aplikacja zakoñczy³a ju¿ dzia³anie i sesja powinna zostaæ zakoñczona
        /// </summary>
        /// <param name="sessionID"></param>
        public async Task<APIResult<bool>> CloseSession(long sessionID)
        {
            // Same guard as in KeepSessionAlive: only negative Ids return early without a request.
            if (sessionID < 0)
                return new APIResult<bool>() { Success = false, Result = false, Error = "Sesja nie została ustanowiona" };

            var result = new APIResult<bool>();
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // POST with no body; the Id in the path names the session to end.
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), $"{webServiceUrl}session/end/{sessionID}"))
                    {
                        Authorization(request);

                        var response = await httpClient.SendAsync(request).ConfigureAwait(false);
                        result.Success = response.IsSuccessStatusCode;
                        result.Result = response.IsSuccessStatusCode;
                        if (!response.IsSuccessStatusCode)
                        {

                            try
                            {
                                var json_error_response = JsonConvert.DeserializeObject<JsonModels.ErrorResponse>(response.Content.ReadAsStringAsync().Result);
                                // LicenseProblem is not filled on this path, and LicenseManager
                                // passes on only Success anyway.
                                result.Error = json_error_response.ErrorMessage;
                            }
                            catch (Exception ex)
                            {
                                if (string.IsNullOrWhiteSpace(response.Content.ReadAsStringAsync().Result))
                                {
                                    result.Error = "Błąd podczas zwracania błędu: " + ex.Message;
                                }
                                else
                                {
                                    result.Error = "Błąd: " + response.Content.ReadAsStringAsync().Result;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.Error = "Problem z usługą webową: " + e.Message;
                result.Success = false;
            }
            return result;
        }



        /// <summary>
        /// The header value is the trimmed token, a colon and the trimmed NIP, and
        /// TryAddWithoutValidation skips the header format check. A null token or NIP makes Trim
        /// throw, which the calling method's outer catch turns into a failed result.
        /// </summary>
        private void Authorization(HttpRequestMessage httpReques)
        {


            httpReques.Headers.TryAddWithoutValidation("Authorization",
                _token.Trim() + ":" + _nip.Trim());

        }

    }
}
