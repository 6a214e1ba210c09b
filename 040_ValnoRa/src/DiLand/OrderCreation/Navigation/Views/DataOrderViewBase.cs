/*
 * Gives a view a unit of work through a view manager that calls UpdateData, and optionally re-runs
 * UpdateData on a dispatcher timer while the view is loaded. Derived views set the interval and
 * fill in UpdateData.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp.Components;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  public class DataOrderViewBase : OrderViewBase
  {
    private readonly DispatcherTimer refreshTimer;
    private readonly UnitOfWorkViewManager viewManager;

    public DataOrderViewBase()
        : base(null)
    {
      this.viewManager = new UnitOfWorkViewManager(this, null, this.UpdateData, true);
      TimeSpan refreshInterval = this.GetAutoRefreshInterval();
      // A zero interval leaves the timer null, so loading and unloading skip it.
      if (refreshInterval != TimeSpan.Zero)
      {
        this.refreshTimer = new DispatcherTimer();
        this.refreshTimer.Interval = refreshInterval;
        // Ticks run on the dispatcher's thread.
        this.refreshTimer.Tick += (param0, param1) => this.UpdateData();
      }
    }

    public UnitOfWork UnitOfWork
    {
      get
      {
        return this.viewManager.UnitOfWork;
      }
    }

    protected virtual TimeSpan GetAutoRefreshInterval()
    {
      return TimeSpan.Zero;
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();
      // The timer runs only between load and unload.
      if (this.refreshTimer != null)
      {
        this.refreshTimer.Start();
      }
    }

    protected override void OnUnloaded()
    {
      base.OnUnloaded();
      if (this.refreshTimer != null)
      {
        this.refreshTimer.Stop();
      }
    }

    /// <summary>
    /// Empty by default.
    /// </summary>
    protected virtual void UpdateData()
    {
    }
  }
}
