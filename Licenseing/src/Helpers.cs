/*
 * Static helpers for the licensing client: they check JSON text, wrap error text in a failed
 * Response, read the motherboard serial through WMI, forward heartbeats to a LicenseClient,
 * encrypt nonces and generate RSA key pairs with BouncyCastle, and read and verify signed license
 * files. Verification takes signedLicense.licenseDetails and signedLicense.signature from the
 * file, rebuilds the details with Canonicalize, and checks an SHA256withRSA signature against the
 * public key in ApiKeys, which LoadPublicKey parses. Canonicalize must reproduce the bytes that
 * were signed, so any change to its ordering or formatting makes existing license files fail
 * verification.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Tasks;
using System.Management;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace Licenseing
{
    public static class Helpers
    {
        internal static bool IsValidJson(string jsonString)
        {
            // Null, empty or whitespace-only input returns false before any parsing is tried.
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                return false;
            }

            try
            {
                // JToken.Parse accepts any single JSON token, so a bare number such as 42 or a
                // quoted string counts as valid, not only objects and arrays.
                var jToken = JToken.Parse(jsonString); // Try to parse the JSON string
                return true;
            }
            catch
            {
                // the string is not valid JSON
                return false;
            }
        }

        /// <summary>
        /// Always builds a failed Response whose message is the given text.
        /// </summary>
        internal static IResponse ReturnValidResponse(string invalidJson)
        {
            return new Response()
            {
                message = invalidJson,
                success = false
            };
        }

        internal static string GetMachineSerial()
        {
            string serialNumber = "";
            try
            {
                // If the query finds several baseboards, the loop keeps the last serial. If it
                // finds none, or anything throws (including a null SerialNumber), the method
                // returns the value read so far, which may be "".
                var wmi = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                foreach (ManagementObject share in wmi.Get())
                {
                    serialNumber = share["SerialNumber"].ToString();
                }

                return serialNumber;
            }
            catch (Exception)
            {
                return serialNumber;
            }
        }
        public static async Task<string> SendHeartbeatAsync(LicenseClient client,string leaseId)
        {
            // A null response gives null rather than an exception, but exceptions thrown by the
            // client still reach the caller.
            var response = await client.SendHeartbeatAsync(leaseId);
            return response?.newLeaseExpiry;
        }

        /// <summary>
        /// Encrypts a nonce using the provided RSA public key (in PEM format).
        /// </summary>
        /// <param name="nonce">The nonce to encrypt.</param>
        /// <param name="publicKeyPem">The RSA public key (PEM format).</param>
        /// <returns>A base64-encoded encrypted string.</returns>
        public static string EncryptNonce(string nonce, string publicKeyPem)
        {
            // Load the public key
            AsymmetricKeyParameter publicKey;
            using (var reader = new StringReader(publicKeyPem))
            {
                // The cast throws if the PEM text does not yield a key parameter object.
                publicKey = (AsymmetricKeyParameter)new PemReader(reader).ReadObject();
            }

            // PKCS#1 v1.5 padding limits the input to the key size in bytes minus 11. For a
            // 2048-bit key that is 256 - 11 = 245 bytes of UTF-8 nonce, and longer input throws.
            var encryptEngine = new Pkcs1Encoding(new RsaEngine());
            encryptEngine.Init(true, publicKey);

            var nonceBytes = Encoding.UTF8.GetBytes(nonce);
            var encrypted = encryptEngine.ProcessBlock(nonceBytes, 0, nonceBytes.Length);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Generates a 2048-bit RSA key pair. Saves the public key to the given file and returns the private key.
        /// </summary>
        /// <param name="savePath">File path to save the public key.</param>
        /// <returns>Private key (PEM format).</returns>
        public static string GenerateKeyPair(string savePath)
        {
            var rsaGenerator = new RsaKeyPairGenerator();
            // Every call draws fresh randomness, so each call returns a different key pair.
            rsaGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keyPair = rsaGenerator.GenerateKeyPair();

            string privateKey;

            using (var writer = new StringWriter())
            {
                var pemWriter = new PemWriter(writer);
                pemWriter.WriteObject(keyPair.Private);
                pemWriter.Writer.Flush();
                // The private key is only returned as PEM text and is never written to disk.
                privateKey = writer.ToString();
            }

            // Save the public key
            using (var writer = new StringWriter())
            {
                var pemWriter = new PemWriter(writer);
                pemWriter.WriteObject(keyPair.Public);
                pemWriter.Writer.Flush();
                var publicKey = writer.ToString();
                // Replaces any existing file at savePath, so only the new public key is kept.
                File.WriteAllText(savePath, publicKey);
            }

            return privateKey;
        }

        /// <summary>
        /// Reads the signedLicense section from a license file (JSON format).
        /// </summary>
        /// <param name="filePath">Path to the JSON license file.</param>
        /// <returns>The signedLicense section, or null if the file or section is missing.</returns>
        public static LicenseFixedResponse GetLicenseFileInfo(string filePath)
        {
            // A missing file gives null, but malformed JSON still throws from DeserializeObject.
            if (!File.Exists(filePath))
            {
                return null;
            }

            var fileContents = File.ReadAllText(filePath);
            var jsonObj = JsonConvert.DeserializeObject<JObject>(fileContents);
            var signedLicenseRaw = jsonObj["signedLicense"];

            if (signedLicenseRaw == null)
            {
                return null;
            }

            // Properties are matched to LicenseFixedResponse by name, and fields with no matching
            // property are dropped.
            return signedLicenseRaw.ToObject<LicenseFixedResponse>();
        }

        /// <summary>
        /// Verifies the RSA signature of a license file.
        /// </summary>
        /// <param name="filePath">Path to the JSON license file.</param>
        /// <returns>True if the signature is valid; otherwise, false.</returns>
        public static bool VerifyLicenseFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            var fileContents = File.ReadAllText(filePath);
            // DateParseHandling.None keeps date-like strings as raw strings. Otherwise they would
            // become DateTime values and serialize in another format, which changes the canonical
            // bytes and makes the signature check fail.
            var jsonObj = JsonConvert.DeserializeObject<JObject>(fileContents, new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None
            });

            JObject signedLicense = null;

            try
            {
                signedLicense = jsonObj["signedLicense"] as JObject;
            }
            catch (Exception)
            { }

            if (signedLicense == null)
            {
                return false;
            }

            JObject licenseDetails = null;
            try
            {
                licenseDetails = signedLicense["licenseDetails"] as JObject;
            }
            catch (Exception)
            { }

            if (licenseDetails == null)
            {
                return false;
            }

            // A missing or blank signature fails verification without any cryptography.
            var signature = signedLicense["signature"]?.ToString();

            if (licenseDetails == null || string.IsNullOrWhiteSpace(signature))
            {
                return false;
            }
            string canonicalJson = Canonicalize(licenseDetails);
            byte[] contentBytes = Encoding.UTF8.GetBytes(canonicalJson);
            // A signature that is not valid Base64 throws FormatException here instead of
            // returning false.
            byte[] signatureBytes = Convert.FromBase64String(signature);

            // Load RSA public key from PEM
            var rsaParams = LoadPublicKey(ApiKeys.SIGN_LICENSE_PUBLIC_KEY);

            // SHA256withRSA hashes the canonical bytes with SHA-256 and checks a PKCS#1 v1.5 RSA
            // signature. Init(false, ...) selects verification mode.
            var verifier = SignerUtilities.GetSigner("SHA256withRSA");
            verifier.Init(false, rsaParams);
            verifier.BlockUpdate(contentBytes, 0, contentBytes.Length);

            return verifier.VerifySignature(signatureBytes);
        }

        /// <summary>
        /// Returns the RSA parameters from the PEM text. A non-RSA asymmetric key makes the cast
        /// throw InvalidCastException, and any other PEM object throws InvalidOperationException.
        /// </summary>
        private static RsaKeyParameters LoadPublicKey(string pem)
        {
            using (var reader = new StringReader(pem))
            {
                var pemReader = new PemReader(reader);
                var obj = pemReader.ReadObject();
                if (obj is RsaKeyParameters rsaKeyParam)
                {
                    return rsaKeyParam;
                }
                else if (obj is AsymmetricKeyParameter param)
                {
                    return (RsaKeyParameters)param;
                }

                throw new InvalidOperationException("Invalid RSA public key.");
            }
        }

        /// <summary>
        /// Sorts properties by name and recurses into nested objects. Arrays and primitives are
        /// kept as they are, so objects inside arrays keep their original order. For example,
        /// {"b":1,"a":{"d":2,"c":3}} becomes {"a":{"c":3,"d":2},"b":1}.
        /// </summary>
        static string Canonicalize(JObject obj)
        {
            return JsonConvert.SerializeObject(
                new JObject(
                    obj.Properties()
                        .OrderBy(p => p.Name)
                        .Select(p =>
                            new JProperty(
                                p.Name,
                                p.Value.Type == JTokenType.Object
                                    ? JObject.Parse(Canonicalize((JObject)p.Value))
                                    : p.Value // Keep primitive values unchanged
                            )
                        )
                ),
                Newtonsoft.Json.Formatting.None  // Ensure no extra spaces or new lines
            );
        }

    }
}
