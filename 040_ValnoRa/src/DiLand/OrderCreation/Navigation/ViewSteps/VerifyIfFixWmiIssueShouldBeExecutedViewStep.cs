/*
 * Tries to generate a machine id during pass-through. Any exception sets a flag that makes the
 * step show a fixed message and a single quit action. PassThrough must run before Display, and the
 * flag is never reset, so one failure keeps the step showing for this instance.
 */
using System.Collections.Generic;
using ValnoRa.Base.Licensing.MachineIdGenerators;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifyIfFixWmiIssueShouldBeExecutedViewStep : NextOperationViewStep
    {
        private bool hasToDisplay;

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        public override void PassThrough()
        {
            base.PassThrough();

            try
            {
                DefaultMachineIdGenerator g = new DefaultMachineIdGenerator();
                g.GenerateMachineId();
            }
            catch
            {
                hasToDisplay = true;
            }
        }

        protected override bool Display()
        {
            return hasToDisplay;
        }

        protected override string GetMessage()
        {
            // Unlike the other steps' messages, this is literal text and not a resource key.
            return "An issue occurred. Please execute FixWmiIssue.cmd from program directory.";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Buttons_QuitApplication", DiLandApp.Core.QuitApplication);
        }
    }
}
