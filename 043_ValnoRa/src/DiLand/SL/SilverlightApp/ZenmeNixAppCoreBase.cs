/*
 * Acts as the application core: the constructor merges the base skin, publishes itself as
 * DiLandApp.Core and, for an out-of-browser window, hooks an exit prompt. Initialize then reads
 * the server settings, roots every file path in DiLandRepository.Current, loads settings, caches
 * the product catalogue and clears pending orders that need no more work. StartServices and
 * VerifyActivation use what Initialize set up, so they must come after it. Catalogue parameters,
 * themes, frames, orders and settings are read from files under the repository, with empty
 * defaults when a file is absent. Server calls are serialized through PrintSyncObject, and UI work
 * from background threads goes through RunSyncUI.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Licensing.ComputerCodeGenerators;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Logging.LoggingServices;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.Base.Services.UsedDirectory;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Domain.Products;
using ValnoRa.DiLand.SL.SilverlightApp.Licensing;
using ValnoRa.DiLand.SL.SilverlightApp.Localization;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using FlexyImageStretchMode = ValnoRa.DiLand.SL.SilverlightApp.Domain.FlexyImageStretchMode;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public abstract class  ZenmeNixAppCoreBase : AppCoreBase
    {
        /// <summary>
        /// Null until LoadSettings runs. The page-layout functions built in GetProducts read
        /// PrintCutHelpers from it each time they run, not when they are created.
        /// </summary>
        public AppSettings Settings;

        /// <summary>
        /// Set by StartServices once it has finished, in customer mode as well.
        /// </summary>
        public bool IsLauched { get; private set; }
        public bool IsInCustomerMode { get; set; }
        public bool EnterInDemoMode { get; set; }
        /// <summary>
        /// Appended to the window title in Initialize.
        /// </summary>
        public readonly String Version = "2.0.24.8";

        /// <summary>
        /// Replaced in Initialize by a logger taken after the file logging service is registered.
        /// Until then, log calls here, such as those from RunSyncUI, go to the logger from
        /// GetNullLogger.
        /// </summary>
        private Logger Logger = LogManager.GetNullLogger();

        public ZenmeNixAppCoreBase(Application application)
            : base(application)
        {
            // Any failure during setup is caught and shown in a message box queued on the
            // dispatcher, so the constructor itself does not throw.
            try
            {

                this.AddSkin(application, "BaseStyles");

                // Set early because other members, such as the close handler, StartServices and
                // VerifyActivation, reach the core through DiLandApp.Core rather than this.
                DiLandApp.Core = this;
                this.Server = new Server();

                var locManager = new LocManager();
                Lang.LocManager = locManager;
                // A first language lets strings resolve before any settings exist. Initialize
                // later installs a new LocManager with the language from the loaded settings.
                locManager.SelectLanguage("en");

                // The exit prompt is hooked only for an out-of-browser window that already exists.
                if (!System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted && application.MainWindow != null)
                {

                    application.MainWindow.Closing += WhenMainWindowClosing;
                }

            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show(ex.ToString());
                });
            }
        }

        /// <summary>
        /// The shell starts on the start-up steps: installation, activation and services.
        /// </summary>
        protected override FrameworkElement GetMainView()
        {
            return new MainView(new StartingApplicationViewTask());
        }

        private void WhenMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The first close is cancelled and confirmed. The quit task below sets ExitRequest and
            // closes the window again, and that second Closing passes straight through. If the
            // user declines, Cancel stays set and the window stays open.
            if (!ExitRequest)
            {
                e.Cancel = true;

                //Chiedo se si vuole uscire
                var message = Lang.LocManager.GetString("S_Messages_QuitApplication");
                var yes = DialogUtils.ShowConfirmation(Application.Current.MainWindow, message);


                if (yes)
                {
                    this.Logger.Info("Chiusura dell'applicazione");


                    // Runs as a background task so the UI thread does not block while waiting for
                    // the print lock and Server.Quit. ExitRequest is set only after Quit returns,
                    // and the final Close is marshalled back to the dispatcher.
                    var quitAction = new Action(() =>
                    {
                        lock (DiLandApp.Core.PrintSyncObject)
                        {
                            this.Server.Quit();
                        }
                        ExitRequest = true;
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            Application.Current.MainWindow.Close();

                        });
                    });
                    new Task(quitAction).Start();

                }
            }
        }


        public Settings Environment { get; private set; }

        public JobsManager JobsManager { get; private set; }
        public ProcessingOrderManager ProcessingOrderManager { get; private set; }
        public OrderNumberGenerator OrderNumberGenerator { get; private set; }

        private List<Product> products;

        /// <summary>
        /// Returns a new empty list, not a stored one, while products has not been filled by
        /// Initialize, so items added to that result are not kept.
        /// </summary>
        public List<Product> CachedProducts
        {
            get { return this.products != null ? this.products : new List<Product>(0); }
        }

        public IServer Server { get; private set; }


        /// <summary>
        /// Goes through WhenMainWindowClosing, so the user is still asked to confirm.
        /// </summary>
        public void QuitApplication()
        {
            Application.Current.MainWindow.Close();
        }


        private readonly OrderPrinter OrderPrinter = new OrderPrinter();
        /// <summary>
        /// Serializes calls to Server: Quit, GetLicensingInfo and GetPrinters all run under this
        /// lock.
        /// </summary>
        public readonly object PrintSyncObject = new object();


        /// <summary>
        /// Filled only by RefreshPrinters. The list instance itself is the lock for both reads and
        /// writes.
        /// </summary>
        private readonly List<Printer> cachedPrinters = new List<Printer>();
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while a refresh
        /// replaces the contents.
        /// </summary>
        public List<Printer> GetCachedPrinters()
        {
            lock (this.cachedPrinters)
            {
                return this.cachedPrinters.ToList();
            }
        }



        /// <summary>
        /// When the orders file is absent, an empty list created without a file path is returned.
        /// </summary>
        public StoredList<OrderInfo> GetOrders()
        {
            var file = DiLandRepository.Current.OrdersFile;
            if (file.Exists)
            {
                return new StoredList<OrderInfo>(file.FullName);
            }
            else
            {
                return new StoredList<OrderInfo>();
            }

        }

        /// <summary>
        /// Searches the list cached by Initialize and matches ids without regard to case. Before
        /// Initialize, products is null and FirstOrDefault throws.
        /// </summary>
        public Product GetProductById(string id)
        {
            return this.products.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the catalogue afresh on every call and then overlays any parameters saved by
        /// SaveProducts. In customer mode the print and double-sided print categories are left out
        /// and the portrait photo books become visible.
        /// </summary>
        public List<ProductCategory> GetProducts()
        {
            var list = new List<ProductCategory>();
            ProductCategory category;
            if (!this.IsInCustomerMode)
            {
                category = new ProductCategory("S_Config_CategoryName_Prints", true) { Icon = "Print.png" };
                category.Products.Add(new PrintProduct(category, "1", "9x13", 1088, 1548, "5x3.5"));
                category.Products.Add(new PrintProduct(category, "2", "10x15", 1240, 1844, "6x4"));
                category.Products.Add(new PrintProduct(category, "3", "10x20", 1236, 2448, "8x4"));
                category.Products.Add(new PrintProduct(category, "4", "13x13", 1548, 1548, "5x5"));
                category.Products.Add(new PrintProduct(category, "5", "13x18", 1548, 2138, "5x7"));
                category.Products.Add(new PrintProduct(category, "6", "13x20", 1536, 2448, "8x5"));
                category.Products.Add(new PrintProduct(category, "7", "15x15", 1836, 1836, "6x6"));
                category.Products.Add(new PrintProduct(category, "8", "15x20", 1836, 2448, "6x8"));
                category.Products.Add(new PrintProduct(category, "9", "15x23", 1844, 2740, "6x9"));
                category.Products.Add(new PrintProduct(category, "10", "20x20", 2448, 2436, "8x8"));
                category.Products.Add(new PrintProduct(category, "11", "20x25", 2448, 3036, "8x10"));
                category.Products.Add(new PrintProduct(category, "12", "20x30", 2448, 3636, "8x12"));
                list.Add(category);

                category = new ProductCategory("S_Config_CategoryName_DoubleSidedPrints", true) { Icon = "Print.png" };
                category.Products.Add(new PrintProduct(category, "20", "10x20", 1236, 2448, "8x4D"));
                category.Products.Add(new PrintProduct(category, "21", "13x20", 1536, 2448, "8x5D"));
                category.Products.Add(new PrintProduct(category, "22", "15x20", 1836, 2448, "8x6D"));
                category.Products.Add(new PrintProduct(category, "23", "20x20", 2448, 2436, "8x8D"));
                category.Products.Add(new PrintProduct(category, "24", "20x25", 2448, 3036, "8x10D"));
                category.Products.Add(new PrintProduct(category, "25", "20x30", 2448, 3636, "8x12D"));
                list.Add(category);

            }


            category = new ProductCategory("S_Config_CategoryName_GreetingCards", false) { Icon = "GreetingCards.png" };
            category.Products.Add(new SinglePageGreetingCardProduct(category, "30", "10x20", 2448, 1236, "8x4D"));
            category.Products.Add(new SinglePageGreetingCardProduct(category, "31", "15x20", 2448, 1836, "8x6D"));
            category.Products.Add(new DoublePageGreetingCardProduct(category, "32", "10x20 (Double Sided)", 2448, 1236, "8x4D"));
            category.Products.Add(new DoublePageGreetingCardProduct(category, "33", "15x20 (Double Sided)", 2448, 1836, "8x6D"));
            list.Add(category);


            category = new ProductCategory("S_Config_CategoryName_Calendars", false) { Icon = "Calendars.png" };
            category.Products.Add(new CalendarProduct(category, "40", "20x25 (1 %page%)", 2448, 3036, "8x10", false, 12));
            category.Products.Add(new CalendarProduct(category, "41", "20x25 (2 %pages%)", 2448, 3036, "8x10D", false, 6));
            category.Products.Add(new CalendarProduct(category, "42", "20x25 (13 %pages%)", 2448, 3036, "8x10D", true, 1));
            category.Products.Add(new CalendarProduct(category, "43", "20x30 (1 %page%)", 2448, 3636, "8x12", false, 12));
            category.Products.Add(new CalendarProduct(category, "44", "20x30 (2 %pages%)", 2448, 3636, "8x12D", false, 6));
            category.Products.Add(new CalendarProduct(category, "45", "20x30 (13 %pages%)", 2448, 3636, "8x12D", true, 1));
            list.Add(category);

            // Each function turns a composition into printed sheets for a product. For each sheet
            // it sets the margins, lists the 1-based composition pages drawn on it with their
            // offsets, and may add cut marks.
            Func<FlexyComposition, Product, IEnumerable<OutPage>> spreadPagesFn;
            Func<FlexyComposition, Product, IEnumerable<OutPage>> duplexPagesFn;
            Func<FlexyComposition, Product, IEnumerable<OutPage>> flatPagesFn;

            // Puts two composition pages side by side on one sheet, pairing page n with page n+2.
            // With 8 pages the loop yields sheets (1,3), (2,4), (5,7) and (6,8). On front sheets
            // the first page sits at the left margin and its partner at p.Width; back sheets swap
            // those two positions.
            spreadPagesFn = (comp, p) =>
            {
                var ratio = p.OutputWidth / (double)p.OutputHeight;
                var marginX = MeasureUtils.ConvertMmToPixel(2, 300);
                // The vertical margin scales with the output aspect ratio. For product 60 (2448 by
                // 1236) the ratio is about 1.98, so marginY is about half of marginX, which is 2
                // mm at 300 dpi.
                var marginY = marginX / ratio;

                var result = new List<OutPage>();

                for (int i = 0; i < comp.Pages.Count; i++)
                {
                    var pageNumber = i + 1;
                    var isFront = pageNumber % 2 != 0;
                    var outPage = new OutPage { IsFront = isFront };
                    var renderPage = new RenderPageRef { Index = pageNumber, YOffset = marginY };
                    var otherRenderPage = new RenderPageRef { Index = pageNumber + 2, YOffset = marginY };

                    if (isFront)
                    {
                        renderPage.XOffset = 0 + marginX;
                        otherRenderPage.XOffset = p.Width;
                    }
                    else
                    {
                        renderPage.XOffset = p.Width;
                        otherRenderPage.XOffset = 0 + marginX;
                    }

                    // Unlike the other two layouts, the third margin argument here is 0.
                    outPage.SetMargin(marginX, marginY, 0, marginY);
                    outPage.RenderPageRefs.Add(renderPage);

                    // The partner page is added only if it exists. With 6 pages, pages 5 and 6
                    // each get a sheet of their own.
                    if (i + 2 < comp.Pages.Count)
                        outPage.RenderPageRefs.Add(otherRenderPage);

                    // After a back sheet the index skips the two pages already used as partners:
                    // with the loop's own step, i goes from 1 to 4 and then from 5 to 8.
                    if (!isFront)
                        i += 2;

                    // Cut marks go on front sheets only, at x = p.Width where the second page
                    // starts. They run inward from the top and bottom edges for 30 beyond marginY.
                    if (this.Settings.PrintCutHelpers)
                    {
                        if (isFront)
                        {
                            double offset = marginY + 30;
                            outPage.AdditionalElements.Add(new Line { StrokeThickness = 1, Stroke = System.Windows.Media.Brushes.Black, X1 = p.Width, X2 = p.Width, Y1 = 0, Y2 = offset });
                            outPage.AdditionalElements.Add(new Line { StrokeThickness = 1, Stroke = System.Windows.Media.Brushes.Black, X1 = p.Width, X2 = p.Width, Y1 = p.Height - offset, Y2 = p.Height });
                        }
                    }

                    result.Add(outPage);
                }

                return result;
            };

            // Places one composition page per sheet, with odd pages as fronts. The ratio here uses
            // the page size, not the output size.
            duplexPagesFn = (comp, p) =>
            {
                var ratio = p.Width / (double)p.Height;
                var marginX = MeasureUtils.ConvertMmToPixel(2, 300);
                var marginY = marginX / ratio;

                var result = new List<OutPage>();

                for (int i = 0; i < comp.Pages.Count; i++)
                {
                    var pageNumber = i + 1;
                    var isFront = pageNumber % 2 != 0;
                    var outPage = new OutPage { IsFront = isFront };
                    var renderPage = new RenderPageRef { Index = pageNumber, YOffset = marginY };

                    if (isFront)
                    {
                        renderPage.XOffset = marginX;
                    }
                    else
                    {
                        // Back pages are pushed right by the gap between sheet width and page
                        // width. For product 61 that is 2448 - 1844 = 604 plus marginX. For
                        // product 62, whose width equals its output width of 1236, the offset is
                        // just marginX.
                        renderPage.XOffset = p.OutputWidth - p.Width + marginX;
                    }

                    outPage.SetMargin(marginX, marginY, marginX, marginY);
                    outPage.RenderPageRefs.Add(renderPage);

                    if (this.Settings.PrintCutHelpers)
                    {
                        if (isFront)
                        {
                            double offset = marginY + 30;
                            // Inside this front-only branch x is p.Width, which is 1844 for
                            // product 61.
                            int x = isFront ? p.Width : p.OutputWidth - p.Width;
                            outPage.AdditionalElements.Add(new Line { StrokeThickness = 1, Stroke = System.Windows.Media.Brushes.Black, X1 = x, X2 = x, Y1 = 0, Y2 = offset });
                            outPage.AdditionalElements.Add(new Line { StrokeThickness = 1, Stroke = System.Windows.Media.Brushes.Black, X1 = x, X2 = x, Y1 = p.Height - offset, Y2 = p.Height });
                        }
                    }

                    result.Add(outPage);
                }

                return result;
            };

            // One page per sheet, with no cut marks. Front pages are shifted left by a further 0.5
            // mm at 300 dpi, so their XOffset is marginX minus extraMarginX, while back pages keep
            // marginX.
            flatPagesFn = (comp, p) =>
            {
                var ratio = p.Width / (double)p.Height;
                var marginX = MeasureUtils.ConvertMmToPixel(2, 300);
                var extraMarginX = MeasureUtils.ConvertMmToPixel(0.5, 300);
                var marginY = marginX / ratio;

                var result = new List<OutPage>();

                for (int i = 0; i < comp.Pages.Count; i++)
                {
                    var pageNumber = i + 1;
                    var isFront = pageNumber % 2 != 0;
                    var outPage = new OutPage { IsFront = isFront };
                    var renderPage = new RenderPageRef { Index = pageNumber, YOffset = marginY, XOffset = marginX + (isFront ? -extraMarginX : 0) };

                    outPage.SetMargin(marginX, marginY, marginX, marginY);
                    outPage.RenderPageRefs.Add(renderPage);

                    result.Add(outPage);
                }

                return result;
            };



            // Products 60, 61, 62 and 49 share the same fixed settings: simple style; themes,
            // background changes and layout changes turned off; 6 mm margins; and 6 to 24 pages.
            // Each is given one of the page functions above for its printed output. The remaining
            // photo books use only their constructor arguments.
            category = new ProductCategory("S_Config_CategoryName_PhotoBooks", false) { Icon = "PhotoCollection.png" };
            // Two 1224-wide pages fill the 2448-wide output sheet side by side, which is the
            // arrangement spreadPagesFn produces.
            category.Products.Add(new PhotoBookProduct(category, "60", "10x10", 1224, 1236, "8x4D")
            {
                UseThemes = false,
                CanChangeBackground = false,
                CanChangeLayout = false,
                OutputWidth = 2448,
                OutputHeight = 1236,
                OutPagesDependencyFunc = spreadPagesFn,
                Style = QuickBookStyle.Simple,
                MarginBottomInMm = 6,
                MarginLeftInMm = 6,
                MarginRightInMm = 6,
                MarginTopInMm = 6,
                MaxNumberOfPages = 24,
                MinNumberOfPages = 6,
                FlexyImageStretchMode = FlexyImageStretchMode.UniformToFill
            });

            category.Products.Add(new PhotoBookProduct(category, "61", "10x15 Landscape", 1844, 1236, "8x4D")
            {
                UseThemes = false,
                CanChangeBackground = false,
                CanChangeLayout = false,
                OutputWidth = 2448,
                OutputHeight = 1236,
                OutPagesDependencyFunc = duplexPagesFn,
                Style = QuickBookStyle.Simple,
                MarginBottomInMm = 6,
                MarginLeftInMm = 6,
                MarginRightInMm = 6,
                MarginTopInMm = 6,
                MaxNumberOfPages = 24,
                MinNumberOfPages = 6,
                FlexyImageStretchMode = FlexyImageStretchMode.UniformToFill
            });

            category.Products.Add(new PhotoBookProduct(category, "62", "10x15 Portrait", 1236, 1844, "8x4D")
            {
                UseThemes = false,
                CanChangeBackground = false,
                CanChangeLayout = false,
                OutputWidth = 1236,
                OutputHeight = 2448,
                OutPagesDependencyFunc = duplexPagesFn,
                Style = QuickBookStyle.Simple,
                MarginBottomInMm = 6,
                MarginLeftInMm = 6,
                MarginRightInMm = 6,
                MarginTopInMm = 6,
                MaxNumberOfPages = 24,
                MinNumberOfPages = 6,
                FlexyImageStretchMode = FlexyImageStretchMode.UniformToFill
            });

            category.Products.Add(new PhotoBookProduct(category, "49", "10x20 Landscape", 2448, 1236, "8x4D")
            {
                UseThemes = false,
                CanChangeBackground = false,
                CanChangeLayout = false,
                OutPagesDependencyFunc = flatPagesFn,
                Style = QuickBookStyle.Simple,
                MarginBottomInMm = 6,
                MarginLeftInMm = 6,
                MarginRightInMm = 6,
                MarginTopInMm = 6,
                MaxNumberOfPages = 24,
                MinNumberOfPages = 6,
                FlexyImageStretchMode = FlexyImageStretchMode.UniformToFill
            });

            category.Products.Add(new PhotoBookProduct(category, "50", "15x20 Landscape", 2448, 1836, "8x6D"));
            // Portrait photo books are visible only in customer mode.
            category.Products.Add(new PhotoBookProduct(category, "51", "15x20 Portrait", 1836, 2448, "8x6D") { Visible = this.IsInCustomerMode });
            category.Products.Add(new PhotoBookProduct(category, "52", "20x20", 2448, 2436, "8x8D"));
            category.Products.Add(new PhotoBookProduct(category, "53", "20x25 Landscape", 3036, 2448, "8x10D"));
            category.Products.Add(new PhotoBookProduct(category, "54", "20x25 Portrait", 2448, 3036, "8x10D") { Visible = this.IsInCustomerMode });
            category.Products.Add(new PhotoBookProduct(category, "55", "20x30 Landscape", 3636, 2448, "8x12D"));
            category.Products.Add(new PhotoBookProduct(category, "56", "20x30 Portrait", 2448, 3636, "8x12D") { Visible = this.IsInCustomerMode });
            list.Add(category);

            // Saved parameters are matched by product id. Products with no entry, and all products
            // when the file is missing, keep the values set above.
            var allProducts = list.SelectMany(x => x.Products).ToList();
            var file = DiLandRepository.Current.ProductsFile;
            var filePath = file.FullName;
            if (File.Exists(filePath))
            {
                var stored = new StoredProductInfo(filePath);
                foreach (var p in allProducts)
                {
                    if (stored.Object.ContainsKey(p.Id))
                    {
                        var o = stored.Object[p.Id];
                        p.RestoreParams(o);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Set only by the quit task, after Server.Quit has returned. While it is false, every
        /// close attempt is intercepted.
        /// </summary>
        private bool ExitRequest;

        /// <summary>
        /// Prefers the custom themes file written by SaveThemes and falls back to the default file.
        /// With neither present, an empty list is returned.
        /// </summary>
        public List<ProductTheme> GetThemes()
        {
            var customThemesFile = DiLandRepository.Current.CustomThemesFile;
            var defaultThemesFile = DiLandRepository.Current.DefaultThemesFile;

            var theFile = customThemesFile;
            if (!theFile.Exists)
                theFile = defaultThemesFile;

            if (theFile.Exists)
            {
                var storedThemes = new StoredList<ProductTheme>(theFile.FullName);
                return storedThemes.Object;
            }
            else
            {
                return new List<ProductTheme>();
            }
        }

        /// <summary>
        /// When the frames file is absent, an empty list created without a path is returned.
        /// </summary>
        public StoredList<ProductFrame> GetFrames()
        {

            var presFile = DiLandRepository.Current.FramesFile;
            if (presFile.Exists)
                return new StoredList<ProductFrame>(presFile.FullName);
            else
                return new StoredList<ProductFrame>();
        }

        /// <summary>
        /// Must run on a thread other than the UI thread, because its RunSyncUI calls block until
        /// the dispatcher has run them; on the UI thread each call would stall until the 60-second
        /// timeout. Order matters: DiLandRepository.Current must exist before any file is read,
        /// customer mode must be known before GetProducts runs, and settings must be loaded before
        /// the language is chosen.
        /// </summary>
        public void Initialize()
        {
            var settings = this.Server.GetSettings();
            this.Environment = settings;

            DiLandRepository.Current = new DiLandRepository(settings.AppBasePath);
            // Customer mode depends only on whether this file exists in the repository's root
            // directory; its content is not read.
            this.IsInCustomerMode = DiLandRepository.Current.Directory.GetChildFile("d.txt").Exists;

            ServiceManager.AddService(new FileBasedUsedDirectoryService(DiLandRepository.Current.UsedDirsFile.FullName));
            ServiceManager.AddService(new FileLoggingService(DiLandRepository.Current.LogsDirectory.FullName));
            // Taken after the file logging service is registered, and replaces the logger set at
            // construction.
            this.Logger = LogManager.GetLogger(this);

            this.Logger.Info("Avvio dell'applicazione");
            

            // Sets the window title on the UI thread: the fixed prefix, then home in customer
            // mode, then Version.
            this.RunSyncUI(() =>
            {
                var titleBuilder = new StringBuilder("photobook+ ");
                if (this.IsInCustomerMode)
                    titleBuilder.Append("home ");

                Application.Current.MainWindow.Title = titleBuilder + Version;
            });

            this.LoadSettings();


            // Flattens all categories into the lookup list used by GetProductById and
            // CachedProducts.
            this.products = this.GetProducts().SelectMany(x => x.Products).ToList();
            this.OrderNumberGenerator = new OrderNumberGenerator(1, DiLandRepository.Current.OrderNumberFile);
            this.ProcessingOrderManager = new ProcessingOrderManager(DiLandRepository.Current.PendingOrdersFile.FullName);
            this.JobsManager = new JobsManager(DiLandRepository.Current.JobsFile.FullName);

            RunSyncUI(() =>
            {

                var locManager = new LocManager();
                Lang.LocManager = locManager;
                locManager.SelectLanguage(this.Settings.Language);


                // Removes pending orders that need no further preparation. A folder without
                // Order.xml is removed, as is an order whose job files all exist. An order with
                // any missing job file stays pending.
                var orderFolders = this.ProcessingOrderManager.GetOrdersToPropare();
                if (orderFolders.Count > 0)
                {
                    foreach (var folder in orderFolders)
                    {
                        var pathFile = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(folder).GetChildFile("Order.xml");
                        if (pathFile.Exists)
                        {
                            var storedOrder = new StoredObject<Order>(pathFile.FullName);
                            var o = storedOrder.Object;
                            o.PrepareAfterLoad();
                            if (o.GetJobs().All(x => File.Exists(x.FileName)))
                            {
                                // Removed by the DirectoryName read from the order, whereas a
                                // folder with no order file is removed by its folder name.
                                this.ProcessingOrderManager.RemoveOrder(o.DirectoryName);
                            }
                        }
                        else
                        {
                            this.ProcessingOrderManager.RemoveOrder(folder);
                        }
                    }
                }
            });



        }


        /// <summary>
        /// In customer mode no printer polling or printing starts, but IsLauched is still set.
        /// </summary>
        public void StartServices()
        {
            if (!DiLandApp.Core.IsInCustomerMode)
            {
                // Refreshes once straight away, so the cache is filled without waiting for the
                // scheduler.
                RefreshPrinters();
                this.OrderPrinter.Start();

                this.DefaultJobScheduler.ScheduleEvery(TimeSpan.FromSeconds(15), new RelayJob(RefreshPrinters));
            }

            this.IsLauched = true;
        }

        /// <summary>
        /// Returns true at once in customer mode, and false when the server reports no licensing
        /// info. Otherwise the result comes from a license manager built from the connected
        /// devices. The demo provider is added only when the manager accepts it.
        /// </summary>
        public bool VerifyActivation(bool enterInDemoMode)
        {
            if (DiLandApp.Core.IsInCustomerMode)
                return true;

            LicensingInfo licInfo;
            lock (DiLandApp.Core.PrintSyncObject)
            {
                licInfo = DiLandApp.Core.Server.GetLicensingInfo();
            }

            if (licInfo == null)
                return false;


            var licMan = new LicenseManager("PrintTool.2", this.Environment.UniqueMachineId);
            licMan.LicenseProviders.AddRange(DiLandActivationHelper.GetLicenseProviders(licInfo.ConnectedDevicesRootPath));
            licMan.ComputerCodeGenerators.AddRange(DiLandActivationHelper.GetComputerCodeGenerators(licInfo.ConnectedUsbDevicesId));

            if (enterInDemoMode)
            {
                var demoLicenseProvider = new DiLandDemoLicenseProvider(true);
                if (licMan.VerifyLicenseProvider(demoLicenseProvider))
                {
                    licMan.LicenseProviders.Add(demoLicenseProvider);
                }
            }

            var result = licMan.VerifyActivation();

            // Runs after verification. When no license file exists locally, it is copied from
            // every connected device that has one, overwriting each time, so the last device found
            // supplies it. A failing device is logged and skipped.
            var localLicensePath = DiLandRepository.Current.HardwareKeysDirectory.GetChildFile(DiLandActivationHelper.LicenseFileName);
            if (!localLicensePath.Exists)
            {
                foreach (var devicePath in licInfo.ConnectedDevicesRootPath)
                {
                    try
                    {
                        var deviceLicPath = HardwareKeyUtils.GetLicenseFile(devicePath);
                        if (deviceLicPath.Exists)
                        {
                            deviceLicPath.CopyTo(localLicensePath.FullName, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Logger.Error(ex);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Queues action on the dispatcher and blocks the caller until it finishes or 60000 ms
        /// pass, whichever comes first. Exceptions thrown by action are logged and not passed back
        /// to the caller.
        /// </summary>
        public void RunSyncUI(Action action)
        {
            using (var mre = new ManualResetEvent(false))
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                Action runAction = () =>
                                    {
                                        try
                                        {
                                            action();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.Logger.Error(ex);
                                        }
                                        finally
                                        {
                                            mre.Set();
                                        }
                                    };
                dispatcher.BeginInvoke(runAction);
                // The return value is ignored, so after a timeout the method returns even if
                // action has not run.
                mre.WaitOne(60000);
            }
        }



        /// <summary>
        /// Reads settings from the configuration file or falls back to new defaults. An empty
        /// language is filled from the current culture's two-letter code, such as it for an Italian
        /// culture, and is not saved back to the file.
        /// </summary>
        public void LoadSettings()
        {
            var file = DiLandRepository.Current.ConfigurationFile;
            if (file.Exists)
            {
                var storedSettings = new StoredObject<AppSettings>(file.FullName);
                this.Settings = storedSettings.Object;
            }
            else
            {
                this.Settings = new AppSettings();
            }

            if (string.IsNullOrEmpty(this.Settings.Language))
                this.Settings.Language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Writes a new file holding only the given products' parameters, keyed by id, and replaces
        /// whatever was stored before. If an id appears twice in the sequence, the later entry
        /// wins.
        /// </summary>
        public void SaveProducts(IEnumerable<Product> products)
        {
            var filePath = DiLandRepository.Current.ProductsFile.FullName;

            var storedParams = new StoredProductInfo();

            foreach (var p in products)
            {
                var o = p.GetParams();
                storedParams.Object[p.Id] = o;
            }

            storedParams.SaveTo(filePath);
        }

        /// <summary>
        /// Always writes the custom themes file, so from then on GetThemes reads that file instead
        /// of the default.
        /// </summary>
        public void SaveThemes(IEnumerable<ProductTheme> themes)
        {
            var file = DiLandRepository.Current.CustomThemesFile;

            var storedList = new StoredList<ProductTheme>();
            storedList.Object.AddRange(themes);
            storedList.SaveTo(file.FullName);
        }


        /// <summary>
        /// Serializes obj as XML with DataContractSerializer, using its runtime type, and decodes
        /// the bytes as UTF-8. A null obj throws at GetType.
        /// </summary>
        public string SerializeObj(object obj)
        {
            var ser = new DataContractSerializer(obj.GetType());
            using (var stream = new MemoryStream())
            {
                ser.WriteObject(stream, obj);
                var data = stream.ToArray();
                return Encoding.UTF8.GetString(data, 0, data.Length);
            }
        }



        /// <summary>
        /// Merges Skins/name.xaml from this assembly into the application resources. A null or
        /// empty name is ignored.
        /// </summary>
        private void AddSkin(Application application, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var uri = new Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Skins/" + name + ".xaml", UriKind.Relative);
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = uri;

                application.Resources.MergedDictionaries.Add(dict);
            }
        }

        /// <summary>
        /// Queries the server under PrintSyncObject, then replaces the cache under the cache's own
        /// lock, so readers never wait on the server call.
        /// </summary>
        private void RefreshPrinters()
        {
            List<Printer> printers2 = null;

            lock (this.PrintSyncObject)
            {
                printers2 = this.Server.GetPrinters();
            }

            lock (this.cachedPrinters)
            {
                this.cachedPrinters.Clear();
                this.cachedPrinters.AddRange(printers2);
            }


            // One duplex printer in error is enough to trigger EnsureResendFrontJobs, and it is
            // called at most once per refresh. JobsManager must already exist, so Initialize has
            // to run before StartServices.
            foreach (var p in printers2)
            {
                if (p.IsDuplex && p.Status == PrinterStatus.Error)
                {
                    this.JobsManager.EnsureResendFrontJobs();
                    break;
                }
            }
        }
    }
}
