/*
 * Wraps a remote photo-submission REST API behind blocking calls that use `HttpClient` and
 * Newtonsoft JSON. The base URL and software key come from `ANTS.ini`, and the API token comes
 * from the constructor or from `PortailAuthentication`. Before each endpoint call, `GetJwtToken`
 * exchanges that token, plus an optional pairing key, for a JWT. Every HTTP exchange goes through
 * `DoAuthenticatedRequest`, which picks the auth header, logs, and turns failure statuses into
 * exceptions. To send a photo, the code builds a check-digit identifier, zips the photo and
 * signature files, encrypts the archive as S/MIME to the certificate the server returns, and posts
 * the result as base64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using MimeKit;
using MimeKit.Cryptography;
using Org.BouncyCastle.Security;
using Ionic.Zip;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Libraries
{
    public class ANTSFNPv2ApiClient
    {
        /// <summary>
        /// Format used to serialize request dates and to parse dates in every JSON response, so
        /// only day precision in year-month-day form is expected.
        /// </summary>
        private const string DefaultDateTimeFormat = "yyyy-MM-dd";

        /// <summary>
        /// Besides naming the header, this value tells `DoAuthenticatedRequest` to send a Bearer
        /// token.
        /// </summary>
        private const string JWTHeaderName = "Authorization";
        /// <summary>
        /// Besides naming the header, this value tells `DoAuthenticatedRequest` to hide request and
        /// response bodies in logs.
        /// </summary>
        private const string SoftwareKeyHeaderName = "SOFTWARE_KEY";
        /// <summary>
        /// Read only as the fallback when the ini file has no `SoftwareKey`, so it must be set
        /// before an instance is constructed.
        /// </summary>
        public static string DefaultSoftwareKey = null;

        /// <summary>
        /// Endpoint paths are appended after a "/", so this value is expected without a trailing
        /// slash.
        /// </summary>
        private readonly string ApiBaseUrl;
        private readonly ValnoRa.Base.Logging.Logger logger;
        /// <summary>
        /// Starts as the constructor argument and is replaced by `PortailAuthentication`; it must
        /// be non-empty before any call that needs a JWT.
        /// </summary>
        private string apiToken;
        private string softwareKey;

        /// <summary>
        /// With no token, `PortailAuthentication` must be called before the other endpoint methods,
        /// or `GetJwtToken` throws.
        /// </summary>
        public ANTSFNPv2ApiClient()
            : this(null)
        {
        }
        public ANTSFNPv2ApiClient(string apiToken)
        {
            // `ANTS.ini` is read from the application base directory, section FNPv2.
            var iniReader = new Org.Mentalis.Files.IniReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ANTS.ini"));
            ApiBaseUrl = iniReader.ReadString("FNPv2", "ApiBaseUrl", "https://mockapi.example");
            softwareKey = iniReader.ReadString("FNPv2", "SoftwareKey", DefaultSoftwareKey);
            // The URL check runs after both reads, and an empty base URL aborts construction.
            if (StringUtils.IsNullOrEmpty(ApiBaseUrl)) throw new ApplicationException("ANTS.ini file is missing or ApiBaseUrl is empty");
            logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
            this.apiToken = apiToken;
        }

        /// <summary>
        /// Builds 7 + agreement + station + the timestamp as MMddHHmmss + 2 random characters + "0"
        /// + one check digit. Example: agreement "A1", station "S2" and 14:07:09 on the 5th of
        /// March give "7A1S20305140709" plus two random characters, then "0" and a digit from 0 to
        /// 9.
        /// </summary>
        public string BuildEPhotoIdentifier(string stationCode, string agreementCode, DateTime timestamp)
        {
            String identifierBeforeChecksum = $"7{agreementCode}{stationCode}{timestamp.ToString("MMddHHmmss")}{GenerateRandomCodeForEPhotoIdentifier()}";
            // ASCII mode is required here because agreement codes, station codes and the random
            // part may contain letters.
            int identifierChecksum = CalculateEPhotoIdentifierChecksum(identifierBeforeChecksum, true);
            String identifier = $"{identifierBeforeChecksum}0{identifierChecksum}";
            return identifier;
        }

        /// <summary>
        /// The pairing key goes into the JWT request, so the server can answer for the paired
        /// station.
        /// </summary>
        public CreditInformationResponse CreditInformation(string pairingKey)
        {
            var relativeUrl = $"station/credit/information";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var jwtToken = GetJwtToken(apiToken, pairingKey);
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Get, requestUri, JWTHeaderName, jwtToken);
            // `DoAuthenticatedRequest` has already thrown on a non-success status, so only a
            // successful body is deserialized here.
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<CreditInformationResponse>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            return response;

        }

        /// <summary>
        /// Returns the raw certificate bytes; `SendEPhoto` passes them to `BuildSMimeString` as the
        /// encryption recipient. The JWT is requested without a pairing key.
        /// </summary>
        public byte[] GetCertificate()
        {
            var relativeUrl = $"station/certificate";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var jwtToken = GetJwtToken(apiToken);
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Get, requestUri, JWTHeaderName, jwtToken);
            var response = responseMessage.Content.ReadAsByteArrayAsync().Result;

            return response;
        }

        /// <summary>
        /// Lists stations from the same path that `PairStation` posts to, parsed as a JSON array.
        /// </summary>
        public IEnumerable<GetStationsListStationResponse> GetStations()
        {
            var relativeUrl = $"station/pairing";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var jwtToken = GetJwtToken(apiToken);
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Get, requestUri, JWTHeaderName, jwtToken);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<IEnumerable<GetStationsListStationResponse>>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            return response;
        }

        public PairStationResponse PairStation(string code, string productKey)
        {
            var relativeUrl = $"station/pairing";
            // The code and product key travel as query parameters without escaping, and the POST
            // has no body.
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}?code={code}&productKey={productKey}";

            var jwtToken = GetJwtToken(apiToken);
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, requestUri, JWTHeaderName, jwtToken);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<PairStationResponse>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            return response;
        }

        /// <summary>
        /// Authenticates with the software key header instead of a JWT, so it works before any API
        /// token exists; its request and response bodies are kept out of the logs.
        /// </summary>
        public PortailAuthenticationResponse PortailAuthentication(string login, string password)
        {
            var relativeUrl = $"portail/authentication";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var portailAuthenticationCommand = new PortailAuthenticationCommand { Login = login, Password = password };
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore
            };
            var pairStationCommandJson = JsonConvert.SerializeObject(portailAuthenticationCommand, serializerSettings);
            var requestContent = new StringContent(pairStationCommandJson, Encoding.UTF8, "application/json");

            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, requestUri, SoftwareKeyHeaderName, softwareKey, requestContent);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<PortailAuthenticationResponse>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            // Stores the returned token on this instance, so later calls get JWTs from it. A reply
            // without `apiToken` leaves the field null.
            apiToken = response.ApiToken;

            return response;
        }

        /// <summary>
        /// Uses the current local time in the identifier, so two sends in the same second differ
        /// only by the two random characters.
        /// </summary>
        public SendEPhotoResponse SendEPhoto(string ePhotoFilePath, string signatureFilePath, string stationCode, string agreementCode, string pairingKey)
        {
            var identifier = BuildEPhotoIdentifier(stationCode, agreementCode, DateTime.Now);
            return SendEPhoto(ePhotoFilePath, signatureFilePath, identifier, pairingKey);
        }

        /// <summary>
        /// Makes four HTTP requests in order: a JWT with the pairing key, then a JWT and the
        /// certificate inside `GetCertificate`, then the photo post itself.
        /// </summary>
        public SendEPhotoResponse SendEPhoto(string ePhotoFilePath, string signatureFilePath, string ePhotoCode, string pairingKey)
        {
            var relativeUrl = $"ephoto";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var jwtToken = GetJwtToken(apiToken, pairingKey);

            var certificate = GetCertificate();
            // The identifier is sent as the command code and also names the zipped files.
            var sMimeString = BuildSMimeString(ePhotoCode, ePhotoFilePath, signatureFilePath, certificate);

            var ePhotoCommand = new SendEPhotoCommand { Code = ePhotoCode, Smime = sMimeString };
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = DefaultDateTimeFormat
            };
            var ePhotoCommandJson = JsonConvert.SerializeObject(ePhotoCommand, serializerSettings);
            var requestContent = new StringContent(ePhotoCommandJson, Encoding.UTF8, "application/json");

            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, requestUri, JWTHeaderName, jwtToken, requestContent);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<SendEPhotoResponse>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            // Overwritten with the sent code, so callers get the identifier whatever the reply
            // contains.
            response.Identifier = ePhotoCommand.Code;
            return response;
        }

        public SendEPhotoResponse SendEPhotoTest(string ePhotoFilePath, string signatureFilePath, string stationCode, string agreementCode, string pairingKey)
        {
            var identifier = BuildEPhotoIdentifier(stationCode, agreementCode, DateTime.Now);
            return SendEPhotoTest(ePhotoFilePath, signatureFilePath, identifier, pairingKey);
        }
        /// <summary>
        /// Same flow and request shape as `SendEPhoto`, but posts to the ephoto/test path.
        /// </summary>
        public SendEPhotoResponse SendEPhotoTest(string ePhotoFilePath, string signatureFilePath, string ePhotoCode, string pairingKey)
        {
            var relativeUrl = $"ephoto/test";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            var jwtToken = GetJwtToken(apiToken, pairingKey);

            var certificate = GetCertificate();
            // The smime field carries this fixed literal instead of an encrypted archive.
            var sMimeString = "smimedata";

            var ePhotoCommand = new SendEPhotoCommand { Code = ePhotoCode, Smime = sMimeString };
            var serializerSettings = new JsonSerializerSettings {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling=NullValueHandling.Ignore,
                DateFormatString = DefaultDateTimeFormat
            };
            var ePhotoCommandJson = JsonConvert.SerializeObject(ePhotoCommand, serializerSettings);
            var requestContent = new StringContent(ePhotoCommandJson, Encoding.UTF8, "application/json");

            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, requestUri, JWTHeaderName, jwtToken, requestContent);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JsonConvert.DeserializeObject<SendEPhotoResponse>(responseString, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat } });

            response.Identifier = ePhotoCommand.Code;
            return response;
        }

        // Private function

        private string BuildSMimeString(string ePhotoCode, string ePhotoFilePath, string signatureFilePath, byte[] certificateData)
        {
            //Create ZIP file containing the .jp2 files
            var zipFileStream = new MemoryStream();
            // The archive is written to memory only; nothing is saved to disk.
            using (var zipFile = new ZipFile())
            {
                var ephotoEntry = zipFile.AddFile(ePhotoFilePath);
                // Entries are renamed from their source file names to names built from the
                // identifier, so both files carry the same code.
                ephotoEntry.FileName = $"{ePhotoCode}-photo.jp2";

                var signatureEntry = zipFile.AddFile(signatureFilePath);
                signatureEntry.FileName = $"{ePhotoCode}-signature.jp2";

                zipFile.Save(zipFileStream);
            }
            // `Save` leaves the stream at its end, so rewinding is needed; otherwise `MimeContent`
            // would read an empty archive.
            zipFileStream.Position = 0;

            //Build SMime object
            var message = new MimeMessage();
            // Drops these entries from the new message's own header list.
            message.Headers.Remove(HeaderId.ContentTransferEncoding);
            message.Headers.Remove(HeaderId.ContentDisposition);
            message.Headers.Remove(HeaderId.MimeVersion);

            // The zip bytes stay binary inside the part, because the whole message is
            // base64-encoded at the end.
            var content = new MimePart("application/octet-stream")
            {
                ContentTransferEncoding = ContentEncoding.Binary,
                Content = new MimeContent(zipFileStream, ContentEncoding.Default),
            };
            message.Body = content;
            // Loads the certificate from the bytes returned by `GetCertificate`; invalid bytes
            // throw here.
            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificateData);
            // The recipient is identified by issuer and serial number, and AES-128 is the only
            // algorithm offered.
            var recipient = new CmsRecipient(certificate, SubjectIdentifierType.IssuerAndSerialNumber) {
                EncryptionAlgorithms = new MimeKit.Cryptography.EncryptionAlgorithm[] { MimeKit.Cryptography.EncryptionAlgorithm.Aes128 }
            };
            var recipients = new CmsRecipientCollection();
            recipients.Add(recipient);
            using (var ctx = new TemporarySecureMimeContext())
            {
                // The recipient's certificate is imported into a temporary context that is
                // disposed once encryption is done.
                ctx.Import(DotNetUtilities.FromX509Certificate(certificate));
                // Replaces the plain body with an `application/pkcs7-mime` body that only the
                // certificate's private key holder can open.
                message.Body = ApplicationPkcs7Mime.Encrypt(ctx, recipients, message.Body);
            }

            byte[] smimeBytes;
            using (var smimeStream = new MemoryStream())
            {
                // The headers and encrypted body are serialized together, and those bytes are what
                // gets base64-encoded.
                message.WriteTo(smimeStream);
                smimeBytes = smimeStream.ToArray();
            }
            var base64 = Convert.ToBase64String(smimeBytes);

            return base64;
        }

        /// <summary>
        /// Computes a check digit using the Luhn mod-10 doubling rule. In ASCII mode each character
        /// becomes the decimal text of its code, then a "0" is appended. Example: "7" becomes "55",
        /// then "550". Parity is 1, so index 1 is doubled (5→10→1) and the others add 5 and 0,
        /// giving a sum of 6 and a result of 4.
        /// </summary>
        private int CalculateEPhotoIdentifierChecksum(string stringWithoutChecksum, bool ascii = false)
        {
            int tmp;
            int checksum = 0;
            String withoutChecksum = "";
            StringBuilder toCalculateString= new StringBuilder();

            foreach (char digit in stringWithoutChecksum)
            {
                if (ascii)
                {
                    // A character outside ASCII is encoded as '?', which yields 63.
                    int c = Encoding.ASCII.GetBytes(digit.ToString()).FirstOrDefault();
                    toCalculateString.Append(c);
                }
                else
                {
                    // Non-ASCII mode expects decimal digits, turning '0'-'9' into 0-9.
                    tmp = digit - '0';
                    toCalculateString.Append(tmp);
                }

            }
            // The trailing zero reserves the check digit position, so the digit to its left is the
            // first one doubled.
            toCalculateString.Append("0");
            withoutChecksum = toCalculateString.ToString();
            // Combined with the reverse loop, this parity doubles every second digit counting
            // leftward from the next-to-last one.
            int parity = withoutChecksum.Length % 2;
            for (int i = (withoutChecksum.Length - 1); i >= 0; i--)
            {
                tmp = Int32.Parse(withoutChecksum[i].ToString());
                if (i % 2 == parity)
                    tmp *= 2;
                // For the doubled values 10 to 18, this gives the sum of the two digits.
                if (tmp >= 10)
                    tmp = tmp % 10 + 1;

                checksum += tmp;
            }

            // Maps the sum to the digit that makes the total a multiple of 10. A sum of 30 gives
            // 0, and 36 gives 4.
            if (checksum % 10 == 0)
                return 0;
            else
                return 10 - checksum % 10;
        }

        /// <summary>
        /// Sends one request and returns the response only on a success status. A JWT header value
        /// is sent as Bearer, a software key goes into a raw header, and any other header name
        /// sends no auth header.
        /// </summary>
        private HttpResponseMessage DoAuthenticatedRequest(HttpMethod method, string requestUri, string authorizationHeaderName, string authorizationHeaderValue, HttpContent requestContent = null)
        {
            // Calls using the software key carry credentials or tokens, so their bodies are logged
            // as hidden.
            var logBodies = authorizationHeaderName != SoftwareKeyHeaderName;
            var requestParams = LogParams.Add("HttpMethod", method).And("RequestUri", requestUri);
            if (requestContent != null && logBodies)
            {
                // The request content is read here for logging before it is sent.
                requestParams.And("RequestBody", requestContent.ReadAsStringAsync().Result);
            }
            logger.Info($"{nameof(DoAuthenticatedRequest)}", requestParams);
            string httpResponseMessageContentString = string.Empty;
            try
            {
                using (var client = new HttpClient())
                {
                    if (authorizationHeaderName == JWTHeaderName) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authorizationHeaderValue);
                    else if (authorizationHeaderName == SoftwareKeyHeaderName) client.DefaultRequestHeaders.TryAddWithoutValidation(authorizationHeaderName, authorizationHeaderValue);
                    var requestMessage = new HttpRequestMessage(method, new Uri(requestUri));
                    requestMessage.Content = requestContent;
                    // Blocks on the async send, and the response body is read to a string before
                    // the status is checked, so error bodies can be logged and reported.
                    var httpResponseMessage = client.SendAsync(requestMessage).Result;
                    httpResponseMessageContentString = httpResponseMessage.Content.ReadAsStringAsync().Result;
                    logger.Info($"{nameof(DoAuthenticatedRequest)} Response", LogParams.Add("StatusCode", httpResponseMessage.StatusCode).And("ResponseString", logBodies ? httpResponseMessageContentString : "[hidden]"));
                    // On a failure status, a non-empty body becomes the exception message; an
                    // empty body rethrows the original status exception.
                    try
                    {
                        httpResponseMessage.EnsureSuccessStatusCode();
                    }
                    catch
                    {
                        if (StringUtils.HasContent(httpResponseMessageContentString)) throw new ApplicationException(httpResponseMessageContentString);
                        throw;
                    }
                    return httpResponseMessage;
                }
            }
            catch (Exception ex)
            {
                // All failures are logged with whatever body was read, including transport errors
                // where it is still empty, and then rethrown.
                logger.Error($"{nameof(DoAuthenticatedRequest)}", LogParams.Add("ResponseString", httpResponseMessageContentString), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns 2 characters from a 36-character alphabet of uppercase letters and digits, so
        /// there are 1296 possible values.
        /// </summary>
        private string GenerateRandomCodeForEPhotoIdentifier()
        {
            int length = 2;
            var random = new Random();
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length).Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Reads the whole file into memory and returns it as base64.
        /// </summary>
        private string GetBase64StringForImage(string imgPath)
        {
            byte[] imageArray = System.IO.File.ReadAllBytes(imgPath);
            string base64String = Convert.ToBase64String(imageArray);

            return base64String;
        }

        /// <summary>
        /// Posts the API token to api/authentication using the software key and returns the `JWT`
        /// property of the reply. A reply without that property yields null, which is then sent as
        /// the Bearer value.
        /// </summary>
        private string GetJwtToken(string apiToken, string pairingKey = null)
        {
            // Checked before any network call, so a client without a token fails fast here.
            if (string.IsNullOrEmpty(apiToken)) throw new ApplicationException("apiToken is missing");

            var relativeUrl = $"api/authentication";
            var requestUri = $"{ApiBaseUrl}/{relativeUrl}";

            // With null ignored, the JSON omits `pairingKey` when none is given.
            var apiAuthenticationCommand = new ApiAuthenticationCommand { ApiToken = apiToken, PairingKey = pairingKey};
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore
            };
            var enveloppeJson = JsonConvert.SerializeObject(apiAuthenticationCommand, serializerSettings);

            var requestContent = new StringContent(enveloppeJson, Encoding.UTF8, "application/json");
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, requestUri, SoftwareKeyHeaderName, softwareKey, requestContent);
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var response = JObject.Parse(responseString);
            // The property name is looked up case-sensitively.
            var jwtToken = response.Value<string>("JWT");
            return jwtToken;
        }

        #region temp code

        /// <summary>
        /// Request body for `GetJwtToken`.
        /// </summary>
        public class ApiAuthenticationCommand
        {
            [JsonProperty(PropertyName = "apiToken")]
            public string ApiToken { get; set; }
            [JsonProperty(PropertyName = "pairingKey")]
            public string PairingKey { get; set; }
        }

        /// <summary>
        /// Reply of `CreditInformation`; the end date is nullable, so a missing or null value stays
        /// null.
        /// </summary>
        public class CreditInformationResponse
        {
            [JsonProperty(PropertyName = "endDateValidity")]
            public DateTime? EndDateValidity { get; set; }
            [JsonProperty(PropertyName = "remainingPhotosNumber")]
            public int RemainingPhotosNumber { get; set; }
        }

        /// <summary>
        /// One entry of the array returned by `GetStations`.
        /// </summary>
        public class GetStationsListStationResponse
        {
            [JsonProperty(PropertyName = "address")]
            public string Address { get; set; }

            [JsonProperty(PropertyName = "city")]
            public string City { get; set; }

            [JsonProperty(PropertyName = "code")]
            public string Code { get; set; }

            [JsonProperty(PropertyName = "pairing")]
            public bool Pairing { get; set; }

            [JsonProperty(PropertyName = "postCode")]
            public string PostCode { get; set; }

            [JsonProperty(PropertyName = "shop")]
            public string Shop { get; set; }

            [JsonProperty(PropertyName = "siret")]
            public string Siret { get; set; }
        }

        /// <summary>
        /// Reply of `PairStation`; the pairing key it holds is what the photo and credit calls pass
        /// on to `GetJwtToken`.
        /// </summary>
        public class PairStationResponse
        {
            [JsonProperty(PropertyName = "code")]
            public string Code { get; set; }

            [JsonProperty(PropertyName = "pairingKey")]
            public string PairingKey { get; set; }
        }

        /// <summary>
        /// Request body of `PortailAuthentication`; requests using it go through the software key
        /// path, so the bodies are not logged.
        /// </summary>
        public class PortailAuthenticationCommand
        {
            [JsonProperty(PropertyName = "login")]
            public string Login { get; set; }
            [JsonProperty(PropertyName = "password")]
            public string /*Mot de passe*/Password { get; set; }
        }

        public class PortailAuthenticationResponse
        {
            [JsonProperty(PropertyName = "agreement")]
            public string /*N° Agrément du Portail Logiciel du Client*/Agreement { get; set; }

            [JsonProperty(PropertyName = "apiToken")]
            public string ApiToken { get; set; }
        }

        /// <summary>
        /// Request body of `SendEPhoto`: the identifier and the base64 S/MIME text.
        /// </summary>
        public class SendEPhotoCommand
        {
            [JsonProperty(PropertyName = "code")]
            public string Code { get; set; }

            [JsonProperty(PropertyName = "smime")]
            public string Smime { get; set; }
        }

        public class SendEPhotoResponse
        {
            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }

            /// <summary>
            /// Set by the sending methods after deserialization, not taken from the JSON reply.
            /// </summary>
            public string Identifier { get; set; }

            [JsonProperty(PropertyName = "returnCode")]
            public string ReturnCode { get; set; }
        }

        #endregion
    }
}
