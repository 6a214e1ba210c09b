/*
 * Creates a WIA device manager from a class id and offers listing, lookup, item counting,
 * deletion, saving and picture-taking over its devices. Every device listing goes through
 * GetDeviceInfos, which copies the COM collection into a new list on each call, so GetDevices and
 * GetDeviceInfo see the devices present at that moment. Item counts read each item's "Item Flags"
 * property as text and test it against a bit mask. The manager is created in the constructor and
 * released in Dispose, so calls that reach the manager after Dispose fail on the released COM
 * object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WIA;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    /// <summary>
    /// Wraps the WIA device manager and surfaces connect, disconnect and item events as .NET
    /// events. The COM manager is held until Dispose is called.
    /// </summary>
    public class WiaManager : IDisposable
    {
        /// <summary>
        /// Shared by every device listing call; set once in the constructor and released by
        /// Dispose.
        /// </summary>
        private readonly DeviceManager manager;

        #region Events
        /// <summary>
        /// Carries the device a connect or disconnect notification refers to; DeviceID reads
        /// straight through to that device.
        /// </summary>
        public class WiaDeviceEventArgs : EventArgs
        {
            public readonly Device Dvc;
            public WiaDeviceEventArgs(Device Dvc)
            {
                this.Dvc = Dvc;
            }

            public string DeviceID
            {
                get { return Dvc.DeviceID; }
            }
        }
        /// <summary>
        /// Carries both the device and the item an item created or deleted notification refers to.
        /// </summary>
        public class WiaItemEventArgs : EventArgs
        {
            public readonly Device Dvc;
            public readonly Item Item;
            public WiaItemEventArgs(Device Dvc, Item Item)
            {
                this.Dvc = Dvc;
                this.Item = Item;
            }
        }

        /// <summary>
        /// Public events forward subscriptions to private backing events, which the protected raise
        /// methods below read and invoke.
        /// </summary>
        public event EventHandler<WiaDeviceEventArgs> DeviceConnected
        {
            add { deviceConnected += value; }
            remove { deviceConnected -= value; }
        }

        public event EventHandler<WiaDeviceEventArgs> DeviceDisconnected
        {
            add { deviceDisconnected += value; }
            remove { deviceDisconnected -= value; }
        }

        public event EventHandler<WiaItemEventArgs> ItemCreated
        {
            add { itemCreated += value; }
            remove { itemCreated -= value; }
        }

        public event EventHandler<WiaItemEventArgs> ItemDeleted
        {
            add { itemDeleted += value; }
            remove { itemDeleted -= value; }
        }

        private event EventHandler<WiaDeviceEventArgs> deviceConnected;
        private event EventHandler<WiaDeviceEventArgs> deviceDisconnected;
        private event EventHandler<WiaItemEventArgs> itemCreated;
        private event EventHandler<WiaItemEventArgs> itemDeleted;

        /// <summary>
        /// The delegate is copied into a local before the null check, so a handler removed on
        /// another thread between the check and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void DeviceConnectedEvent(WiaDeviceEventArgs e)
        {
            var event_ = this.deviceConnected;
            if (event_ != null)
                event_(this, e);
        }

        /// <summary>
        /// Same copy-then-invoke pattern as DeviceConnectedEvent.
        /// </summary>
        protected virtual void DeviceDisconnectedEvent(WiaDeviceEventArgs e)
        {
            var event_ = this.deviceDisconnected;
            if (event_ != null)
                event_(this, e);
        }

        protected virtual void ItemCreatedEvent(WiaItemEventArgs e)
        {
            var event_ = this.itemCreated;
            if (event_ != null)
                event_(this, e);
        }

        protected virtual void ItemDeletedEvent(WiaItemEventArgs e)
        {
            var event_ = this.itemDeleted;
            if (event_ != null)
                event_(this, e);
        }
        #endregion Events

        #region Constructors
        /// <summary>
        /// Activates the manager through COM by class id; if that class is not registered on the
        /// machine, activation throws and no instance is built.
        /// </summary>
        public WiaManager()
        {
            Guid clsidDevMgr = new Guid("E1C5D730-7E97-4D8A-9E42-BBAE87C2059F");
            this.manager = (DeviceManager)Activator.CreateInstance(Type.GetTypeFromCLSID(clsidDevMgr));
        }
        #endregion Constructors

        #region WIA Commands
        /// <summary>
        /// Command identifiers passed as strings to Device.ExecuteCommand.
        /// </summary>
        private const string wiaCommandChangeDocument = "{04E725B0-ACAE-11D2-A093-00C04F72DC3C}";
        private const string wiaCommandDeleteAllItems = "{E208C170-ACAD-11D2-A093-00C04F72DC3C}";
        private const string wiaCommandSynchronize = "{9B26B7B2-ACAD-11D2-A093-00C04F72DC3C}";
        private const string wiaCommandTakePicture = "{AF933CAC-ACAD-11D2-A093-00C04F72DC3C}";
        private const string wiaCommandUnloadDocument = "{1F3B3D8E-ACAE-11D2-A093-00C04F72DC3C}";
        #endregion WIA Commands

        #region WIA Events
        private const string wiaEventDeviceConnected = "{A28BBADE-64B6-11D2-A231-00C04FA31809}";
        private const string wiaEventDeviceDisconnected = "{143E4E83-6497-11D2-A231-00C04FA31809}";
        private const string wiaEventItemCreated = "{4C8F4EF5-E14F-11D2-B326-00C04F68CE61}";
        private const string wiaEventItemDeleted = "{1D22A559-E14F-11D2-B326-00C04F68CE61}";
        private const string wiaEventScanEmailImage = "{C686DCEE-54F2-419E-9A27-2FC7F2E98F9E}";
        private const string wiaEventScanFaxImage = "{C00EB793-8C6E-11D2-977A-0000F87A926F}";
        private const string wiaEventScanFilmImage = "{9B2B662C-6185-438C-B68B-E39EE25E71CB}";
        private const string wiaEventScanImage = "{A6C5A715-8C6E-11D2-977A-0000F87A926F}";
        private const string wiaEventScanImage2 = "{FC4767C1-C8B3-48A2-9CFA-2E90CB3D3590}";
        private const string wiaEventScanImage3 = "{154E27BE-B617-4653-ACC5-0FD7BD4C65CE}";
        private const string wiaEventScanImage4 = "{A65B704A-7F3C-4447-A75D-8A26DFCA1FDF}";
        private const string wiaEventScanOCRImage = "{9D095B89-37D6-4877-AFED-62A297DC6DBE}";
        private const string wiaEventScanPrintImage = "{B441F425-8C6E-11D2-977A-0000F87A926F}";
        #endregion WIA Events

        #region Public Methods
        /// <summary>
        /// Counts the items whose flags have every bit of 0x01 set, through CountFlagAvailability.
        /// </summary>
        public int CountAvailableImageItems(Device dvc)
        {
            return CountFlagAvailability(dvc, 0x01);
        }

        /// <summary>
        /// Same count as above, using the mask 0x00002000.
        /// </summary>
        public int CountAvailableTransferItems(Device dvc)
        {
            return CountFlagAvailability(dvc, 0x00002000);
        }

        /// <summary>
        /// Connects every device the manager lists.
        /// </summary>
        public List<Device> GetDevices()
        {
            // If any Connect call throws, the exception propagates and no partial list is
            // returned.
            return GetDeviceInfos().ConvertAll(info => info.Connect());
        }

        /// <summary>
        /// The devices the manager lists, not connected.
        /// </summary>
        public List<DeviceInfo> GetDeviceInfos()
        {
            List<DeviceInfo> result = new List<DeviceInfo>();
            // Copies the COM collection so callers get an ordinary list they can search and
            // convert.
            foreach (DeviceInfo info in this.manager.DeviceInfos)
            {
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// The device with this id among those the manager lists, or null.
        /// </summary>
        public DeviceInfo GetDeviceInfo(string deviceId)
        {
            // The first device whose DeviceID equals the given id wins if ids repeat.
            return GetDeviceInfos().Find(info => info.DeviceID == deviceId);
        }

        public void Dispose()
        {
            Marshal.FinalReleaseComObject(this.manager);
        }

        public List<Item> GetItems(Device dvc)
        {
            // A null device yields an empty list instead of an exception.
            if (dvc == null) { return new List<Item>(0); }
            List<Item> result = new List<Item>();
            foreach (Item itm in dvc.Items)
            {
                result.Add(itm);
            }
            return result;
        }

        public void Remove(Device dvc, int index)
        {
            dvc.Items.Remove(index);
            // This second command synchronizes the collection
            // with the real device.
            dvc.ExecuteCommand(wiaCommandSynchronize);
        }

        public void RemoveAll(Device dvc)
        {
            // Deletes all items with one device command, without going through the local Items
            // collection.
            dvc.ExecuteCommand(wiaCommandDeleteAllItems);
        }

        public void Save(Item item, string fullPath)
        {
            // The item's own "Format" property is used as the transfer format, so the file is
            // written in whatever format the device reports.
            String format = item.Properties.GetPropValueStr("Format");
            ImageFile img = (ImageFile)item.Transfer(format);
            // When Transfer returns null, nothing is written and no error is raised.
            if (img != null)
            {
                img.SaveFile(fullPath);
                Marshal.ReleaseComObject(img);
            }
        }

        /// <summary>
        /// Executes the command to take a picture using the specified device.
        /// If the specified device isn't a CameraDevice, then this method does nothing.
        /// </summary>
        /// <param name="dvc">Supplies the device</param>
        /// <returns>True if a picture was taken</returns>
        public bool Take(Device dvc)
        {
            if (dvc == null) { return false; }
            // Only camera-type devices get the command; true means only that the command was
            // issued without throwing.
            if (dvc.Type == WiaDeviceType.CameraDeviceType)
            {
                dvc.ExecuteCommand(wiaCommandTakePicture);
                return true;
            }
            return false;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Each item's "Item Flags" is parsed as a decimal string; text that fails to parse leaves
        /// value at 0 and that item is not counted. Every bit of flag must be set: with flag 0x2000
        /// and flags "8193" (0x2001), 8193 &amp; 8192 = 8192, so the item counts, while "1" gives 0
        /// and does not.
        /// </summary>
        private int CountFlagAvailability(Device dvc, int flag)
        {
            int result = 0;
            int value = 0;
            string itemFlags;
            foreach (Item itm in dvc.Items)
            {
                value = 0;
                itemFlags = itm.Properties.GetPropValueStr("Item Flags");
                int.TryParse(itemFlags, out value);
                if ((value & flag) == flag) { result++; }
            }
            return result;
        }
        #endregion Private Methods
    }
}
