using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Commands;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    /// <summary>
    /// The menu commands by name (the names of CommandVisibilityHelper), each joined to the task,
    /// step or command that does its job. The kiosk's main view runs them when a menu or view
    /// raises ApplicationCommands.New with the name; a name not here is not handled.
    /// </summary>
    public static class MenuCommands
    {
        private static readonly Dictionary<string, Func<object>> commands = new Dictionary<string, Func<object>>
        {
            { "OrderEnvelopes", () => new OrderEnvelopesViewStep() },
            { "Orders", () => new OrdersViewStep() },
            { "TransferOrders", () => new TransferOrdersViewTask() },
            { "LannelixTransferOrders", () => new LannelixTransferOrdersViewStep() },
            { "SolnovexOrders", () => new SolnovexOrdersViewStep() },
            { "ZenmeNixWebOrders", () => new DiLandWebOrdersViewStep() },
            { "ProcessEventCalmeLiondexPrint", () => new ProcessEventPhotosIndexPrintViewTask() },
            { "SetUpDigitalSignage", () => new EditDigitalSignageSequenceViewStep() },
            { "SetUpOutputProfiles", () => new EditDomainObjectsViewStep("S_Menus_SetUpOutputProfiles", new OutputProfileController()) },
            { "TestConnectivity", () => new VerifyConnectivityCommand() },
            { "ExportDefaultData", () => new ExportDefaultDataCommand() },
            { "OpenOrdersByOperator", () => new OrdersToBeProcessedViewStep() },
            { "SetUpProductPricesByOperator", () => new EditProductPricesViewStep() },
            { "SetUpSettingsByOperator", () => new RelayCommand(source => source.FindAncestor<OrderView>().SetUpParameters("S_Menus_SetUpSettingsByOperator", DiLandApp.Core.SystemSettings.SettingsForTheOperator, null, string.Empty)) },
            { "UpdateBios", () => new BiosUpdateViewTask() },
            { "ShowSoftwareUpdates", () => new RelayCommand(source => System.Diagnostics.Process.Start(DiLandApp.Core.SystemSettings.ReleaseNotesUrl)) },
            { "DownloadSelvaLorOrders", () => new RelayCommand(source => DiLandApp.Core.EnqueueDownloadOrdersJob()) },
        };

        public static bool IsHandled(string name)
        {
            return name != null && commands.ContainsKey(name);
        }

        /// <summary>
        /// What the name runs, made new: an order task, a view step or a command; null for a name
        /// not handled.
        /// </summary>
        public static object Get(string name)
        {
            return IsHandled(name) ? commands[name]() : null;
        }

        /// <summary>
        /// Runs the named command from source: a task, or a step as a task of its own, starts in the
        /// navigator of source (going back, or on past its end, returns there); a command executes
        /// on source. False for a name not handled.
        /// </summary>
        public static bool Execute(string name, DependencyObject source)
        {
            object command = Get(name);
            var step = command as ViewStep<OrderViewState>;
            var task = step != null ? new SimpleViewTask(ViewStepPosition.Current, step) : command as OrderViewTask;
            if (task != null)
            {
                source.GetViewNavigator<OrderViewState>().StartTask(task, false, true);
                return true;
            }

            var relay = command as Command;
            if (relay != null)
            {
                relay.Execute(source);
                return true;
            }

            return false;
        }
    }
}
