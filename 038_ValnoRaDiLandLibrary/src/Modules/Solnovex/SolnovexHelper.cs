/*
 * Static client for the order service's HTTP API. The static constructor sets snake_case request
 * serialization, the base URL and two API tokens, and overrides them from an XML descriptor beside
 * the executable. Every request goes through Get or Post, which add both tokens as headers and
 * return the response body as a string. Public calls build a query URL or a request model from the
 * store credentials, send it and map the reply into a response model. The model-returning calls
 * catch exceptions, log any WebException response through ManageWebExcpetion, and return a model
 * with HasError and Exception set instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;


namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
  public static class SolnovexHelper
  {
    #region Static fields

    /// <summary>
    /// Used only when serializing request models, so that for example StoreDownloaderKey is sent as
    /// store_downloader_key. Responses are deserialized with Json.NET defaults.
    /// </summary>
    private static readonly JsonSerializerSettings DefaultJsonSerializer;
    private static string BaseUrl;
    private static Logger logger;
    private static string XApiToken;
    private static string XUserToken;

    #endregion

    #region Ctor

    /// <summary>
    /// Built-in defaults are set first and then overridden by non-empty attributes in Solnovex.xml
    /// beside the executable.
    /// </summary>
    static SolnovexHelper()
    {
      DefaultJsonSerializer = new JsonSerializerSettings()
                                {
                                  ContractResolver = new DefaultContractResolver()
                                                       {
                                                         NamingStrategy = new SnakeCaseNamingStrategy()
                                                       }
                                };

      BaseUrl = "https://api.solnovex.eu";
      XApiToken = "<X_API_TOKEN>";
      XUserToken = "<X_USER_TOKEN>";
      // The descriptor must exist and be valid XML, or XElement.Load throws. An exception in a
      // static constructor makes every later use of this class fail with
      // TypeInitializationException.
      var descriptor = GetDescriptor();
      BaseUrl = StringUtils.OrDefault(descriptor.GetAttributeValueOrDefault("BaseUrl", string.Empty), BaseUrl);
      XApiToken = StringUtils.OrDefault(descriptor.GetAttributeValueOrDefault("XApiToken", string.Empty), XApiToken);
      XUserToken = StringUtils.OrDefault(descriptor.GetAttributeValueOrDefault("XUserToken", string.Empty), XUserToken);
      logger = LogManager.GetLogger(typeof(SolnovexHelper));
    }

    #endregion

    #region Public methods


    /// <summary>
    /// Reads the "paid" field from the order JSON. Any exception, from the request or the parsing,
    /// yields false, so a failed lookup looks the same as an unpaid order.
    /// </summary>
    public static bool GetOrderPaid(int orderId,int storeId, string storeDownloaderKey, string token, string mac, string softwareLicense)
    {
      var result = new JObject();
      try
      {
        var uri = string.Format("{0}/orders/getOrder?orderID={1}&store_id={2}&store_downloader_key={3}&token={4}&mac={5}&software_license={6}", BaseUrl,orderId, storeId, storeDownloaderKey, token, mac, softwareLicense);
        var webresult = Get(uri);
         result = JObject.Parse(webresult);
        var paid = result.Value<bool>("paid");
        return paid;
      }
      catch (Exception)
      {
        return false;
      }
    }


    /// <summary>
    /// Posts the store credentials and deserializes the reply. On failure the returned model is the
    /// freshly constructed one with only HasError and Exception set.
    /// </summary>
    public static StoreCheckResponseModel CheckStore(int storeId,string storeDownloaderKey,string token,string mac,string softwareLicense)
    {
      var result = new StoreCheckResponseModel();
      
      try
      {

        var uri = string.Format("{0}/orderdownloader/checkStore", BaseUrl);

        var model = new StoreCheckRequestModel()
                      {
                        StoreID = storeId,
                        Mac = mac,
                        SoftwareLicense = softwareLicense,
                        StoreDownloaderKey = storeDownloaderKey,
                        Token = token
                      };
        var json = JsonConvert.SerializeObject(model, Formatting.Indented, DefaultJsonSerializer);
        var str=Post(uri, json);
        result = JsonConvert.DeserializeObject<StoreCheckResponseModel>(str);
      }
      catch (Exception e)
      {
        logger.Error(e);
        if (e is WebException)
          ManageWebExcpetion(e as WebException);
        result.HasError =true;
        result.Exception= e;
      }
      return result;
    }

    /// <summary>
    /// Credentials travel in the query string of a GET request, and this call sends no mac or
    /// license.
    /// </summary>
    public static StoreCheckTokenConnectionResponseModel CheckTokenConnection(int storeId, string storeDownloaderKey, string token)
    {
      var result = new StoreCheckTokenConnectionResponseModel();
      
      try
      {

        var uri = string.Format("{0}/stores/checkTokenConnection?store_id={1}&store_downloader_key={2}&token={3}", BaseUrl,storeId,storeDownloaderKey,token);
        
         var str=Get(uri);
         // Only a body that is exactly "true" counts as accepted. Any other body, including one
         // with different casing or surrounding whitespace, is a rejection and also sets HasError.
         result.Accepted = str == "true";
         result.HasError = !result.Accepted;
        
      }
      catch (Exception e)
      {
        logger.Error(e);
        if (e is WebException)
          ManageWebExcpetion(e as WebException);
        result.HasError = true;
        result.Exception = e;
      }
      return result;
    }

    /// <summary>
    /// The path is resolved against the application base directory, not the current working
    /// directory, and the file is read again on every call.
    /// </summary>
    public static XElement GetDescriptor()
    {
      var descriptorFullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Solnovex.xml");
      return XElement.Load(descriptorFullName);
    }

    /// <summary>
    /// Same request shape as CheckStore but sent to the orders endpoint. The caller iterates the
    /// Orders of the result.
    /// </summary>
    public static OrdersResponseModel GetStoreOrders(int storeId, string storeDownloaderKey, string token, string mac, string softwareLicense)
    {
      var result = new OrdersResponseModel();

      try
      {

        var uri = string.Format("{0}/orderdownloader/ordersForStore", BaseUrl);

        var model = new GetOrdersRequestModel()
        {
          StoreID = storeId,
          Mac = mac,
          SoftwareLicense = softwareLicense,
          StoreDownloaderKey = storeDownloaderKey,
          Token = token
        };

        var json = JsonConvert.SerializeObject(model, Formatting.Indented, DefaultJsonSerializer);
        var str = Post(uri, json);
        result = JsonConvert.DeserializeObject<OrdersResponseModel>(str);

      }
      catch (Exception e)
      {
        logger.Error(e);
        if (e is WebException)
          ManageWebExcpetion(e as WebException);
        result.HasError = true;
        result.Exception = e;
      }
      return result;
    }

    /// <summary>
    /// Uses the batch endpoint with a list holding a single order. The order ID is sent as a string
    /// and the status as the enum's integer value, with an optional reason.
    /// </summary>
    public static OrderStatusResponseModel UpdateOrderStatus(int storeId, string storeDownloaderKey, string token, string mac, string softwareLicense, int orderId,MobileOrderStatus status,string errorReason=null)
    {
      var result = new OrderStatusResponseModel();

      try
      {

        var uri = string.Format("{0}/orderdownloader/batchUpdateOrderStatus", BaseUrl);

        var model = new OrderStatusRequestModel()
        {
          StoreID = storeId,
          Mac = mac,
          SoftwareLicense = softwareLicense,
          StoreDownloaderKey = storeDownloaderKey,
          Token = token,
          Orders = new List<OrderStatusOrderModel> { new OrderStatusOrderModel() 
          { 
            OrderID = orderId.ToString(), 
            Status = (int)status,
            Reason=errorReason
          } }
         
        };

        var json = JsonConvert.SerializeObject(model, Formatting.Indented, DefaultJsonSerializer);
        var str = Post(uri, json);
        result = JsonConvert.DeserializeObject<OrderStatusResponseModel>(str);

      }
      catch (Exception e)
      {
        logger.Error(e);
        if (e is WebException)
          ManageWebExcpetion(e as WebException);
        result.HasError = true;
        result.Exception = e;
      }
      return result;
    }

    /// <summary>
    /// Accepts the reply the same way as CheckTokenConnection, but posts a model that also carries
    /// mac, license and an optional software name. Errors here are not written to the error log.
    /// </summary>
    public static StoreValidTokenConnectionResponseModel ValidTokenConnection(int storeId, string storeDownloaderKey, string token, string mac, string softwareLicense, string softwareName=null)
    {
      var result = new StoreValidTokenConnectionResponseModel();

      try
      {

        var uri = string.Format("{0}/stores/validTokenConnection", BaseUrl);
        
        var model = new StoreValidTokenConnectionRequestModel()
                      {
                        StoreDownloaderKey = storeDownloaderKey,
                        StoreID = storeId,
                        Token = token,
                        Mac = mac,
                        SoftwareLicense = softwareLicense,
                        SoftwareName = softwareName
                      };
        var json = JsonConvert.SerializeObject(model, Formatting.Indented, DefaultJsonSerializer);
        var str = Post(uri, json);
        result.Accepted= str == "true";
        result.HasError = !result.Accepted;
        

      }
      catch (Exception e)
      {
        if (e is WebException)
          ManageWebExcpetion(e as WebException);
        result.HasError = true;
        result.Exception = e;
      }
      
      return result;
    }

    #endregion

    #region Private methods

    private static string Get(string url)
    {
      var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
      httpWebRequest.Method = "GET";

      httpWebRequest.Headers.Add("X-API-Token", XApiToken);
      httpWebRequest.Headers.Add("X-User-Token", XUserToken);

      // GetResponse throws WebException for non-success HTTP status codes. The public callers
      // catch it and pass it to ManageWebExcpetion.
      var response = (HttpWebResponse)httpWebRequest.GetResponse();

      using (var streamReader = new StreamReader(response.GetResponseStream()))
      {
        
        string result = streamReader.ReadToEnd();
        return result;
      }
      
    }

    /// <summary>
    /// Logs the HTTP status code and the error response body at Info level. Exceptions without a
    /// response, such as connection failures, log nothing here.
    /// </summary>
    private static void ManageWebExcpetion(WebException exception)
    {
      if (exception.Response == null)
        return;
      using (var response = exception.Response)
      {
        var httpResponse = response as HttpWebResponse;
        if (httpResponse != null)
          logger.Info("Error code: {0}",httpResponse.StatusCode);
        using (Stream data = response.GetResponseStream())
        using (var reader = new StreamReader(data))
        {
          var text = reader.ReadToEnd();
          logger.Info(text);
        }
      }
    }

    private static string Post(string url, string data)
    {
      var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
      httpWebRequest.ContentType = "application/json";
      httpWebRequest.Method = "POST";

      httpWebRequest.Headers.Add("X-API-Token", XApiToken);
      httpWebRequest.Headers.Add("X-User-Token", XUserToken);

      // The body has to be written and the request stream closed before GetResponse, which
      // completes the request and waits for the reply.
      using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
      {
        streamWriter.Write(data);
        streamWriter.Flush();
        streamWriter.Close();

        // As in Get, a non-success status throws WebException and the caller handles it.
        var response = (HttpWebResponse)httpWebRequest.GetResponse();
        
        using (var streamReader = new StreamReader(response.GetResponseStream()))
        {

          string result = streamReader.ReadToEnd();
          return result;
        }
      }
    }

    #endregion
  }
}
