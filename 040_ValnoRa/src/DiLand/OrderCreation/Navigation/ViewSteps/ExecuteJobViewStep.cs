using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Runs the job from GetJob in an ExecuteJobView, showing the localised GetMessage text, and
    /// by default moves to the next step when the job has run. Going back never lands here.
    /// </summary>
    public abstract class ExecuteJobViewStep : FullControlViewStep
    {
        protected ExecuteJobViewStep()
        {
            this.ForceHideGoingBack = true;
            this.IsIndeterminate = true;
        }

        public virtual ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get { return ExecuteJobViewCancelJobStrategy.NotSupported; }
        }

        public virtual bool CanRetry
        {
            get { return false; }
        }

        protected virtual bool ActivateNextViewOnJobExecuted
        {
            get { return true; }
        }

        protected virtual bool IgnoreExceptions
        {
            get { return false; }
        }

        /// <summary>
        /// Without job progress, true shows a running bar instead of none.
        /// </summary>
        protected bool IsIndeterminate { get; set; }

        public virtual void OnAfterCancel()
        {
        }

        public virtual void OnCancel(Job job)
        {
            job.Cancel();
        }

        protected override FrameworkElement GetOrderContent()
        {
            string message = this.ViewNavigator.ViewState.LocManager.GetString(this.GetMessage());
            this.Logger.Info(message);

            Job job = this.GetJob();
            var view = new ExecuteJobView(message, job, this.GetImage(), this.ActivateNextViewOnJobExecuted, this.IgnoreExceptions, this.IsIndeterminate, this.GetFinalMessage)
                {
                    CancelJobStrategy = this.CancelJobStrategy,
                    CanRetry = this.CanRetry,
                    OnCancel = this.OnCancel,
                    OnAfterCancel = this.OnAfterCancel
                };
            view.SetViewNavigator(this.ViewNavigator);
            return view;
        }

        /// <summary>
        /// A localisation key shown when the job has run; null shows nothing.
        /// </summary>
        protected virtual string GetFinalMessage()
        {
            return null;
        }

        protected virtual BitmapSource GetImage()
        {
            return null;
        }

        protected abstract Job GetJob();

        /// <summary>
        /// The job of this step, for a step that runs it itself (ExecuteMultiJobsViewStep).
        /// </summary>
        public Job GetJobInternal()
        {
            return this.GetJob();
        }

        protected virtual string GetMessage()
        {
            return "S_Texts_Wait";
        }
    }
}
