/*
 * Data shapes that Newtonsoft.Json converts to and from the license service's camel-case JSON.
 * They cover the session and demo-session requests and replies, plus the error body read from
 * failed responses.
 */
using Newtonsoft.Json;

namespace Valdavan.License.JsonModels
{
    /// <summary>
    /// Read from non-success responses; when the body does not have this shape, callers fall back
    /// to the raw response text.
    /// </summary>
    public class ErrorResponse
    {
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }

    public class Session
    {
        /// <summary>
        /// Zero until the server returns one; LicenseManager treats any Id of zero or less as no
        /// open session.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("appCode")]
        public string AppCode { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; } // wersja programu

        /// <summary>
        /// Comes from the constructor's variantNumber argument, which defaults to 0.
        /// </summary>
        [JsonProperty("variantID")]
        public int VariantID { get; set; } // ID wariantu licencji

        [JsonProperty("machineName")]
        public string MachineName { get; set; } //nazwa komputera

        [JsonProperty("machineAccount")]
        public string MachineAccount { get; set; } //nazwa konta/u¿ytkownika
    }

    public class DemoSession
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("nip")]
        public string NIP { get; set; }

        [JsonProperty("appCode")]
        public string AppCode { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; } // wersja programu

        /// <summary>
        /// Sent as zero in the first check request; CheckIfCanUseDemo copies the server's numbers
        /// back into these four fields on success.
        /// </summary>
        [JsonProperty("demoDaysLimitCount")]
        public int DemoDaysLimitCount { get; set; }

        [JsonProperty("currentDaysCount")]
        public int CurrentDaysCount { get; set; }

        [JsonProperty("demoStartsLimitCount")]
        public int DemoStartsLimitCount { get; set; }

        [JsonProperty("currentStartsCount")]
        public int CurrentStartsCount { get; set; }
    }
}
