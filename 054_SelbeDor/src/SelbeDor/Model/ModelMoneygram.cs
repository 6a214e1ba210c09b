/*
 * Connects to the Moneygram UI service through a duplex WCF client, registers for its callbacks
 * and reads from the common services configuration whether to run in fake mode, where a local test
 * window stands in for the service. Start and Stop show or hide either that test window or the
 * remote form, depending on IsFakeMode. Exit, which the test window's exit delegate is wired to,
 * turns the returned statistics into a MoneygramFinished event with a Successful or Cancelled
 * status. Fake mode is decided in a finally block, so it is set whether or not the service
 * connection succeeded.
 */
namespace SelbeDor.Model
{
    using System ;
    using System.ServiceModel;
    using System.Linq;
    using LanleDor;
    using LanleDor.Models.Moneygram;
    using ServiceMoneygram.Contracts;

    //----------------------------------------------------------------------------
    // Model which manage the moneygram exchange rate with moneygram services
    //----------------------------------------------------------------------------
    public class ModelMoneygram : IModelMoneygram, IModelBase, IMoneygramUIContractCallback
    {
        //----------------------------------------------------------------------------
        // internal variables
        //----------------------------------------------------------------------------
        private string _endPointConnection;

        //----------------------------------------------------------------------------
        // Events
        //----------------------------------------------------------------------------
        public event EventHandler<MoneygramEventArgs> MoneygramFinished;

        //----------------------------------------------------------------------------
        // Service client
        //----------------------------------------------------------------------------
        public MoneygramUIContractClient Service 
        { 
            // Created with this object as its callback instance; it may be null if Initialize
            // failed, which Ping, Start and Stop check for.
            get ; 
            set ; 
        }

        // Indique si le Moneygram est en mode "Fake", c'est-à-dire si l'unité est réelle (false) ou virtuelle (true)
        public bool IsFakeMode { get; set; }

        //----------------------------------------------------------------------------
        // Initialization of model
        //----------------------------------------------------------------------------
        public bool Initialize()
        {

            // Any failure, including the callback registration, is logged as a warning and makes
            // Initialize return false.
            try
            {
                InitializeConnection("IMoneygramUIEndPoint");
                // Registration tells the service to send its callbacks to this instance through
                // the duplex channel.
                Service.MoneygramUIRegisterCallBack();

                return true;
            }
            catch (Exception e)
            {
                ModelLogger.Instance.Write("ModelMoneygram", "Initialize exception = " + e, ProxyServiceLogger.ELogCriticity.Warning);
                return false ;
            }
            finally
            {
                // Runs after the try or catch result is set, so fake mode is read even when the
                // connection failed, and Ping can still report true in fake mode.
                string path = Toolbox.ProjectInformations.Instance.GetServiceConfigurationFile("DravezaCommonServices");
                Toolkit.XmlManagement xml = new Toolkit.XmlManagement();
                // Default is real mode: it stays false if the file cannot be opened or the
                // attribute is not a valid boolean.
                IsFakeMode = false;
                if (xml.Open(path))
                {
                    bool b;
                    // bool.TryParse ignores case, so fakemode="True" or "TRUE" gives true; a value
                    // such as "yes" fails to parse and leaves real mode.
                    if (bool.TryParse(xml.GetAttributeValueFromXPathWithDefaultValue("//Moneygram", "fakemode", "false"), out b))
                    {
                        IsFakeMode = b;
                    }
                }
            }
        }

        public bool Ping()
        {
            // In fake mode the service is never contacted, so Ping succeeds even without a
            // connection.
            if (IsFakeMode)
            {
                return true;
            }
            try
            {
                // Exceptions from the remote Ping are turned into false.
                return Service != null && Service.Ping();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Created on first Start in fake mode and reused by later Start and Stop calls.
        /// </summary>
        private MoneygramTestWindow _fakeMoneygramTestWindow;
        //----------------------------------------------------------------------------
        // Start administration form
        //----------------------------------------------------------------------------
        public void Start(bool modeHandicape = false)
        {
            if (IsFakeMode)
            {
                if (_fakeMoneygramTestWindow == null)
                {
                    _fakeMoneygramTestWindow = new MoneygramTestWindow();
                    // The handler is attached only once, when the window is created, so Exit is
                    // not raised twice for one exit.
                    _fakeMoneygramTestWindow.ExitCallBackDelegate += Exit;
                }
                _fakeMoneygramTestWindow.Show();
            }
            else
            {
                try
                {
                    // A null client is skipped silently; remote exceptions are logged, not
                    // rethrown.
                    if (Service != null)
                        Service.Show(modeHandicape);
                }
                catch (Exception e)
                {
                    ModelLogger.Instance.Write("ModelMoneygram", "Start exception = " + e, ProxyServiceLogger.ELogCriticity.Warning);
                }
            }
        }



        //----------------------------------------------------------------------------
        // Stop administration form
        //----------------------------------------------------------------------------
        public void Stop()
        {
            if (IsFakeMode)
            {
                // Stop before any fake Start finds no window and does nothing.
                if (_fakeMoneygramTestWindow != null)
                    _fakeMoneygramTestWindow.Hide();
            }
            else
            {
                try
                {
                    if (Service != null)
                        Service.Hide();
                }
                catch (Exception e)
                {
                    ModelLogger.Instance.Write("ModelMoneygram", "Stop exception = " + e, ProxyServiceLogger.ELogCriticity.Warning);
                }
            }
        }

        public void Exit(Tuple<DateTime, double>[] statistics)
        {
            if (MoneygramFinished != null)
            {
                // A non-empty array means success; both null and an empty array are treated as a
                // cancellation.
                if (statistics != null && statistics.Length > 0)
                {
                    // Si l'opération est un succès, on remplit la liste
                    var list = statistics.Select(statistic => new MoneygramTransaction(statistic.Item1, statistic.Item2)).ToList();
                    // Example: two statistics entries give a Successful event with two
                    // MoneygramTransaction items, each built from the entry's time and amount.
                    var args = new MoneygramEventArgs(EMoneygramStatus.Successful, list);
                    MoneygramFinished(this, args);
                }
                else
                {
                    // Si l'opération a été annulée, la liste reste vide
                    var args = new MoneygramEventArgs(EMoneygramStatus.Cancelled, null);
                    // Listeners get a null list on cancellation, not an empty one.
                    MoneygramFinished(this, args);
                }
            }
        }

        //----------------------------------------------------------------------------
        // Initialization of client service connection
        //----------------------------------------------------------------------------
        private bool InitializeConnection(string sEndPointConnection)
        {
            try
            {
                // The endpoint name is stored, but the client below is built from the
                // InstanceContext alone.
                _endPointConnection = sEndPointConnection;
                Service = new MoneygramUIContractClient(new InstanceContext(this));

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
