/*
 * Enumerations for order, product, printing and statistics settings, used as typed option values
 * by the domain classes; the file holds only enum declarations and no behaviour.
 */
using System.Resources;

using DevExpress.Xpo;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
    public enum EventInfoType
    {
        Info,
        Warning,
        Error
    }

    public enum ProductProcessType
    {
        /// <summary>
        /// Values are given explicitly, so reordering these members does not change their stored
        /// numbers.
        /// </summary>
        Local = 0,
        Remote = 1,
    }

    public enum Contrast
    {
        Normal,
        Light,
        Dark
    }

    public enum CompositionPrintType
    {
        Fit,
        Fill
    }

    public enum CustomerSource
    {
        Normal,
        Internet
    }

    public enum OrderPriceMode
    {
        OrderQuantity,
        OrderPages,
        OrderPrints
    }

    public enum FixFeeType
    {
        Sum,
        Min,
        Max
    }

    public enum LoadFromFolderPostOperation
    {
        None,
        SetAsImported,
        Delete
    }

    public enum OrderProcessType
    {
        Sync,
        Async
    }

    public enum ProductType
    {
        Normal,
        Event,
        Frame,
        Internet,
        InternetEvents
    }

    public enum GutterPosition
    {
        Top,
        Bottom,
        Right,
        Left
    }

    public enum OutputProfileUsage
    {
        DefaultOutputProfile,
        FirstAvailableOutputProfile
    }

    public enum PrintType
    {
        Default,
        FitImage,
        FillImage,
        SimpleWallet,
        ComplexWallet,
        SamplePrint,
        PrintWithBorder,
        Multi,
        Composition,
        Gadget
    }

    public enum OrderStatus
    {
        Created,
        /// <summary>
        /// Created stays 0 and Completed is set to 2, so 1 is unused; each later member counts on
        /// from there, giving Processing 3, Processed 4, and so on up to Error 12. Inserting or
        /// moving a member after Completed shifts every number that follows it.
        /// </summary>
        Completed = 2,
        Processing,
        Processed,
        Delivered,
        Canceled,
        Archived,
        Deliverable,
        Queued,
        Paused,
        Adjust,
        Error
    }

    public enum OrderTerminationCause
    {
        None,
        Completed,
        ServiceError,
        SystemFailure,
        CanceledByUser,
        Timeout,
        CanceledByOperator
    }

    public enum OrderType
    {
        Prints,
        Burn,
        Video,
        Composition
    }
}
