/*
 * Validates and activates licence keys against a remote licence server and reports each outcome as
 * a string. Validate reads the stored key and Activate takes a new one. Both go through
 * AskLicenseServer, which posts the key as JSON to the configured URL plus the action name. It
 * turns a server answer, an HTTP error status or an HttpRequestException into a LicenseAnswer.
 * Only Activate writes to the repository, and only after the server calls the key valid.
 */
using GALBERIX.ISQM.Data;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Checks the stored licence key with the licence server (Application:License:Url) and activates new keys there.
    /// Returns "Validated" / "Activated" when the server accepts, the reason otherwise.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Static, so every LicenseService instance shares one client and its connections instead
        /// of opening new ones per call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly ILicenseRepository _repository;
        private readonly IConfiguration _config;

        private const string RESULT_VALIDATED = "Validated";
        private const string RESULT_ACTIVATED = "Activated";
        private const string TEXT_NO_LICENSE_KEY = "No licence key is stored.";
        private const string TEXT_LICENSE_KEY_NOT_SAVED = "The licence key could not be saved.";

        public LicenseService(ILicenseRepository repository, IConfiguration config)
        {
            _repository = repository;
            _config = config;
        }

        public async Task<string> Validate()
        {
            // Without a stored key the server is not contacted at all.
            Guid? licenseKey = await _repository.GetLicenseKey();
            if (!licenseKey.HasValue)
                return TEXT_NO_LICENSE_KEY;

            LicenseAnswer answer = await AskLicenseServer("validate", licenseKey.Value);
            return answer.Valid ? RESULT_VALIDATED : answer.Message;
        }

        public async Task<string> Activate(Guid licenseKey)
        {
            LicenseAnswer answer = await AskLicenseServer("activate", licenseKey);
            if (!answer.Valid)
                return answer.Message;

            // The key is kept only once the server has accepted it.
            return await _repository.SaveLicenseKey(licenseKey) ? RESULT_ACTIVATED : TEXT_LICENSE_KEY_NOT_SAVED;
        }

        private async Task<LicenseAnswer> AskLicenseServer(string action, Guid licenseKey)
        {
            // The anonymous object serialises as {"licenseKey":"<guid>"}. TrimEnd on the
            // configured URL leaves exactly one slash before the action name.
            string body = JsonConvert.SerializeObject(new { licenseKey });
            try
            {
                using HttpResponseMessage response = await _httpClient.PostAsync($"{_config["Application:License:Url"]?.TrimEnd('/')}/{action}", new StringContent(body, Encoding.UTF8, "application/json"));
                string content = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    return new LicenseAnswer { Valid = false, Message = $"{(int)response.StatusCode} {response.ReasonPhrase}" };

                // A body of JSON null deserialises to null, so the raw response text becomes the
                // message.
                return JsonConvert.DeserializeObject<LicenseAnswer>(content) ?? new LicenseAnswer { Valid = false, Message = content };
            }
            catch (HttpRequestException ex)
            {
                // An unreachable server is a refusal like any other.
                return new LicenseAnswer { Valid = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Maps the server's lowercase valid and message keys. A missing valid key leaves Valid
        /// false, which the callers treat as a refusal.
        /// </summary>
        private class LicenseAnswer
        {
            [JsonProperty("valid")]
            public bool Valid { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
