using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Mentalis.Files;

namespace ValnoRa.Base.Libraries
{
  /// <summary>
  /// Client of the first ANTS e-photo API, at the ApiBaseUrl of the [Data] section of ANTS.ini beside the
  /// program: it logs in (security/login), reads the user and its licences (user, licences) and sends a
  /// photo with its signature (photos, as base64 JSON).
  /// </summary>
  public class ANTSApiClient
  {
    private readonly string apiBaseUrl;
    private readonly string userToken;

    public ANTSApiClient(string username, string password)
    {
      var iniReader = new IniReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ANTS.ini"));
      apiBaseUrl = iniReader.ReadString("Data", "ApiBaseUrl", string.Empty);
      if (StringUtils.IsNullOrEmpty(apiBaseUrl))
      {
        throw new ApplicationException("ANTS.ini file is missing or ApiBaseUrl is empty");
      }
      userToken = Post<JObject>("security/login", new { login = username, password = password })["userToken"].ToString();
    }

    public UserInfo GetUserInfo()
    {
      var userInfo = Send<UserInfo>(HttpMethod.Get, "user", null);
      userInfo.Licenses = Send<List<License>>(HttpMethod.Get, "licences", null);
      return userInfo;
    }

    public SendEPhotoResponse SendEPhoto(string ePhotoFilePath, string signatureFilePath)
    {
      return Post<SendEPhotoResponse>("photos", new
      {
        photo = Convert.ToBase64String(File.ReadAllBytes(ePhotoFilePath)),
        signature = Convert.ToBase64String(File.ReadAllBytes(signatureFilePath))
      });
    }

    private T Post<T>(string uri, object body)
    {
      return Send<T>(HttpMethod.Post, uri, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
    }

    private T Send<T>(HttpMethod method, string uri, HttpContent content)
    {
      using (var httpClient = new HttpClient())
      {
        var request = new HttpRequestMessage(method, new Uri(string.Format("{0}/{1}", apiBaseUrl, uri))) { Content = content };
        if (userToken != null)
        {
          request.Headers.TryAddWithoutValidation("USER-AUTH-TOKEN", userToken);
        }
        var response = httpClient.SendAsync(request).Result;
        var responseString = response.Content.ReadAsStringAsync().Result;
        if (!response.IsSuccessStatusCode)
        {
          // The service answers its errors as text.
          throw new ApplicationException(StringUtils.HasContent(responseString) ? responseString : response.StatusCode.ToString());
        }
        return JsonConvert.DeserializeObject<T>(responseString);
      }
    }

    public class License
    {
      [JsonProperty("creditLeft")]
      public int CreditLeft { get; set; }

      [JsonProperty("unlimitedCredit")]
      public bool CreditUnlimited { get; set; }

      [JsonProperty("dateEnd")]
      public DateTime DateEnd { get; set; }

      [JsonProperty("dateStart")]
      public DateTime DateStart { get; set; }

      [JsonProperty("unlimitedDuration")]
      public bool DateUnlimited { get; set; }

      [JsonProperty("current")]
      public bool IsCurrent { get; set; }
    }

    public class SendEPhotoResponse
    {
      [JsonProperty("ephotoCode")]
      public string EPhotoCode { get; set; }
    }

    public class UserInfo
    {
      [JsonProperty("login")]
      public string Login { get; set; }

      [JsonIgnore]
      public IEnumerable<License> Licenses { get; set; }

      [JsonProperty("photoAntsCounter")]
      public int PhotoAntsCounter { get; set; }
    }
  }
}
