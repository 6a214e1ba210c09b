/*
 * Client for a remote photo and licence web API. The constructor reads the base URL from ANTS.ini
 * in the application folder and logs in once to obtain a user token. Every later call goes through
 * DoAuthenticatedRequest, which sends that token plus a fixed API token as headers and turns error
 * responses into ApplicationException. SendEPhoto zips the photo and signature files, encrypts the
 * archive as S/MIME for a certificate fetched from the server, and posts it as base64 JSON. A
 * second class wraps transfer-session endpoints of a file transfer service, without auth headers;
 * every call in both classes blocks on its async result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ValnoRa.Base.Logging;
using Ionic.Zip;
using MimeKit;
using MimeKit.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Org.BouncyCastle.Security;
using Org.Mentalis.Files;

namespace ValnoRa.Base.Libraries
{
  /// <summary>
  /// A usable instance always holds a user token, because the constructor either logs in
  /// successfully or throws; userToken is assigned only there.
  /// </summary>
  public class ANTSv2ApiClient
  {
    private const string ApiAuthTokenHeaderName = "API-AUTH-TOKEN";
    /// <summary>
    /// Sent on every request, including the login in GetUserToken, under ApiAuthTokenHeaderName.
    /// </summary>
    private const string ApiAuthTokenHeaderValue = "YOUR_API_AUTH_TOKEN";
    /// <summary>
    /// Used by IsoDateTimeConverter when reading user and licence dates, e.g.
    /// "2016-11-16T13:53:33+01:00", where zzz is the offset with a colon.
    /// </summary>
    private const string DefaultDateTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";
    private const string UserAuthTokenHeaderName = "USER-AUTH-TOKEN";
    /// <summary>
    /// Read from key ApiBaseUrl in section Datav2 and joined to each endpoint path as
    /// "{base}/{path}", so a trailing slash in the setting produces a double slash.
    /// </summary>
    private readonly string ApiBaseUrl;
    private readonly Logger logger;

    private string password;

    private string username;

    /// <summary>
    /// Returned by the login call and sent as USER-AUTH-TOKEN on every authenticated request.
    /// </summary>
    private string userToken;

    /// <summary>
    /// Needs ANTS.ini and a reachable login endpoint, and throws ApplicationException when either
    /// the URL or the login fails.
    /// </summary>
    public ANTSv2ApiClient(string username, string password)
    {
      var iniReader = new IniReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ANTS.ini"));
      ApiBaseUrl = iniReader.ReadString("Datav2", "ApiBaseUrl", string.Empty);

      if (StringUtils.IsNullOrEmpty(ApiBaseUrl))
      {
        throw new ApplicationException("ANTS.ini file is missing or ApiBaseUrl is empty");
      }

      // The logger must be assigned before GetUserToken runs on the next lines, because
      // GetUserToken logs the login status code.
      logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
      this.username = username;
      this.password = password;

      userToken = GetUserToken(username, password);
    }

    /// <summary>
    /// GETs photos/api_smime_antscode and returns the "antscode" field, the same JSON field that
    /// SendEPhotoCommand sends back as AntsCode.
    /// </summary>
    public string GenerateEPhotoIdentifier()
    {
      const string uri = "photos/api_smime_antscode";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);
      HttpResponseMessage response = DoAuthenticatedRequest(HttpMethod.Get, requestUri);
      var responseString = response.Content.ReadAsStringAsync().Result;
      var identifierResponse = JsonConvert.DeserializeObject<GenerateEPhotoIdentifierResponse>(responseString);
      return identifierResponse.AntsCode;
    }

    /// <summary>
    /// Makes two requests, user and then licences, because Licenses is marked JsonIgnore and is
    /// never filled from the user response.
    /// </summary>
    public UserInfo GetUserInfo()
    {
      var userInfo = GetUserInfoInternal();
      userInfo.Licenses = GetUserLicenses();

      return userInfo;
    }

    /// <summary>
    /// Makes two requests: one GET for the encryption certificate, repeated on every call, then the
    /// POST of {usage, antscode, smime}. documentType is sent unchanged as usage. Errors from
    /// either request propagate as the exceptions thrown by DoAuthenticatedRequest.
    /// </summary>
    public SendEPhotoResponse SendEPhoto(int documentType, string ePhotoFilePath, string signatureFilePath,
        string ePhotoCode)
    {
      const string uri = "photos/api_smime";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);

      var certificate = GetCertificate();
      // Encoding.Default uses the machine's code page; the resulting bytes go unchanged to the
      // X509Certificate2 constructor in BuildSMimeString.
      byte[] certificateData = Encoding.Default.GetBytes(certificate);

      var smime = BuildSMimeString(ePhotoCode, ePhotoFilePath, signatureFilePath, certificateData);

      var bodyPayload = new SendEPhotoCommand
      {
        Usage = documentType,
        AntsCode = ePhotoCode,
        Smime = smime
      };
      // The explicit JsonProperty names take precedence over the camel-case resolver.
      // NullValueHandling.Ignore omits null fields, so a null ePhotoCode or smime leaves that key
      // out, while the int usage is always sent.
      var jsonBodyPayload = JsonConvert.SerializeObject(bodyPayload,
        new JsonSerializerSettings
        {
          ContractResolver = new CamelCasePropertyNamesContractResolver(),
          NullValueHandling = NullValueHandling.Ignore
        });

      var stringContent = new StringContent(jsonBodyPayload, Encoding.UTF8, "application/json");
      HttpResponseMessage response = DoAuthenticatedRequest(HttpMethod.Post, requestUri, stringContent);
      var responseString = response.Content.ReadAsStringAsync().Result;

      // Ignoring nulls leaves properties at their defaults when the server sends explicit null
      // values.
      return JsonConvert.DeserializeObject<SendEPhotoResponse>(responseString,
        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    }

    /// <summary>
    /// Returns base64 of a complete MIME entity: a zip of the two files, encrypted with AES-256 for
    /// the given certificate. The entries are renamed whatever the source file names are, e.g. code
    /// "abc" gives "abc-photo.jp2" and "abc-signature.jp2". Either file path missing makes AddFile
    /// throw.
    /// </summary>
    private string BuildSMimeString(string ePhotoCode, string ePhotoFilePath, string signatureFilePath,
        byte[] certificateData)
    {
      // wrap photo and signature into a single zip archive
      MemoryStream zipStream = new MemoryStream();
      using (var zip = new ZipFile())
      {
        var zipFileEntry = zip.AddFile(ePhotoFilePath);
        zipFileEntry.FileName = $"{ePhotoCode}-photo.jp2";
        var zipFileEntry2 = zip.AddFile(signatureFilePath);
        zipFileEntry2.FileName = $"{ePhotoCode}-signature.jp2";
        zip.Save(zipStream);
      }

      // Rewinds the stream after Save; otherwise MimeContent would start reading at the end and
      // the payload part would be empty.
      zipStream.Position = 0;

      // message
      MimeMessage message = new MimeMessage();
      // Removes these headers from the outer message, so that WriteTo emits the remaining message
      // headers followed by the encrypted part's own headers and content.
      message.Headers.Remove(HeaderId.ContentType);
      message.Headers.Remove(HeaderId.MimeVersion);
      message.Headers.Remove(HeaderId.ContentDisposition);

      // payload : archive
      var payloadBody = new MimePart("application/octet-stream")
      {
        ContentTransferEncoding = ContentEncoding.Binary,
        Content = new MimeContent(zipStream, ContentEncoding.Default)
      };
      message.Body = payloadBody;

      // The same certificate is the only recipient, and AES-256 is the only algorithm allowed for
      // its content key.
      var certificate = new X509Certificate2(certificateData);
      var recipient = new CmsRecipient(certificate)
      {
        EncryptionAlgorithms = new MimeKit.Cryptography.EncryptionAlgorithm[] { MimeKit.Cryptography.EncryptionAlgorithm.Aes256 }
      };
      var recipients = new CmsRecipientCollection();
      recipients.Add(recipient);

      // The temporary context is an in-memory store that exists only for this encryption. The
      // certificate is imported in its BouncyCastle form, which the MimeKit context works with,
      // and the context is disposed as soon as Encrypt returns.
      using (var ctx = new TemporarySecureMimeContext())
      {
        ctx.Import(DotNetUtilities.FromX509Certificate(certificate));
        // Replaces the octet-stream body with an application/pkcs7-mime envelope that wraps it.
        message.Body = ApplicationPkcs7Mime.Encrypt(ctx, recipients, message.Body);
      }

      byte[] arr;
      using (var stream = new MemoryStream())
      {
        message.WriteTo(stream);
        arr = stream.ToArray();
      }

      // The whole serialized message, headers included, becomes the smime string in the JSON body.
      return Convert.ToBase64String(arr);
    }

    /// <summary>
    /// Central request path for every call after login. It logs the request, including the full
    /// body; for SendEPhoto that body contains the whole base64 S/MIME string. It sends the request
    /// with both auth headers and logs the status and body. A 404 becomes "User licence expired",
    /// another failure with a body becomes ApplicationException carrying that raw body, and a
    /// failure with an empty body rethrows the HttpRequestException. Every exception is logged and
    /// rethrown.
    /// </summary>
    private HttpResponseMessage DoAuthenticatedRequest(
        HttpMethod method,
        string requestUri,
        HttpContent requestContent = null)
    {
      LogParams logParams = LogParams.Add("HttpMethod", method)
                                .And("RequestUri", requestUri);

      // The body is read here before sending, so only content that can be read more than once,
      // such as the StringContent passed by SendEPhoto, should come through this path.
      if (requestContent != null)
        logParams.And("RequestBody", requestContent.ReadAsStringAsync().Result);

      logger.Info("DoAuthenticatedRequest", logParams);

      string responseString = string.Empty;

      try
      {
        var handler = new HttpClientHandler();
        using (var httpClient = new HttpClient(handler))
        {
          // A new HttpClient is created per call, so both headers are added each time.
          // TryAddWithoutValidation skips header format checks on the token values.
          httpClient.DefaultRequestHeaders.TryAddWithoutValidation(ApiAuthTokenHeaderName, ApiAuthTokenHeaderValue);
          httpClient.DefaultRequestHeaders.TryAddWithoutValidation(UserAuthTokenHeaderName, userToken);

          var request = new HttpRequestMessage(method, new Uri(requestUri));
          request.Content = requestContent;

          //	SendAsync() returns a Task. Task.Wait() is a method that will block the code until the Task is complete.
          //  See https://stackoverflow.com/questions/8609298/net-httpclient-timeout
          var response = httpClient.SendAsync(request).Result;
          // SendAsync buffers the full response body by default. That is why callers can read
          // Content again after this client has been disposed.
          responseString = response.Content.ReadAsStringAsync().Result;

          logger.Info("DoAuthenticatedRequest Response",
              LogParams.Add("StatusCode", response.StatusCode).And("ResponseString", responseString));

          // Checked before EnsureSuccessStatusCode because this response has an empty body and
          // would otherwise surface only as a generic HttpRequestException.
          if (response.StatusCode == HttpStatusCode.NotFound)
          {
            // Specific behavior: the API service returns a 404 status with an empty response and no error message
            //  when user licence is expired.
            throw new ApplicationException("User licence expired");
          }

          try
          {
            response.EnsureSuccessStatusCode();
          }
          catch
          {
            // Specific behavior: the API service actually returns JSON errors as string content.
            if (StringUtils.HasContent(responseString))
              throw new ApplicationException(responseString);

            throw;
          }

          return response;
        }
      }
      catch (Exception ex)
      {
        // responseString is still empty when the failure happened before a response was read, for
        // example a connection error.
        logger.Error("DoAuthenticatedRequest", LogParams.Add("ResponseString", responseString), ex);
        throw;
      }
    }

    /// <summary>
    /// Reads the whole file into memory and returns it as base64.
    /// </summary>
    private string GetBase64StringForImage(string imgPath)
    {
      var imageBytes = File.ReadAllBytes(imgPath);
      return Convert.ToBase64String(imageBytes);
    }

    /// <summary>
    /// GETs security/rsa_cert and returns its "rsaCert" string. SendEPhoto converts that string to
    /// bytes and BuildSMimeString turns them into the encryption certificate.
    /// </summary>
    private string GetCertificate()
    {
      // Note that API server returns a HTTP Status 404 when user licence is expired.
      const string uri = "security/rsa_cert";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);
      HttpResponseMessage response = DoAuthenticatedRequest(HttpMethod.Get, requestUri);
      var responseString = response.Content.ReadAsStringAsync().Result;
      var certificateResponse = JsonConvert.DeserializeObject<GetCertificateResponse>(responseString);

      return certificateResponse.RsaCert;
    }

    /// <summary>
    /// Returns the user without licences; GetUserInfo fills Licenses afterwards.
    /// </summary>
    private UserInfo GetUserInfoInternal()
    {
      const string uri = "user";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);
      HttpResponseMessage response = DoAuthenticatedRequest(HttpMethod.Get, requestUri);
      var responseString = response.Content.ReadAsStringAsync().Result;

      return JsonConvert
          .DeserializeObject<UserInfo>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });
    }

    /// <summary>
    /// The licences endpoint returns a JSON array, deserialized with the same date format as the
    /// user.
    /// </summary>
    private IEnumerable<License> GetUserLicenses()
    {
      const string uri = "licences";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);
      HttpResponseMessage response = DoAuthenticatedRequest(HttpMethod.Get, requestUri);
      var responseString = response.Content.ReadAsStringAsync().Result;

      return JsonConvert
          .DeserializeObject<IEnumerable<License>>(responseString, new IsoDateTimeConverter { DateTimeFormat = DefaultDateTimeFormat });
    }

    /// <summary>
    /// Cannot use DoAuthenticatedRequest because no user token exists yet, so it builds its own
    /// client with only the API token header. The request has no URI, so it is posted to
    /// BaseAddress, which holds the full login URL. Only the status code is logged.
    /// </summary>
    private string GetUserToken(string username, string password)
    {
      const string uri = "security/login";
      var requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);

      var handler = new HttpClientHandler();
      using (var httpClient = new HttpClient(handler))
      {
        httpClient.BaseAddress = new Uri(requestUri);
        httpClient.DefaultRequestHeaders.TryAddWithoutValidation(ApiAuthTokenHeaderName, ApiAuthTokenHeaderValue);

        var bodyPayload = new LoginCommand
        {
          Login = username,
          Password = password
        };

        var jsonBodyPayload = JsonConvert.SerializeObject(bodyPayload,
          new JsonSerializerSettings
          {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
          });

        var httpContent = new StringContent(jsonBodyPayload, Encoding.UTF8, "application/json");

        var request = new HttpRequestMessage { Method = HttpMethod.Post, Content = httpContent };
        var response = httpClient.SendAsync(request).Result;
        var responseString = response.Content.ReadAsStringAsync().Result;

        logger.Info("GetUserToken Response", LogParams.Add("StatusCode", response.StatusCode));

        // The body is parsed before the status is checked, so a non-JSON body throws a JSON parse
        // exception, whether the status is success or failure.
        var jObject = JObject.Parse(responseString);

        if (!response.IsSuccessStatusCode)
        {
          // Known server messages map to fixed keys, compared in lower case. For example, "User
          // jdoe not found" becomes "user jdoe not found", which starts with "user" and ends with
          // "not found", so it maps to S_ANTS_UserNotFound. Any other message is thrown unchanged.
          var message = jObject["message"].ToString();
          var smessage = message.ToLowerInvariant();
          if (smessage.StartsWith("user") && smessage.EndsWith("not found"))
            message = "S_ANTS_UserNotFound";
          else if (smessage.Contains("don't have right to use"))
            message = "S_ANTS_AccountPermissionError";
          else if (smessage.Contains("username or password not valid"))
            message = "S_ANTS_UserNameOrPasswordAreNotValid";

          throw new ApplicationException(message);
        }

        // On success the token is the "userToken" field of the response.
        return jObject["userToken"].ToString();
      }
    }

    /// <summary>
    /// The response DTOs map JSON keys by explicit JsonProperty names, so renaming a C# property
    /// does not change the key it maps to.
    /// </summary>
    public class GenerateEPhotoIdentifierResponse
    {
      [JsonProperty(PropertyName = "antscode")]
      public string AntsCode { get; set; }
    }

    public class GetCertificateResponse
    {
      [JsonProperty(PropertyName = "rsaCert")]
      public string RsaCert { get; set; }
    }

    /// <summary>
    /// One element of the licences array; the nullable dates are read with DefaultDateTimeFormat.
    /// </summary>
    public class License
    {
      [JsonProperty(PropertyName = "activationDate")]
      public DateTime? ActivationDate { get; set; }

      [JsonProperty(PropertyName = "credit")]
      public int Credit { get; set; }

      [JsonProperty(PropertyName = "creditLeft")]
      public int CreditLeft { get; set; }

      /// <summary>
      /// Indicates whether this license is used by the user. Can be used to display a list of available licenses,
      /// and highlight the one currently in use.
      /// </summary>
      [JsonProperty(PropertyName = "current")]
      public bool Current { get; set; }

      [JsonProperty(PropertyName = "expirationDate")]
      public DateTime? ExpirationDate { get; set; }

      [JsonProperty(PropertyName = "expired")]
      public bool Expired { get; set; }

      [JsonProperty(PropertyName = "expireSoon")]
      public bool ExpireSoon { get; set; }

      [JsonProperty(PropertyName = "id")]
      public int Id { get; set; }

      [JsonProperty(PropertyName = "key")]
      public string Key { get; set; }

      [JsonProperty(PropertyName = "monthsDuration")]
      public int MonthsDuration { get; set; }

      [JsonProperty(PropertyName = "name")]
      public string Name { get; set; }

      [JsonProperty(PropertyName = "packId")]
      public int PackId { get; set; }

      [JsonProperty(PropertyName = "partnerId")]
      public int PartnerId { get; set; }

      [JsonProperty(PropertyName = "renewable")]
      public bool Renewable { get; set; }

      [JsonProperty(PropertyName = "title")]
      public string Title { get; set; }

      [JsonProperty(PropertyName = "unlimitedCredit")]
      public bool UnlimitedCredit { get; set; }

      [JsonProperty(PropertyName = "unlimitedDuration")]
      public bool UnlimitedDuration { get; set; }

      /// <summary>
      /// Indicates that the licence is ready to be used
      /// - not expired and with available credit
      /// - or with unlimited credit and date
      /// In most cases, should be the same value as the Current attribute.
      /// </summary>
      [JsonProperty(PropertyName = "usable")]
      public bool Usable { get; set; }
    }

    /// <summary>
    /// Posted by GetUserToken as {"login", "password"}.
    /// </summary>
    public class LoginCommand
    {
      [JsonProperty(PropertyName = "login")]
      public string Login { get; set; }

      [JsonProperty(PropertyName = "password")]
      public string Password { get; set; }
    }

    public class SendEPhotoCommand
    {
      /// <summary>
      /// code unique fourni par l’api en utilisant l’api d’envoi de code.
      ///Exemple : id_photos_2016_11_16_13_53_33_BMbBOX
      /// </summary>
      [JsonProperty(PropertyName = "antscode")]
      public string AntsCode { get; set; }

      [JsonProperty(PropertyName = "smime")]
      public string Smime { get; set; }

      /// <summary>
      /// 1 pour les permis - 2 pour les cartes d’identité
      /// </summary>
      [JsonProperty(PropertyName = "usage")]
      public int Usage { get; set; }
    }

    /// <summary>
    /// Deserialized without IsoDateTimeConverter, so Date is parsed by Json.NET's default date
    /// handling rather than DefaultDateTimeFormat.
    /// </summary>
    public class SendEPhotoResponse
    {
      [JsonProperty(PropertyName = "antscode")]
      public string AntsCode { get; set; }

      [JsonProperty(PropertyName = "buildTime")]
      public string BuildTime { get; set; }

      [JsonProperty(PropertyName = "canDelete")]
      public bool CanDelete { get; set; }

      [JsonProperty(PropertyName = "compositionId")]
      public int CompositionId { get; set; }

      [JsonProperty(PropertyName = "date")]
      public DateTime Date { get; set; }

      [JsonProperty(PropertyName = "id")]
      public int Id { get; set; }

      [JsonProperty(PropertyName = "name")]
      public string Name { get; set; }

      [JsonProperty(PropertyName = "photoUrl")]
      public string PhotoUrl { get; set; }

      [JsonProperty(PropertyName = "photoUrlBase64")]
      public string PhotoUrlBase64 { get; set; }

      [JsonProperty(PropertyName = "plancheUrl")]
      public string PlancheUrl { get; set; }

      [JsonProperty(PropertyName = "plancheUrlBase64")]
      public string PlancheUrlBase64 { get; set; }

      [JsonProperty(PropertyName = "price")]
      public int Price { get; set; }

      [JsonProperty(PropertyName = "send")]
      public bool Send { get; set; }

      [JsonProperty(PropertyName = "sendTime")]
      public string SendTime { get; set; }

      [JsonProperty(PropertyName = "signatureUrl")]
      public string SignatureUrl { get; set; }

      [JsonProperty(PropertyName = "signatureUrlBase64")]
      public string SignatureUrlBase64 { get; set; }

      [JsonProperty(PropertyName = "thumbnailUrl")]
      public string ThumbnailUrl { get; set; }

      [JsonProperty(PropertyName = "thumbnailUrlBase64")]
      public string ThumbnailUrlBase64 { get; set; }

      [JsonProperty(PropertyName = "validate")]
      public bool Validate { get; set; }
    }

    /// <summary>
    /// Licenses is excluded from JSON and is set by GetUserInfo from the separate licences request.
    /// </summary>
    public class UserInfo
    {
      [JsonProperty(PropertyName = "address")]
      public string Address { get; set; }

      [JsonProperty(PropertyName = "city")]
      public string City { get; set; }

      [JsonProperty(PropertyName = "email")]
      public string Email { get; set; }

      [JsonProperty(PropertyName = "firstname")]
      public string FirstName { get; set; }

      [JsonProperty(PropertyName = "hasFingerPrint")]
      public bool HasFingerPrint { get; set; }

      [JsonProperty(PropertyName = "id")]
      public int Id { get; set; }

      [JsonProperty(PropertyName = "lastname")]
      public string LastName { get; set; }

      [JsonIgnore]
      public IEnumerable<License> Licenses { get; set; }

      [JsonProperty(PropertyName = "login")]
      public string Login { get; set; }

      [JsonProperty(PropertyName = "logoBase64")]
      public string LogoBase64 { get; set; }

      [JsonProperty(PropertyName = "logoUrl")]
      public string LogoUrl { get; set; }

      [JsonProperty(PropertyName = "phone")]
      public string Phone { get; set; }

      [JsonProperty(PropertyName = "postalCode")]
      public string PostalCode { get; set; }

      [JsonProperty(PropertyName = "roles")]
      public IEnumerable<string> Roles { get; set; }

      [JsonProperty(PropertyName = "siren")]
      public string Siren { get; set; }
    }
  }

  /// <summary>
  /// Calls transfer-session endpoints under "{ApiBaseUrl}/api/transferSessions/". ApiBaseUrl is a
  /// mutable static, so changing it affects every instance and GetUrlBySessionCode.
  /// </summary>
  public class DiLandOnlineFileTransferClient
  {
    public static string ApiBaseUrl = "https://transfertest.example";

    /// <summary>
    /// Only formats a string without any request; note that it omits the api/transferSessions path,
    /// e.g. code "X7" gives "{ApiBaseUrl}/X7".
    /// </summary>
    public static string GetUrlBySessionCode(string sessionCode)
    {
      return string.Format("{0}/{1}", ApiBaseUrl, sessionCode);
    }

    /// <summary>
    /// For example, session "g1" and file "a.jpg" send DELETE
    /// {ApiBaseUrl}/api/transferSessions/g1/files/a.jpg. The file name is inserted without
    /// escaping.
    /// </summary>
    public JObject DeleteRemoteFile(string sessionGuid, string fileName)
    {
      return Delete<JObject>(string.Format("{0}/files/{1}", sessionGuid, fileName));
    }

    public JObject EndSession(string sessionGuid)
    {
      return Delete<JObject>(string.Format("{0}/end", sessionGuid));
    }

    public JObject GetInfo(string sessionGuid)
    {
      return Get<JObject>(string.Format("{0}/getInfo", sessionGuid));
    }

    public JObject GetSessionFiles(string sessionGuid)
    {
      return Get<JObject>(string.Format("{0}/files", sessionGuid));
    }

    public JObject ResetSession(string sessionGuid)
    {
      return Put<JObject>(string.Format("{0}/reset", sessionGuid));
    }

    /// <summary>
    /// The only call here that sends a body; the other calls send the session id in the path and no
    /// content.
    /// </summary>
    public JObject StartSession(StartSessionCommand data)
    {
      return Post<JObject>("start", data);
    }

    private TResult Delete<TResult>(string commandName)
    {
      return PerformRequest<TResult>(HttpMethod.Delete, commandName);
    }

    /// <summary>
    /// Unlike DoAuthenticatedRequest, it checks no status code, so an error response is returned
    /// as-is and its body is deserialized as TResult by PerformRequest. Reading the content here
    /// buffers it before returning.
    /// </summary>
    private HttpResponseMessage DoRequest(
        HttpMethod method,
        string requestUri,
        HttpContent requestContent = null)
    {
      var handler = new HttpClientHandler();
      var httpClient = new HttpClient(handler)
      {
        Timeout = TimeSpan.FromMilliseconds(50000000)
      };

      var request = new HttpRequestMessage(method, new Uri(requestUri))
      {
        Content = requestContent
      };

      //	SendAsync() returns a Task. Task.Wait() is a method that will block the code until the Task is complete.
      //  See https://stackoverflow.com/questions/8609298/net-httpclient-timeout
      var response = httpClient.SendAsync(request).Result;
      _ = response.Content.ReadAsStringAsync().Result;

      return response;
    }

    private TResult Get<TResult>(string commandName)
    {
      return PerformRequest<TResult>(HttpMethod.Get, commandName);
    }

    /// <summary>
    /// Routes every public call. If inputData is already HttpContent it is sent unchanged; any
    /// other object is serialized with default Newtonsoft settings, and null sends no body. The
    /// reply is deserialized into TResult, and unknown members are ignored.
    /// </summary>
    private TResult PerformRequest<TResult>(HttpMethod method, string commandName, object inputData = null)
    {
      string uri = "api/transferSessions/" + commandName;
      string requestUri = string.Format("{0}/{1}", ApiBaseUrl, uri);

      // Add potential inputData to the request content.
      HttpContent content = inputData as HttpContent;
      if (content == null && inputData != null)
      {
        // Default settings keep C# property names, e.g. StartSessionCommand produces keys such as
        // "KioskId" and "MaxSize".
        string payload = JsonConvert.SerializeObject(inputData);
        content = new StringContent(payload, Encoding.UTF8, "application/json");
      }

      HttpResponseMessage response = DoRequest(method, requestUri, content);
      var responseString = response.Content.ReadAsStringAsync().Result;
      return JsonConvert.DeserializeObject<TResult>(responseString,
        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });
    }

    private TResult Post<TResult>(string commandName, object inputData = null)
    {
      return PerformRequest<TResult>(HttpMethod.Post, commandName, inputData);
    }

    private TResult Put<TResult>(string commandName, object inputData = null)
    {
      return PerformRequest<TResult>(HttpMethod.Put, commandName, inputData);
    }

    /// <summary>
    /// Has no JsonProperty attributes, so its JSON keys are exactly these property names.
    /// </summary>
    public class StartSessionCommand
    {
      public string EncryptionIV { get; set; }
      public string EncryptionKey { get; set; }
      public string InputType { get; set; }

      public string KioskId { get; set; }
      public int MaxSize { get; set; }
      public string Mode { get; set; }
      public int OrderMaxNumberOfFiles { get; set; }
    }
  }
}
