namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
  /// <summary>
  /// Immutable set of credentials sent with every request to the ordering service.
  /// </summary>
  public class SolnovexStoreId
  {
    #region Constructors (1)

    /// <summary>
    /// Values are stored as given; nothing here checks them for null or empty.
    /// </summary>
    public SolnovexStoreId(int storeId, string storeDownloaderKey,string token,string mac, string softwareLicense)
    {
      StoreId = storeId;
      StoreDownloaderKey = storeDownloaderKey;
      Token = token;
      Mac = mac;
      SoftwareLicense = softwareLicense;
    }

    #endregion Constructors

    #region Properties (5)

    /// <summary>
    /// Mac Address
    /// </summary>
    public string Mac { get; private set; }
  
        /// <summary>
        /// Licence number
        /// </summary>
    public string SoftwareLicense { get; private set; }
   
        /// <summary>
        /// Store security key
        /// </summary>
    public string StoreDownloaderKey { get; private set; }
 
        /// <summary>
        /// Solnovex Store ID
        /// </summary>
    public int StoreId { get; private set; }

        /// <summary>
        /// Device token
        /// </summary>
    public string Token { get; private set; }

    #endregion Properties
 
  }
}
