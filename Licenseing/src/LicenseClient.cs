/*
 * Calls the license server's HTTP API to create customers, licenses and trials, activate, validate
 * and deactivate keys, and run the lease cycle of a requested license. Creation and lease calls
 * first post a challenge, take its nonce, and send the value Helpers.EncryptNonce makes from it in
 * an X-Signature header while the body repeats the nonce. RequestLicenseAsync stores the lease id
 * and expiry and starts two timers: one re-sends heartbeats that extend the expiry, the other
 * reports remaining time each second. ReleaseAsync stops both; successful activation, validation
 * and heartbeat replies are saved to the kept license file path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.Timers; 

namespace Licenseing
{
    
    /// <summary>
    /// Payload of TimeRemainingUpdated, raised every second once the countdown timer has been
    /// started.
    /// </summary>
    public class TimeRemainingEventArgs : EventArgs
    {
        // Nullable here means it may not have a value (i.e., no lease -> not counting)
        public TimeSpan? TimeRemaining { get; set; }
    }

    /// <summary>
    /// Holds lease state shared by the request, heartbeat, release and timer code;
    /// System.Timers.Timer raises Elapsed on thread-pool threads, so the tick handlers read these
    /// fields alongside awaited calls.
    /// </summary>
    public class LicenseClient
    {
        /// <summary>
        /// One HttpClient serves every call made through this instance.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        /// <summary>
        /// Set after the first immediate heartbeat in RequestLicenseAsync and never reset, so later
        /// lease requests on the same instance wait for the timer for their first heartbeat.
        /// </summary>
        private bool _initialHeartbeatSent = false;

        // Heartbeat is default for the intial License request
        private int _heartbeatIntervalMsDefault = (2 * 60 * 1000); // 2 minutes default

        // Timer used to trigger periodic heartbeats for floating/trial leases 
        //   whether it'll run or not is determined on request.
        private Timer? _heartbeatTimer;

        // identifier for the lease of the current license (if running floating/trial)
        private string? _currentLeaseId;

        // Timer for firing event every 1 seconds to that other can get remaining time
        private Timer? _remainingTimeTimer;

        /// <summary>
        /// Gate checked by each heartbeat tick; true from a successful lease request until a
        /// successful release.
        /// </summary>
        private bool _heartbeatActive;

        // The UTC expiry time for the lease
        private DateTime? _leaseExpiryUtc;

        // Fired after every call to send heartbeat that is successful
        public event EventHandler<HeartbeatEventArgs>? HeartbeatSent;

        // Fired every so often, doesn't matter whether there's a lease or not.
        // Will provide NULL for the expiry if not.
        public event EventHandler<TimeRemainingEventArgs>? TimeRemainingUpdated;

        /// <summary>
        /// Raised only after the server confirms a release, once the timers are stopped and lease
        /// state is cleared.
        /// </summary>
        public event EventHandler? LicenseReleased;

        /// <summary>
        /// Path used by every save and delete of the license file; RequestLicenseAsync and
        /// ActivateLicense replace it, and it stays null until one of them runs.
        /// </summary>
        private string? _licenseFilePath;

        public LicenseClient(string serverUrl)
        {
            _baseUrl = serverUrl + "/api";
            _httpClient = new HttpClient();

            // Heartbeat timer (works fine for floating or trial)
            _heartbeatTimer = new Timer(_heartbeatIntervalMsDefault);
            _heartbeatTimer.AutoReset = true; // Automatically restarts the timer for subsequent beats 
            _heartbeatTimer.Elapsed += HeartbeatTimer_Tick;

            // Timer for updating remaining license time Initialize the “remaining time” timer to tick once per second
            _remainingTimeTimer = new Timer(1000);
            _remainingTimeTimer.AutoReset = true;
            _remainingTimeTimer.Elapsed += RemainingTimeTimer_Tick;
        }

        // Step 1. Create a customer, which will create Admin and User license keys. 
        // Each request here is sent with a nonce that is encrypted with the local 
        // instance public key.
        public async Task<CustomerResponse?> CreateCustomerAsync(
            string publicKey,
            string companyName,
            string contactEmail,
            string contactName,
            string userPrivateKey,
            string adminPrivateKey,
            int maxAdminUsers = 0)
        {
            // The literal label goes in the challenge's customerId field; the nonce returned is
            // both placed in the body and turned into the X-Signature header.
            var unsignedChallenge = await RequestChallengeAsync("admin-user");
            var nonce = unsignedChallenge?.challenge.nonce;
            var challengeBase64 = Helpers.EncryptNonce(nonce, publicKey);
            var adminUserCounts = new Dictionary<string, int>();
            // Zero or less sends an empty dictionary; otherwise the count is stored under a single
            // fixed application name.
            if (maxAdminUsers > 0)
            {
                adminUserCounts.Add("Versa Note", maxAdminUsers);
            }

            var request = new Customer
            {
                companyName = companyName,
                primaryContactEmail = contactEmail,
                primaryContactName = contactName,
                userPrivateKey = userPrivateKey,
                adminPrivateKey = adminPrivateKey,
                nonce = nonce,
                adminUserCounts = adminUserCounts
            };

            var jsonRequest = JsonConvert.SerializeObject(request);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/customer/create")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };
            // The derived challenge value travels only in this header, while the body carries the
            // plain nonce.
            httpRequest.Headers.Add("X-Signature", challengeBase64);

            var response = await _httpClient.SendAsync(httpRequest);
            var responseContent = await response.Content.ReadAsStringAsync();

            // Validate it's Json
            CustomerResponse? customerResponse = null;
            // A non-JSON body is passed through Helpers.ReturnValidResponse and round-tripped
            // through JSON so the caller still gets a typed CustomerResponse; the same pattern
            // repeats in each call below.
            if (Helpers.IsValidJson(responseContent))
            {
                customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(responseContent);
            }
            else
            { 
                customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }
            return customerResponse;
        }

        // Step 2. Create a license, of type fixed, float or trial.
        public async Task<LicenseResponse?> CreateLicenseAsync(
            string appName,
            string customerId,
            string publicKey,
            LicenseType_e licenseType,
            string[] features,
            int validForDays,
            int qty)
        {
            // The label comes from the enum name, e.g. Trial gives "create-Trial".
            var unsignedChallenge = await RequestChallengeAsync("create-" + licenseType.ToString());
            var nonce = unsignedChallenge?.challenge.nonce;
            // The publicKey argument is used only to build the X-Signature value.
            var challengeBase64 = Helpers.EncryptNonce(nonce, publicKey);

            var request = new LicenseRequest
            {
                appName = appName,
                customerId = customerId,
                features = features,
                nonce = nonce,
                type = licenseType.ToString(),
                validForDays = validForDays,
                qty = qty
            };

            var jsonRequest = JsonConvert.SerializeObject(request);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/create")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };
            httpRequest.Headers.Add("X-Signature", challengeBase64);

            var response = await _httpClient.SendAsync(httpRequest);
            var responseContent = await response.Content.ReadAsStringAsync();

            // Validate it's Json
            LicenseResponse? licenseResponse = null;
            if (Helpers.IsValidJson(responseContent))
            {
                licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(responseContent);
            }
            else
            {
                licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }
            return licenseResponse;
        }

        public async Task<LicenseResponse?> CreateTrialAsync(
            string appName,
            string email,
            string publicKey,
            int validForDays)
        {
            var unsignedChallenge = await RequestChallengeAsync("create-trial");
            var nonce = unsignedChallenge?.challenge.nonce;
            var challengeBase64 = Helpers.EncryptNonce(nonce, publicKey);

            // Unlike CreateLicenseAsync, the machine identity goes into the body and the type is
            // always "Trial".
            var request = new TrialLicense
            {
                appName = appName,
                email = email,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial(),
                nonce = nonce,
                type = LicenseType_e.Trial.ToString(),
                validForDays = validForDays,
            };

            var jsonRequest = JsonConvert.SerializeObject(request);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/create-trial")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };
            httpRequest.Headers.Add("X-Signature", challengeBase64);

            var response = await _httpClient.SendAsync(httpRequest);
            var responseContent = await response.Content.ReadAsStringAsync();

            // Validate it's Json
            LicenseResponse? licenseResponse = null;
            if (Helpers.IsValidJson(responseContent))
            {
                licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(responseContent);
            }
            else
            {
                licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }
            return licenseResponse;
        }

        /// <summary>
        /// Posts appName, customerId and licenseKey without a challenge or X-Signature header; the
        /// reply is parsed into the same RequestResponse shape a lease request returns.
        /// </summary>
        public async Task<RequestResponse> GetLicenseInfo(string appName, string publicKey, string customerId, string licenseKey)
        {
            // Create the request object

            var info = new Info
            {
                appName = appName,
                customerId = customerId,
                licenseKey = licenseKey
            };

            // Serialize the request object to JSON
            var jsonRequest = JsonConvert.SerializeObject(info);

            // Create the HTTP request
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/get-info")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };

            // Send the HTTP request
            var response = await _httpClient.SendAsync(httpRequest);
            var responseContent = await response.Content.ReadAsStringAsync();

            RequestResponse? licenseResponse = null;

            if (Helpers.IsValidJson(responseContent))
            { 
                // Validate the response
                licenseResponse = JsonConvert.DeserializeObject<RequestResponse>(responseContent);
            }
            else
            { 
                licenseResponse = JsonConvert.DeserializeObject<RequestResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }
            
            return licenseResponse;
        }

        /// <summary>
        /// Posts the machine identity under the given label and returns the parsed reply whose
        /// challenge.nonce callers read; an exception from SendAsync propagates to the caller.
        /// </summary>
        private async Task<ChallengeResponse?> RequestChallengeAsync(string? customerId = "")
        {
            // Create the request object
            var challengeResponse = new Challenge
            {
                customerId = customerId,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial()
            };

            // Serialize the request object to JSON
            var jsonRequest = JsonConvert.SerializeObject(challengeResponse);

            // Create the HTTP request
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/auth/challenge")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };

            HttpResponseMessage? response = null;

            try
            {

                // Send the HTTP request
                response = await _httpClient.SendAsync(httpRequest);
            }
            catch (System.Exception)
            {
                throw;
            }

            // Starts as an empty reply whose challenge is null, replaced by the parsed body when a
            // response arrives.
            ChallengeResponse licenseResponse = new ChallengeResponse();

            if (response != null)
            { 
                // Parse the response
                var responseContent = await response.Content.ReadAsStringAsync();

                // Validate it's Json
                if (Helpers.IsValidJson(responseContent))
                {
                    licenseResponse = JsonConvert.DeserializeObject<ChallengeResponse>(responseContent);
                }
                else
                {
                    licenseResponse = JsonConvert.DeserializeObject<ChallengeResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
                }
            }
            
            return licenseResponse; 
        }

        /// <summary>
        /// Stores licenseFilePath first so the heartbeat sent below can save to it. The challenge
        /// uses customerId as its label, unlike the creation calls.
        /// </summary>
        public async Task<RequestResponse?> RequestLicenseAsync(string appName, string publicKey, string customerId, string licenseFilePath, bool preferAdmin = false)
        {
            _licenseFilePath = licenseFilePath;
            var unsignedChallenge = await RequestChallengeAsync(customerId);
            var nonce = unsignedChallenge?.challenge.nonce;
            var challengeBase64 = Helpers.EncryptNonce(nonce, publicKey);

            var request = new Request
            {
                admin = preferAdmin,
                appName = appName,
                customerId = customerId,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial(),
                nonce = nonce,
            };

            var jsonRequest = JsonConvert.SerializeObject(request);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/request")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };
            httpRequest.Headers.Add("X-Signature", challengeBase64);

            var response = await _httpClient.SendAsync(httpRequest);
            var responseContent = await response.Content.ReadAsStringAsync();

            RequestResponse result;

            // Validate it's Json
            if (Helpers.IsValidJson(responseContent))
            {
                // The null-forgiving operator only satisfies the compiler; the null-conditional
                // check below still copes with a null result.
                result = JsonConvert.DeserializeObject<RequestResponse>(responseContent)!;
            }
            else
            {
                result = JsonConvert.DeserializeObject<RequestResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)))!;
            }

            // If we got a lease...
            if (result?.lease?.leaseId != null && result.success == true)
            {
                _currentLeaseId = result.lease.leaseId;

                // The server might specify "heartbeatMinutes": e.g. 5
                if (result.lease.heartbeatMinutes > 0)
                {
                    // Minutes to milliseconds: 5 gives 5 * 60 * 1000 = 300000; zero or less keeps
                    // the interval already set, initially 120000.
                    _heartbeatTimer!.Interval = result.lease.heartbeatMinutes * 60 * 1000;
                }

                // With AutoReset the timer repeats until ReleaseAsync stops it.
                _heartbeatTimer!.Start();
                _heartbeatActive = true;

                // The countdown timer starts only if leaseExpiry parses as a date; otherwise it
                // stays stopped and TimeRemainingUpdated is not raised.
                if (SetExpiry(result.lease?.leaseExpiry))
                {
                    _remainingTimeTimer!.Start();
                }

                // Send the heartbeat manually to get an immediate precise expiry, then the timer will continue also sending it
                if (!_initialHeartbeatSent)
                { 
                    // Runs after the countdown has started, so a newer expiry from this heartbeat
                    // replaces the one from the lease reply.
                    await SendHeartbeatAsync(_currentLeaseId);
                    _initialHeartbeatSent = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the parsed time as UTC and returns true; on a null or unparsable string it
        /// returns false and keeps the previous expiry. A string without an offset is treated as
        /// local time by ToUniversalTime, e.g. 12:00 at UTC+2 becomes 10:00 UTC.
        /// </summary>
        private bool SetExpiry(string? expiryTimeStr)
        {
            if (DateTime.TryParse(expiryTimeStr, out var expiryDt))
            {
                // Convert to UTC, so our remaining-time calculation is straightforward
                _leaseExpiryUtc = expiryDt.ToUniversalTime();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Explicitly release a lease if you want to shut down early (e.g. user closes app).
        /// </summary>
        public async Task<ReleaseResponse?> ReleaseAsync(string leaseId)
        {
            var requestObj = new ReleaseOrRenew
            {
                leaseId = leaseId
            };
            var json = JsonConvert.SerializeObject(requestObj);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(_baseUrl + "/v1/license/release", content);
            var responseContent = await response.Content.ReadAsStringAsync();
            ReleaseResponse? releaseResponse = null;
            // Validate it's Json
            if (Helpers.IsValidJson(responseContent))
            {
                releaseResponse = JsonConvert.DeserializeObject<ReleaseResponse>(responseContent);
            }
            else
            {
                releaseResponse = JsonConvert.DeserializeObject<ReleaseResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }

            // If release was successful, stop timers, clear lease
            if (releaseResponse.success)
            {
                _heartbeatTimer!.Stop();
                _remainingTimeTimer!.Stop();
                _currentLeaseId = null;
                _heartbeatActive = false;
                _leaseExpiryUtc = null;

                // Raised after the state is cleared, so handlers already see no lease.
                LicenseReleased?.Invoke(this, EventArgs.Empty);
            }

            // Tidy up lic File
            DeleteLicenseFile();

            return releaseResponse;
        }

        /// <summary>
        /// Manually send a heartbeat any time. Typically the timer does it,
        /// but you can call it if desired for immediate updates.
        /// </summary>
        public async Task<HeartbeatResponse?> SendHeartbeatAsync(string leaseId)
        {
            var requestObj = new ReleaseOrRenew
            {
                leaseId = leaseId
            };
            var json = JsonConvert.SerializeObject(requestObj);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // Sends the id passed in; the timer passes _currentLeaseId, and RequestLicenseAsync
            // passes the lease it has just stored.
            var response = await _httpClient.PostAsync(_baseUrl + "/v1/license/heartbeat", content);
            var responseContent = await response.Content.ReadAsStringAsync();
            HeartbeatResponse? heartbeatResponse = null;
            // Validate it's Json
            if (Helpers.IsValidJson(responseContent))
            {
                heartbeatResponse = JsonConvert.DeserializeObject<HeartbeatResponse>(responseContent);
            }
            else
            {
                heartbeatResponse = JsonConvert.DeserializeObject<HeartbeatResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
            }

            // If the server extended the lease, update our local expiry
            if (heartbeatResponse.success)
            {
                // A missing or unparsable newLeaseExpiry keeps the old expiry, but the reply is
                // still saved below.
                SetExpiry(heartbeatResponse.newLeaseExpiry);

                // Save our updated heartbeat to the license file.
                SaveToLicenseFile(_licenseFilePath, JsonConvert.SerializeObject(heartbeatResponse));
            }

            return heartbeatResponse;
        }

        /// <summary>
        /// Timer callback that periodically sends a heartbeat if floating or trial.
        /// </summary>
        private async void HeartbeatTimer_Tick(object? sender, ElapsedEventArgs e)
        {
            // Ticks before a lease exists or after a release do nothing, because both conditions
            // are false then.
            if (_heartbeatActive && !string.IsNullOrEmpty(_currentLeaseId))
            {
                var response = await SendHeartbeatAsync(_currentLeaseId);

                // Default to null if something goes wrong
                TimeSpan? remaining = null;

                // Parses the expiry again so the event can carry the remaining time; an expiry 90
                // seconds ahead gives 00:01:30, one already past gives zero.
                if (!string.IsNullOrEmpty(response?.newLeaseExpiry))
                {
                    // Parse server’s new expiry
                    if (DateTime.TryParse(response.newLeaseExpiry, out var dt))
                    {
                        _leaseExpiryUtc = dt.ToUniversalTime();
                        remaining = _leaseExpiryUtc.Value - DateTime.UtcNow;
                        if (remaining.Value < TimeSpan.Zero)
                        {
                            remaining = TimeSpan.Zero;
                        }
                    }
                }

                // Fire an event with the updated remaining time
                HeartbeatSent?.Invoke(this, new HeartbeatEventArgs
                {
                    NewLeaseExpiry = response?.newLeaseExpiry,
                    TimeRemaining = remaining
                });
            }
        }

        /// <summary>
        /// Fires approximately once per second, telling application the remaining license time.
        /// If no license/trial is active, it provides null.
        /// </summary>
        private void RemainingTimeTimer_Tick(object? sender, ElapsedEventArgs e)
        {
            // Stays null when no expiry is stored, so listeners can tell "no lease" from an
            // expired one, which reports zero.
            TimeSpan? remaining = null;
            if (_leaseExpiryUtc.HasValue)
            {
                // E.g. an expiry of 10:05:00 UTC read at 10:04:30 UTC gives 00:00:30.
                remaining = _leaseExpiryUtc.Value - DateTime.UtcNow;
                if (remaining.Value < TimeSpan.Zero)
                {
                    remaining = TimeSpan.Zero;
                }
            }

            // Fire the event
            TimeRemainingUpdated?.Invoke(this, new TimeRemainingEventArgs
            {
                TimeRemaining = remaining
            });
        }

        // Activates a license and saves it to a local license file

        public async Task<ActivateLicenseResponse?> ActivateLicense(string appName, string key, string licenseFilePath)
        {
            // The path is kept for later saves by validation and heartbeats as well.
            _licenseFilePath = licenseFilePath;
            var request = new ActivateLicense
            {
                appName = appName,
                key = key,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial()
            };

            var jsonRequest = JsonConvert.SerializeObject(request);

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/activate")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };

            HttpResponseMessage? response = await _httpClient.SendAsync(httpRequest);

            // Starts from a default reply with success false, so nothing is saved unless a body is
            // parsed.
            ActivateLicenseResponse activateLicenseResponse = new ActivateLicenseResponse();

            if (response != null)
            {
                // Parse the response
                var responseContent = await response.Content.ReadAsStringAsync();

                // Validate it's Json
                if (Helpers.IsValidJson(responseContent))
                {
                    activateLicenseResponse = JsonConvert.DeserializeObject<ActivateLicenseResponse>(responseContent);
                }
                else
                {
                    activateLicenseResponse = JsonConvert.DeserializeObject<ActivateLicenseResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
                }
            }

            // Save the license file
            if (activateLicenseResponse.success)
            { 
                SaveToLicenseFile(_licenseFilePath, JsonConvert.SerializeObject(activateLicenseResponse));
            }

            return activateLicenseResponse;
        }

        /// <summary>
        /// Creates or overwrites the file with contents; any failure, including a null path, is
        /// caught and ignored, so callers get no signal when nothing was saved.
        /// </summary>
        public void SaveToLicenseFile(string licenseFilePath, string contents)
        {
            // Write-File contents
            try
            {
                StreamWriter sw = new(licenseFilePath);
                sw.Write(contents);
                sw.Close();
            }
            catch (Exception)
            {
                // Do nothing; we don't need a license to go forward
            }
        }

        /// <summary>
        /// File.Exists returns false for a null path, so nothing happens before a path is stored;
        /// delete errors are ignored.
        /// </summary>
        public void DeleteLicenseFile()
        {
            try
            {
                if (File.Exists(_licenseFilePath))
                {
                    File.Delete(_licenseFilePath);
                }
            }
            catch (Exception)
            {
                // Do nothing since we don't need to remove this file.
            }
        }

        /// <summary>
        /// Takes no path and leaves the stored one unchanged; on success it deletes whatever file
        /// that path names.
        /// </summary>
        public async Task<DeactivateLicenseResponse?> DeactivateLicense(string appName, string key)
        {
            var request = new DeactivateLicense
            {
                appName = appName,
                key = key,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial()
            };

            var jsonRequest = JsonConvert.SerializeObject(request);

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/deactivate")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };

            HttpResponseMessage? response = await _httpClient.SendAsync(httpRequest);

            DeactivateLicenseResponse deactivateLicenseResponse = new DeactivateLicenseResponse();

            if (response != null)
            {
                // Parse the response
                var responseContent = await response.Content.ReadAsStringAsync();

                // Validate it's Json
                if (Helpers.IsValidJson(responseContent))
                {
                    deactivateLicenseResponse = JsonConvert.DeserializeObject<DeactivateLicenseResponse>(responseContent);
                }
                else
                {
                    deactivateLicenseResponse = JsonConvert.DeserializeObject<DeactivateLicenseResponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
                }
            }

            // The license file is removed only when the server confirms deactivation.
            if (deactivateLicenseResponse.success)
            {
                DeleteLicenseFile();
            }

            return deactivateLicenseResponse;
        }

        /// <summary>
        /// Saves to the stored path, so a file is written only if an earlier request or activation
        /// set one; key and machine identity go in the body without a challenge.
        /// </summary>
        public async Task<ValidateLicenseReponse?> ValidateLicense(string appName, string key, bool trial = false)
        {
           
            var request = new ValidateLicense
            {
                appName = appName,
                key = key,
                machineName = Environment.MachineName,
                machineSerial = Helpers.GetMachineSerial(),
                trial = trial
            };

            var jsonRequest = JsonConvert.SerializeObject(request);

            var httpRequest = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/v1/license/validate")
            {
                Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json")
            };

            HttpResponseMessage? response = await _httpClient.SendAsync(httpRequest);

            ValidateLicenseReponse validateLicenseReponse = new ValidateLicenseReponse();

            if (response != null)
            {
                // Parse the response
                var responseContent = await response.Content.ReadAsStringAsync();

                // Validate it's Json
                if (Helpers.IsValidJson(responseContent))
                {
                    validateLicenseReponse = JsonConvert.DeserializeObject<ValidateLicenseReponse>(responseContent);
                }
                else
                {
                    validateLicenseReponse = JsonConvert.DeserializeObject<ValidateLicenseReponse>(JsonConvert.SerializeObject(Helpers.ReturnValidResponse(responseContent)));
                }
            }

            // Save license file if successful
            if (validateLicenseReponse.success)
            {                 
                SaveToLicenseFile(_licenseFilePath, JsonConvert.SerializeObject(validateLicenseReponse));
            }

            return validateLicenseReponse;
        }
    }
}
