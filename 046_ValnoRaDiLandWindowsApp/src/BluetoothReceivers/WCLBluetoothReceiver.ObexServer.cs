/*
 * Receives files pushed to this PC over Bluetooth object push, writes each one into a temporary
 * directory and passes its path to the base receiver through NotifyNewFile. OnStart loads the wcl
 * API, takes the first radio found, optionally makes it discoverable, opens the authenticator, and
 * starts the OPP server listening on that radio. The authenticator confirms every authentication
 * request and answers every PIN request with the configured pin. OnRequestStop clears
 * discoverability, disposes the radio, closes the authenticator and server, and unloads the API.
 * Transfer progress is turned into a percentage, and the radio name is cached in a static field
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.WindowsApp.BluetoothReceivers
{
  public class WCLBluetoothReceiver : BluetoothReceiver
  {
    /// <summary>
    /// Static, so once any instance stores a non-empty name, every instance returns it and the
    /// radio is not queried again.
    /// </summary>
    private static string cachedBluetoothName;

    private readonly string bluetoothPin;

    private readonly bool setDiscoverable;

    private readonly wcl.wclAPI wclAPI = new wcl.wclAPI();

    private readonly wcl.wclAuthenticator wclAuthenticator = new wcl.wclAuthenticator();

    private readonly wcl.wclBluetoothDiscovery wclBluetoothDiscovery = new wcl.wclBluetoothDiscovery();

    private readonly wcl.wclOPPServer wclOPPServer = new wcl.wclOPPServer();

    private wcl.wclBluetoothRadio currentRadio;

    private bool readNameFromRadio;

    public WCLBluetoothReceiver(string internalDirectoryFullName, string pin, bool readNameFromRadio, bool setDiscoverable)
      : base(internalDirectoryFullName)
    {
      bluetoothPin = pin;
      this.readNameFromRadio = readNameFromRadio;
      this.setDiscoverable = setDiscoverable;

      // Subscribed in the constructor so both handlers are attached before OnStart calls Listen.
      wclOPPServer.OnOBEXObjectReceived += WhenOBEXObjectReceived;
      wclOPPServer.OnOBEXProgress += WhenOBEXProgress;
    }

    public override string BluetoothName
    {
      get
      {
        // the name doesn't change, no need to read it every time
        if (string.IsNullOrEmpty(cachedBluetoothName) && readNameFromRadio && (currentRadio != null))
        {
          var bluetoothName = string.Empty;
          currentRadio.GetName(ref bluetoothName);

          cachedBluetoothName = bluetoothName;
        }

        // If reading is disabled, no radio is set or the radio gave an empty name, the machine
        // name is cached instead, and from then on it is returned even after a radio becomes
        // available.
        if (string.IsNullOrEmpty(cachedBluetoothName))
          cachedBluetoothName = Environment.MachineName;

        return cachedBluetoothName;
      }
    }

    public override string BluetoothPin
    {
      get { return bluetoothPin; }
    }

    public override bool SupportsProgress
    {
      get { return true; }
    }

    protected override void OnRequestStop()
    {
      if (currentRadio != null)
      {
        if (setDiscoverable)
          currentRadio.SetDiscoverable(false);

        currentRadio.Dispose();
        currentRadio = null;
      }

      wclAuthenticator.Close();
      wclOPPServer.Close();
      wclOPPServer.Terminate();
      wclAPI.Unload();
    }

    protected override void OnStart()
    {
      wclAPI.Load();
      using (var radios = new wcl.wclBluetoothRadios())
      {
        wclBluetoothDiscovery.EnumRadios(radios);
        // With no radio nothing else is configured and the server never listens, while
        // OnRequestStop still closes the components and unloads the API.
        if (radios.Count > 0) // a radio is necessary
        {
          currentRadio = radios[0];
          if (setDiscoverable)
            currentRadio.SetDiscoverable(true);

          wclAuthenticator.Radio = currentRadio;
          wclAuthenticator.OnAuthenticationRequest += WhenAuthenticationRequest;
          wclAuthenticator.OnPINRequest += WhenPINRequest;
          wclAuthenticator.Open();

          wclOPPServer.Transport = wcl.wclServerTransport.stBluetooth;
          wclOPPServer.BluetoothParams.Radio = currentRadio;

          // start listening
          wclOPPServer.Listen();
        }
      }
    }

    /// <summary>
    /// The radio is not registered here because OnRequestStop disposes it and sets it to null.
    /// </summary>
    protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
    {
      base.RegisterDisposableObjects(disposableObjects);

      disposableObjects.Add(wclAPI);
      disposableObjects.Add(wclAuthenticator);
      disposableObjects.Add(wclBluetoothDiscovery);
      disposableObjects.Add(wclOPPServer);
    }

    private void WhenAuthenticationRequest(object sender, wcl.wclAuthenticationRequestEventArgs e)
    {
      e.Confirm = true;
    }

    private void WhenOBEXObjectReceived(object sender, wcl.wclOBEXObjectReceivedEventArgs e)
    {
      if (e.Stream != null)
      {
        // GetFileName keeps only the last part of the sender's object name, so the file is created
        // directly in the temporary directory.
        var fileName = Path.GetFileName(e.ObjectName);
        using (var context = new TemporaryContext())
        {
          var destinationFileName = context.GetDirectory().GetChildFile(fileName).FullName;

          using (var fileStream = File.OpenWrite(destinationFileName))
            e.Stream.WriteTo(fileStream);

          // Called inside the using block, so the path is handed over while the temporary context
          // is still alive.
          NotifyNewFile(destinationFileName);
        }
      }
    }

    private void WhenOBEXProgress(object sender, wcl.wclOBEXProgressEventArgs e)
    {
      // A size of zero or less is skipped, which prevents a division by zero.
      if (e.Size <= 0) return;
      // For example, position 512 of size 2048 gives 51200 / 2048 = 25 percent.
      var progress = Convert.ToInt32(e.Position * 100 / e.Size);
      OnProgressChanged(progress);
    }

    private void WhenPINRequest(object sender, wcl.wclPINRequestEventArgs e)
    {
      e.PIN = bluetoothPin;
    }
  }
}
