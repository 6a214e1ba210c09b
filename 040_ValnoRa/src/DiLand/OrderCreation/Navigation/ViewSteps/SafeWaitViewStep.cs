using System;
using ValnoRa.Base.Jobs;
using System.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View Step che permette di mostrare uno ViewStep che aspetta un certo tempo prima di mandare avanti lo stato.
    /// </summary>
    internal class SafeWaitViewStep : ExecuteJobViewStep
    {
        #region Fields (1) 
        private readonly TimeSpan duration;
        #endregion Fields 

        #region Constructors (1) 
        public SafeWaitViewStep(TimeSpan duration)
        {
            this.duration = duration;
        }
        #endregion Constructors 

        #region Overrides (1) 
        protected override Job GetJob()
        {
            return new SafeWaitJob(duration);
        }
        #endregion Overrides 

        /// <summary>
        /// Classe interna usata per gestire il delay come un Job e mostrare la progress bar
        /// </summary>
        private class SafeWaitJob : Job
        {
            #region Fields (2) 

            /// <summary>
            /// The wait is split into 20 steps so the progress bar moves 20 times.
            /// </summary>
            private const int division = 20;

            private readonly TimeSpan duration;
            #endregion Fields 

            #region Constructors (1) 
            public SafeWaitJob(TimeSpan duration)
            {
                this.duration = duration;
            }
            #endregion Constructors 

            #region Properties (1) 

            public override bool ProgressSupported
            {
                get { return true; }
            }
            #endregion Properties 

            #region Overrides (2) 

            protected override int GetProgressMaximum()
            {
                return division;
            }

            protected override void OnExecute()
            {
                for (int i = 0; i < division; i++)
                {
                    // Each step sleeps duration/20 ms with integer division; for 1 second that is
                    // 50 ms, and under 20 ms the sleeps are 0.
                    Thread.Sleep((int)duration.TotalMilliseconds / division);
                    IncrementProgressValue(1);
                    // Checking the status after each step lets the wait stop between steps.
                    CheckStatus(true);
                }
            }
            #endregion Overrides 
        }
    }
}
