/*
 * Talks to a JSON web API whose base URL is read from ANTS.ini in the application directory. The
 * constructor exchanges the given token for a JWT with a blocking POST. Every later call goes
 * through DoAuthenticatedRequest, which sends that JWT as a Bearer header, turns an error status
 * into an exception and logs failures. Public methods build the URL from the base, serialize a
 * command object with nulls omitted, and deserialize the reply with a fixed date format.
 * SendEPhoto also embeds two files as base64 and generates an identifier ending in a computed
 * check digit.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ValnoRa.Base.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Org.Mentalis.Files;
using System.IO;

namespace ValnoRa.Base.Libraries
{
    public class ANTSFNPApiClient
    {
        /// <summary>
        /// Format used to parse dates in responses: a space between date and time and exactly one
        /// fractional digit.
        /// </summary>
        private const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss.f";

        private readonly string ApiBaseUrl;

        private readonly Logger logger;

        /// <summary>
        /// Bearer value sent with every request; it is assigned only in the constructor, so it
        /// lasts as long as the instance.
        /// </summary>
        private string jwt;

        private string token;

        /// <summary>
        /// Order matters: ApiBaseUrl must be read before GetJwtToken builds the authentication URL
        /// from it. Construction makes a network call, so a failure there propagates out of the
        /// constructor.
        /// </summary>
        public ANTSFNPApiClient(string token)
        {
            IniReader reader = new IniReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ANTS.ini"));
            ApiBaseUrl = reader.ReadString("FNP", "ApiBaseUrl", "https://api-mock.example");

            if (StringUtils.IsNullOrEmpty(ApiBaseUrl))
            {
                throw new ApplicationException("ANTS.ini file is missing or ApiBaseUrl is empty");
            }

            this.logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
            this.token = token;
            this.jwt = GetJwtToken(token);
        }

        /// <summary>
        /// POSTs a body with a single licence field set to stationCode and returns the parsed
        /// reply; HTTP errors surface as exceptions from DoAuthenticatedRequest.
        /// </summary>
        public CreateStationResponse CreateStation(string stationCode)
        {
            var apiFullSubUrl = "station/createStation";
            var apiFullUrl = string.Format("{0}/{1}", ApiBaseUrl, apiFullSubUrl);

            var createStationCommand = new CreateStationCommand()
            {
                Licence = stationCode
            };

            var requestJson = JsonConvert.SerializeObject(createStationCommand, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore
            });

            var requestContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, apiFullUrl, requestContent);

            // The body was already read inside DoAuthenticatedRequest; SendAsync buffers the
            // content by default, so it can be read again here after that client is disposed.
            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var createStationResponse = JsonConvert.DeserializeObject<CreateStationResponse>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });

            return createStationResponse;
        }

        public InfoLicenceResponse InfoLicence(string licence)
        {
            var apiFullSubUrl = "station/infoLicence";
            // The licence goes in as the last path segment of a GET that has no request body.
            var apiFullUrl = string.Format("{0}/{1}/{2}", ApiBaseUrl, apiFullSubUrl, licence);

            var responseMessage = DoAuthenticatedRequest(HttpMethod.Get, apiFullUrl);

            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var infoLicenceResponse = JsonConvert.DeserializeObject<InfoLicenceResponse>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });

            return infoLicenceResponse;
        }

        public ReinitStationResponse ReinitStation(string stationCode)
        {
            var apiFullSubUrl = "station/reinitStation";
            var apiFullUrl = string.Format("{0}/{1}", ApiBaseUrl, apiFullSubUrl);

            // NewLicence is an empty string, not null, so NullValueHandling.Ignore still sends it
            // as an empty newLicence field.
            var reinitStationCommand = new ReinitStationCommand()
            {
                OldLicence = stationCode,
                NewLicence = string.Empty
            };

            var requestJson = JsonConvert.SerializeObject(reinitStationCommand, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore
            });

            var requestContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
            // Sent as PUT, unlike the POST used by CreateStation.
            var responseMessage = DoAuthenticatedRequest(HttpMethod.Put, apiFullUrl, requestContent);

            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var reinitStationResponse = JsonConvert.DeserializeObject<ReinitStationResponse>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });

            return reinitStationResponse;
        }

        public SendEPhotoResponse SendEPhoto(string ePhotoFilePath, string signatureFilePath, string licence, string stationCode, string agreementCode)
        {
            var apiFullSubUrl = "ephoto/sendEPhoto";
            var apiFullUrl = string.Format("{0}/{1}", ApiBaseUrl, apiFullSubUrl);

            // The identifier depends on the local clock and on two random characters, so calls
            // normally get different values.
            var identifier = BuildEPhotoIdentifier(stationCode, agreementCode, DateTime.Now);

            var sendEPhotoCommand = new SendEPhotoCommand()
            {
                Identifier = identifier,
                Licence = licence,
                StationCode = stationCode,
                AgreementCode = agreementCode,
                Usage = "PERMIS_CONDUIRE",
                InterfaceVersion = "0.1",
                TakingDate = DateTime.Now,
                Photo = GetBase64StringForImage(ePhotoFilePath),
                Signature = GetBase64StringForImage(signatureFilePath)
            };

            // DateFormatString writes TakingDate as local time to the second, with a literal T and
            // no offset.
            var requestJson = JsonConvert.SerializeObject(sendEPhotoCommand, new JsonSerializerSettings
                                                                              {
                                                                                  ContractResolver = new CamelCasePropertyNamesContractResolver(),
                                                                                  NullValueHandling = NullValueHandling.Ignore,
                                                                                  DateFormatString = "yyyy-MM-ddTHH:mm:ss"
                                                                              });

            var requestContent = new StringContent(requestJson, Encoding.UTF8, "application/json");

            var responseMessage = DoAuthenticatedRequest(HttpMethod.Post, apiFullUrl, requestContent);

            var responseString = responseMessage.Content.ReadAsStringAsync().Result;

            var sendEPhotoResponse = JsonConvert.DeserializeObject<SendEPhotoResponse>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });
            // Identifier is overwritten with the sent value whatever the reply held, so the caller
            // can tie the result to the upload.
            sendEPhotoResponse.Identifier = sendEPhotoCommand.Identifier;
            return sendEPhotoResponse;
        }

        /// <summary>
        /// Layout: 7, agreementCode, stationCode, the timestamp as MMddhhmmss (12-hour hour), two
        /// random characters, a literal 0, then one check digit.
        /// </summary>
        private string BuildEPhotoIdentifier(string stationCode, string agreementCode, DateTime timestamp)
        {
            var stringWithoutChecksum = string.Format("7{0}{1}{2}{3}", agreementCode, stationCode, timestamp.ToString("MMddhhmmss"), GenerateRandomCodeForEPhotoIdentifier());
            // The check digit is computed from ASCII codes over the string plus the 0 that
            // CalculateEPhotoIdentifierChecksum appends, matching the 0 placed before the digit
            // below.
            var checksum = CalculateEPhotoIdentifierChecksum(stringWithoutChecksum, true);

            return string.Format("{0}0{1}", stringWithoutChecksum, checksum);
        }

        /// <summary>
        /// Walks the string right to left after appending a 0, doubling every second value. Values
        /// of 10 or more become value % 10 + 1, and the result is the amount (0 to 9) that lifts
        /// the sum to a multiple of 10. With ascii true, each character counts by its ASCII code.
        /// Example: 71 becomes 710; 0 is 48, giving 9; 1 is 49, doubled to 98, giving 9; 7 is 55,
        /// giving 6; the sum 24 yields 6.
        /// </summary>
        private int CalculateEPhotoIdentifierChecksum(string stringWithoutChecksum, bool ascii = false)
        {
            var modulo = 10;

            var sum = 0;

            stringWithoutChecksum += "0";

            // Taking the doubling parity from the length means the character just left of the
            // appended 0 is always doubled, whatever the length.
            var startValue = stringWithoutChecksum.Length % 2;

            for (var i = stringWithoutChecksum.Length - 1; i >= 0; i--)
            {
                int currentTValue;
                if (ascii)
                {
                    var currentTValueIntegerString = stringWithoutChecksum[i].ToString();
                    currentTValue = Encoding.ASCII.GetBytes(currentTValueIntegerString).FirstOrDefault();
                }
                else
                {
                    var currentTValueInteger = stringWithoutChecksum[i];
                    currentTValue = currentTValueInteger - '0';
                }


                if (i % 2 == startValue)
                {
                    currentTValue *= 2;
                }

                if (currentTValue >= modulo)
                {
                    // For 10..18 this equals the digit sum (14 gives 5); larger ASCII-based values
                    // keep their last digit plus one (96 gives 7).
                    currentTValue = currentTValue % 10 + 1;
                }

                sum += currentTValue;
            }

            if (sum % modulo == 0)
            {
                return 0;
            }

            return modulo - (sum % modulo);
        }

        /// <summary>
        /// The body is read before the status check, so a failed reply with content is rethrown as
        /// an ApplicationException carrying that body; an empty body rethrows the exception from
        /// EnsureSuccessStatusCode. Every failure, including transport errors where the body is
        /// still empty, is logged with the body and rethrown.
        /// </summary>
        private HttpResponseMessage DoAuthenticatedRequest(HttpMethod method, string requestUri, HttpContent requestContent = null)
        {

            var responseString = string.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // A new HttpClient is created for each call and authorized with the JWT
                    // obtained in the constructor.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
                    var requestMessage = new HttpRequestMessage(method, requestUri);
                    requestMessage.Content = requestContent;

                    var responseMessage = httpClient.SendAsync(requestMessage).Result;
                    responseString = responseMessage.Content.ReadAsStringAsync().Result;

                    try
                    {
                        responseMessage.EnsureSuccessStatusCode();
                    }
                    catch
                    {
                        if (responseString.HasContent())
                        {
                            throw new ApplicationException(responseString);
                        }

                        throw;
                    }

                    // Returned after the client is disposed; callers read the content already
                    // buffered by SendAsync.
                    return responseMessage;
                }
            }
            catch (Exception e)
            {
                this.logger.Error("DoAuthenticatedRequest", LogParams.Add("ResponseString", responseString), e);
                throw;
            }
        }

        /// <summary>
        /// Two characters, each drawn from 26 uppercase letters and 10 digits, giving 1296 possible
        /// codes.
        /// </summary>
        private string GenerateRandomCodeForEPhotoIdentifier()
        {
            int length = 2;

            // https://stackoverflow.com/questions/1344221/how-can-i-generate-random-alphanumeric-strings
            var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = new Random();
            var result = new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());

            return result;
        }

        /// <summary>
        /// Reads the whole file into memory and encodes it, so the text is about 4/3 of the file
        /// size; any file content is encoded as it is.
        /// </summary>
        private string GetBase64StringForImage(string imgPath)
        {
            byte[] imageBytes = System.IO.File.ReadAllBytes(imgPath);
            string base64String = Convert.ToBase64String(imageBytes);
            return base64String;
        }

        /// <summary>
        /// Posts the token to the authentication endpoint without a Bearer header and returns the
        /// JWT property of the JSON reply. The request has no RequestUri, so HttpClient sends it to
        /// BaseAddress, which holds the full URL here.
        /// </summary>
        private string GetJwtToken(string token)
        {
            var apiFullSubUrl = "authentication";
            var apiFullUrl = string.Format("{0}/{1}", ApiBaseUrl, apiFullSubUrl);

            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(apiFullUrl);

                var authenticateCommand = new AuthenticateCommand
                {
                    Token = token
                };

                var json = JsonConvert.SerializeObject(authenticateCommand, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore
                });
                var httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    Content = httpContent
                };

                var responseMessage = client.SendAsync(request).Result;
                var responseString = responseMessage.Content.ReadAsStringAsync().Result;

                var jsonObj = JObject.Parse(responseString);
                return jsonObj.Value<string>("JWT");
            }
        }

        /// <summary>
        /// Request body classes; the explicit JsonProperty names fix the wire names regardless of
        /// the camelCase contract resolver.
        /// </summary>
        public class AuthenticateCommand
        {
            [JsonProperty(PropertyName = "token")]
            public string Token { get; set; }
        }

        public class CreateStationCommand
        {
            [JsonProperty(PropertyName = "licence")]
            public string Licence { get; set; }
        }

        /// <summary>
        /// CreateStationResponse, InfoLicenceResponse and ReinitStationResponse carry the same five
        /// fields; EndDate is nullable and parsed with DefaultDateTimeFormat.
        /// </summary>
        public class CreateStationResponse
        {
            [JsonProperty(PropertyName = "agreementCode")]
            public string AgreementCode { get; set; }

            [JsonProperty(PropertyName = "endDate")]
            public System.DateTime? EndDate { get; set; }

            [JsonProperty(PropertyName = "licence")]
            public string Licence { get; set; }

            /// <summary>
            /// Kept as text, unlike RemainingPhotosNumber in SendEPhotoResponse, which is an int.
            /// </summary>
            [JsonProperty(PropertyName = "photosNumber")]
            public string PhotosNumber { get; set; }

            [JsonProperty(PropertyName = "stationCode")]
            public string StationCode { get; set; }
        }

        public class InfoLicenceResponse
        {
            [JsonProperty(PropertyName = "agreementCode")]
            public string AgreementCode { get; set; }

            [JsonProperty(PropertyName = "endDate")]
            public System.DateTime? EndDate { get; set; }

            [JsonProperty(PropertyName = "licence")]
            public string Licence { get; set; }

            [JsonProperty(PropertyName = "photosNumber")]
            public string PhotosNumber { get; set; }

            [JsonProperty(PropertyName = "stationCode")]
            public string StationCode { get; set; }
        }

        public class ReinitStationCommand
        {
            [JsonProperty(PropertyName = "newLicence")]
            public string NewLicence { get; set; }

            [JsonProperty(PropertyName = "oldLicence")]
            public string OldLicence { get; set; }
        }

        public class ReinitStationResponse
        {
            [JsonProperty(PropertyName = "agreementCode")]
            public string AgreementCode { get; set; }

            [JsonProperty(PropertyName = "endDate")]
            public System.DateTime? EndDate { get; set; }

            [JsonProperty(PropertyName = "licence")]
            public string Licence { get; set; }

            [JsonProperty(PropertyName = "photosNumber")]
            public string PhotosNumber { get; set; }

            [JsonProperty(PropertyName = "stationCode")]
            public string StationCode { get; set; }
        }

        public class SendEPhotoCommand
        {
            [JsonProperty(PropertyName = "agreementCode")]
            public string AgreementCode { get; set; }

            [JsonProperty(PropertyName = "identifier")]
            public string Identifier { get; set; }

            [JsonProperty(PropertyName = "interfaceVersion")]
            public string InterfaceVersion { get; set; }

            [JsonProperty(PropertyName = "licence")]
            public string Licence { get; set; }

            [JsonProperty(PropertyName = "photo")]
            public string Photo { get; set; }

            [JsonProperty(PropertyName = "signature")]
            public string Signature { get; set; }

            [JsonProperty(PropertyName = "stationCode")]
            public string StationCode { get; set; }

            [JsonProperty(PropertyName = "takingDate")]
            public DateTime TakingDate { get; set; }

            [JsonProperty(PropertyName = "usage")]
            public string Usage { get; set; }
        }

        public class SendEPhotoResponse
        {
            [JsonProperty(PropertyName = "endDateValidity")]
            public string EndDateValidity { get; set; }

            [JsonProperty(PropertyName = "errorMessage")]
            public string ErrorMessage { get; set; }

            /// <summary>
            /// Has no JsonProperty; SendEPhoto sets it from the sent command after deserializing.
            /// </summary>
            public string Identifier { get; set; }

            [JsonProperty(PropertyName = "remainingPhotosNumber")]
            public int RemainingPhotosNumber { get; set; }

            [JsonProperty(PropertyName = "returnCode")]
            public string ReturnCode { get; set; }
        }
    }
}
