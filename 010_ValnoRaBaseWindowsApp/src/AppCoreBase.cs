using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Logging.LoggingServices;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp.IO;
using ValnoRa.Base.WindowsApp.Windows;

namespace ValnoRa.Base.WindowsApp
{
	/// <summary>
	/// Core of a WPF application: Start runs the steps below in order and shows the main window;
	/// closing the main window stops and releases what they made.
	/// </summary>
	public abstract class AppCoreBase
	{
		private readonly Application application;
		private readonly List<IWorker> workers = new List<IWorker>();
		private readonly List<IDisposable> disposableObjects = new List<IDisposable>();
		private string[] args;
		private Mutex singleInstanceMutex;
		/// <summary>
		/// What Restart, Shutdown and Reboot start once the application has exited.
		/// </summary>
		private ProcessStartInfo startOnExit;

		public AppCoreBase(Application application)
		{
			this.application = application;
		}

		public virtual string ApplicationNameAndVersion
		{
			get { return GetApplicationName() + " " + Version; }
		}

		public string ClosingWindowMessage { get; set; }
		public JobProcessor DefaultJobProcessor { get; private set; }
		public FileSystem FileSystem { get; private set; }
		public Logger Logger { get { return LogManager.GetLogger(this); } }
		public JobProcessor LowPriorityJobProcessor { get; private set; }
		/// <summary>
		/// True while the main window is shown; QuitApplication clears it, so only a close the
		/// user asks for is confirmed.
		/// </summary>
		public bool RequestCloseMainWindowConfirmation { get; private set; }
		public string Version { get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); } }

		protected Func<SplashScreen> FastSplashScreenFunc { get; set; }
		protected bool LoggingEnabled { get; set; }
		protected Func<Window> MainWindowFunc { get; set; }
		/// <summary>
		/// Runs jobs of one key in order, of different keys side by side.
		/// </summary>
		protected MultiJobProcessor MultiJobProcessor { get; private set; }
		/// <summary>
		/// Null lets any number of instances run.
		/// </summary>
		protected string SingleInstanceUniqueName { get; set; }
		protected Func<Window> SplashScreenFunc { get; set; }

		public void QuitApplication()
		{
			RequestCloseMainWindowConfirmation = false;
			application.MainWindow.Close();
		}

		public void Reboot()
		{
			QuitAndStart(new ProcessStartInfo("shutdown", "/r /t 0"));
		}

		public void RestartApplication()
		{
			QuitAndStart(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, string.Join(" ", args.Select(a => "\"" + a + "\""))));
		}

		public void Shutdown()
		{
			QuitAndStart(new ProcessStartInfo("shutdown", "/s /t 0"));
		}

		/// <summary>
		/// A second instance with the same SingleInstanceUniqueName exits at once. Any failure while
		/// starting is registered and shown, and the application exits.
		/// </summary>
		public void Start(string[] args)
		{
			this.args = args;
			if (SingleInstanceUniqueName != null)
			{
				bool createdNew;
				singleInstanceMutex = new Mutex(true, SingleInstanceUniqueName, out createdNew);
				if (!createdNew)
				{
					singleInstanceMutex = null;
					application.Shutdown();
					return;
				}
			}
			if (!LoggingEnabled)
			{
				ServiceManager.AddService(new NullLoggingService());
			}
			application.Exit += WhenApplicationExit;
			application.DispatcherUnhandledException += WhenApplicationDispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += WhenCurrentDomainUnhandledException;

			SplashScreen fastSplashScreen = FastSplashScreenFunc != null ? FastSplashScreenFunc() : null;
			Window splashScreen = null;
			try
			{
				if (fastSplashScreen != null)
				{
					fastSplashScreen.Show(false);
				}
				AddApplicationResources(uri => application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri }));
				CreateBaseApplicationServices();
				splashScreen = SplashScreenFunc != null ? SplashScreenFunc() : null;
				if (splashScreen != null)
				{
					splashScreen.Show();
				}
				if (!CreateDataLayer())
				{
					application.Shutdown();
					return;
				}
				CreateApplicationServices();
				AddDisposableObjects(disposableObject => { if (disposableObject != null) disposableObjects.Add(disposableObject); });
				AddStartupJobs(job => job.Execute());
				AddWorkers(worker => { if (worker != null) workers.Add(worker); });
				workers.ForEach(worker => worker.Start());
				AddStartupAsyncJobs(job => DefaultJobProcessor.Enqueue(job));
				var scheduler = new JobScheduler();
				disposableObjects.Add(scheduler);
				AddScheduledJobs(scheduler);

				application.MainWindow = MainWindowFunc();
				application.MainWindow.Closed += WhenMainWindowClosed;
				application.MainWindow.Show();
				RequestCloseMainWindowConfirmation = true;
			}
			catch (Exception e)
			{
				RegisterException(e);
				MessageBox.Show(e.ToString());
				application.Shutdown();
			}
			finally
			{
				if (fastSplashScreen != null)
				{
					fastSplashScreen.Close(TimeSpan.Zero);
				}
				if (splashScreen != null)
				{
					splashScreen.Close();
				}
			}
		}

		protected abstract void AddApplicationResources(Action<Uri> add);

		/// <summary>
		/// Disposed, in the order added, after the exit jobs and the data layer; nulls are skipped,
		/// as in AddWorkers.
		/// </summary>
		protected virtual void AddDisposableObjects(Action<IDisposable> add)
		{
			add(DefaultJobProcessor);
			add(LowPriorityJobProcessor);
			add(MultiJobProcessor);
		}

		protected virtual void AddExitJobs(Action<Job> add) { }
		protected virtual void AddScheduledJobs(JobScheduler scheduler) { }
		/// <summary>
		/// Queued on DefaultJobProcessor once the workers run.
		/// </summary>
		protected virtual void AddStartupAsyncJobs(Action<Job> add) { }
		/// <summary>
		/// Run one by one on the UI thread before the workers start.
		/// </summary>
		protected virtual void AddStartupJobs(Action<Job> add) { }

		protected virtual void AddWorkers(Action<IWorker> add)
		{
			add(DefaultJobProcessor);
			add(LowPriorityJobProcessor);
			add(MultiJobProcessor);
		}

		protected virtual void CreateApplicationServices() { }

		protected virtual void CreateBaseApplicationServices()
		{
			FileSystem = FileSystem.Load(GetFileSystemStream());
			DefaultJobProcessor = new JobProcessor { Logger = LogManager.GetLogger("DefaultJobProcessor") };
			LowPriorityJobProcessor = new JobProcessor { Logger = LogManager.GetLogger("LowPriorityJobProcessor"), ThreadPriority = ThreadPriority.Lowest };
			MultiJobProcessor = new MultiJobProcessor();
		}

		/// <summary>
		/// False stops the start and exits the application.
		/// </summary>
		protected abstract bool CreateDataLayer();
		protected virtual void DestroyDataLayer() { }
		protected abstract string GetApplicationName();
		protected abstract Stream GetFileSystemStream();

		protected virtual void RegisterException(Exception exception)
		{
			Logger.Error(exception);
		}

		private void QuitAndStart(ProcessStartInfo processStartInfo)
		{
			startOnExit = processStartInfo;
			QuitApplication();
		}

		/// <summary>
		/// Stops the workers, runs the exit jobs, closes the data layer and disposes; behind a
		/// ClosingWindow with ClosingWindowMessage when one is set.
		/// </summary>
		private void WhenMainWindowClosed(object sender, EventArgs e)
		{
			var exitJob = new RelayJob(() =>
			{
				workers.ForEach(worker => worker.Stop());
				AddExitJobs(job => job.Execute());
				DestroyDataLayer();
				disposableObjects.ForEach(disposableObject => disposableObject.Dispose());
			});
			if (ClosingWindowMessage != null)
			{
				new ClosingWindow(ClosingWindowMessage, exitJob).ShowDialog();
			}
			else
			{
				exitJob.Execute();
			}
		}

		private void WhenApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Handled, so the kiosk keeps running after the error is registered.
			RegisterException(e.Exception);
			e.Handled = true;
		}

		private void WhenApplicationExit(object sender, ExitEventArgs e)
		{
			if (singleInstanceMutex != null)
			{
				singleInstanceMutex.ReleaseMutex();
			}
			if (startOnExit != null)
			{
				Process.Start(startOnExit);
			}
		}

		private void WhenCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			RegisterException(e.ExceptionObject as Exception);
		}
	}
}
