using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ValnoRa.Common;
using ValnoRa.Common.Activation;
using ValnoRa.Common.Collections;
using ValnoRa.Common.Threading;
using Xunit;

namespace Common.Tests
{
	public class CommonTests
	{
		class CountingWorker : WorkerThread
		{
			public bool Fail, Loop, RolledBack;
			public readonly ConcurrentBag<int> Progress = new ConcurrentBag<int>();
			public readonly ManualResetEvent Ended = new ManualResetEvent(false);

			public CountingWorker()
			{
				ProgressChanged += (s, e) => { if (e.Operation == "count" && e.ProgressMaximum == 100) Progress.Add(e.ProgressValue); };
				Terminated += (s, e) => Ended.Set();
			}

			protected override string GetOperation() { return "count"; }

			protected override void DoWork()
			{
				if (Fail) throw new InvalidOperationException("boom");
				// Cumulative counts 30..150: the last two go over the maximum.
				for (int i = 1; i <= 5; i++) IncDiffProgressValue(i * 30);
				while (Loop) { CheckForSafeTerminate(); Thread.Sleep(10); }
			}

			protected override void Rollback() { RolledBack = true; }
		}

		[Fact]
		public void WorkerReportsProgressAndCompletes()
		{
			var w = new CountingWorker();
			w.Start();
			Assert.True(w.Ended.WaitOne(10000));
			Assert.True(SpinWait.SpinUntil(() => w.Progress.Count == 6, 10000));
			Assert.Equal(new[] { 0, 30, 60, 90, 100, 100 }, w.Progress.OrderBy(v => v));
			Assert.Equal(WorkerThreadTerminationMethod.Completed, w.TerminationMethod);
			Assert.False(w.RolledBack);
		}

		[Fact]
		public void WorkerStopsOnRequestAndFailsOnError()
		{
			var w = new CountingWorker { Loop = true, SafeTerminateTimeout = 10000 };
			w.Start();
			Assert.True(SpinWait.SpinUntil(() => w.Progress.Count == 6, 10000));
			w.SafeTerminate();
			Assert.True(w.Ended.WaitOne(10000));
			Assert.Equal(WorkerThreadTerminationMethod.Terminated, w.TerminationMethod);
			Assert.IsType<WorkerThreadTerminateException>(w.ThrownException);
			Assert.True(w.RolledBack);

			var f = new CountingWorker { Fail = true };
			f.Start();
			Assert.True(f.Ended.WaitOne(10000));
			Assert.Equal(WorkerThreadTerminationMethod.Failed, f.TerminationMethod);
			Assert.IsType<InvalidOperationException>(f.ThrownException);
			Assert.True(f.RolledBack);
		}

		[Fact]
		public void PaginatedListSplitsIntoPages()
		{
			var list = new PaginatedList(2, 5);
			Assert.Equal(1, list.PageCount);
			for (int i = 0; i < 23; i++) list.Add(i);
			Assert.Equal(3, list.PageCount);
			Assert.Equal(Enumerable.Range(10, 10), list.GetPageRange(1).Cast<int>());
			Assert.Equal(new[] { 20, 21, 22 }, list.GetPageRange(2).Cast<int>());
		}

		[Fact]
		public void NoLicenceOrAnInvalidOneIsNotActivated()
		{
			// Beside the test host no licence exists for a new product name; this path writes nothing.
			Assert.True(ActivationHelper.GetActivationResult("Test" + Guid.NewGuid().ToString("N"), null, true, false).NonActivated);

			string lic = Path.GetTempFileName();
			var activator = new LicenseActivator(lic, "ValnoRa", "Test");
			File.WriteAllText(lic, "not a licence");
			Assert.Equal(-1, activator.GetActivation());
			// A well-formed licence is read; checking its code is the native library's (not here).
			CommonHelper.SerializeToXmlFile(new LicenseInfo { RegistrationCode = "0123456789ABCDEF" }, lic);
			Assert.Equal("0123456789ABCDEF", activator.GetActivationCode());
			File.Delete(lic);

			// A demo enables options 1 to 16; not activated enables none.
			Assert.True(new ActivationResult(ActivationResultType.Demo).OptionEnabled(16));
			Assert.False(new ActivationResult(ActivationResultType.Demo).OptionEnabled(17));
			Assert.False(new ActivationResult(ActivationResultType.NonActivated).OptionEnabled(1));
		}
	}
}
