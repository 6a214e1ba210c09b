/*
 * Downloads a store's pending orders from the remote order service into one local folder per
 * order. OnExecute first validates the store through SolnovexHelper.CheckStore and then fetches
 * the order list. For each order, DownloadOrder writes the order as JSON plus its images into a
 * ".TMP" folder and renames it to ".solnovex", and the order is then reported as Downloaded. An
 * exception in one order is logged and the loop moves on to the next.
 */
using System;
using System.Globalization;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
  public class DownloadOrdersFromSolnovexJob : Job
  {
    #region Fields (2)

    private readonly DirectoryInfoEx destinationDirectory;
    private readonly SolnovexStoreId storeId;

    #endregion Fields

    #region Constructors (1)

    public DownloadOrdersFromSolnovexJob(SolnovexStoreId storeId, string destinationDirectoryFullPath)
    {
      this.storeId = storeId;
      destinationDirectory = new DirectoryInfoEx(destinationDirectoryFullPath, true);
    }

    #endregion Constructors

    #region Methods (2)

    // Protected Methods (1)

    protected override void OnExecute()
    {

      var storeResp = SolnovexHelper.CheckStore( storeId.StoreId, storeId.StoreDownloaderKey, storeId.Token,storeId.Mac,storeId.SoftwareLicense);
      // A rejected store aborts the whole run with an exception, before any order is fetched.
      if (storeResp.Accepted)
      {
        var storeOrders = SolnovexHelper.GetStoreOrders(storeId.StoreId, storeId.StoreDownloaderKey, storeId.Token, storeId.Mac, storeId.SoftwareLicense);
        foreach (var order in storeOrders.Orders)
        {
          try
          {
            DownloadOrder(order);
            // Reached only when DownloadOrder returns. An order skipped because its finished
            // folder already exists is marked Downloaded again, while an order whose download
            // threw is not marked at all.
            SolnovexHelper.UpdateOrderStatus(storeId.StoreId, storeId.StoreDownloaderKey, storeId.Token, storeId.Mac, storeId.SoftwareLicense,
              order.OrderID, MobileOrderStatus.Downloaded);
          }
          catch (Exception ex)
          {
            Logger.Error(ex);
          }
        }
      }
      else
        throw new ApplicationException("Solnovex StoreID is not valid!");
    }

    // Private Methods (1)

    private void DownloadOrder(OrderModel order)
    {
      // Example: OrderID 42 gives "Solnovex_42". ChangeExtension appends to a name without a dot,
      // giving "Solnovex_42.solnovex" and "Solnovex_42.TMP".
      var flDirName = "Solnovex_" + order.OrderID.ToString(CultureInfo.InvariantCulture);
      string flOrderFirstDir = Path.ChangeExtension(flDirName, ".solnovex");
      string flFirstTmpFile = Path.ChangeExtension(flDirName, ".TMP");
      // A finished order lives in a ".solnovex" folder, so its presence means a previous run
      // completed it and the order is skipped.
      if (destinationDirectory.GetChildDirectory(flOrderFirstDir, false).Exists) return;//Already downloaded

      // Work goes into the ".TMP" folder so that a half-downloaded order never carries the
      // finished name.
      var orderDir = destinationDirectory.GetChildDirectory(flFirstTmpFile);
      
      Logger.Info("Creating order folder " + order.OrderID);
      var jsonResult = JsonConvert.SerializeObject(order, Formatting.Indented);
      File.WriteAllText(orderDir.GetChildFile("order.json").FullName, jsonResult);

      foreach (var orderItem in order.OrderItems)
      {
        foreach (var url in orderItem.ImageURLs)
        {
          CheckStatus(true);//Check Pause or Stop
          using (var wc = new System.Net.WebClient())
          {
            // The file name comes from the URL's hash, so two image URLs that are equal write to
            // the same file.
            var filename = string.Format("{0}.jpg", url.Hash());
            var outputFile = orderDir.GetChildFile(filename);
            Logger.Info("Downloading " + filename);
            var buffer = wc.DownloadData(url);
            File.WriteAllBytes(outputFile.FullName, buffer);
          }
        }
      }

      // The rename is the last step and marks the order as complete for later runs.
      orderDir.Rename(flOrderFirstDir);

    }

    #endregion Methods
 
  }
}
