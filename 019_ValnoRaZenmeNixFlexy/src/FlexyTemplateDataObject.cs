/*
 * Plain data holders: FlexyDataObject pairs a FrameworkElement and its parent with two callbacks
 * and a DataInfo, whose subclasses carry per-kind values such as angle and opacity or a decorator
 * reference string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.Packaging;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy.Controls;
using ValnoRa.ZenmeNix.Flexy.Effects;
using ValnoRa.ZenmeNix.Flexy.DecoratorFeatures;
using ValnoRa.ZenmeNix.Flexy.ButtonControlExtensions;
using System.Windows.Resources;
using ValnoRa.ZenmeNix.Flexy.ItemViews;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyDataObject
    {
        public FrameworkElement Parent { get; set; }
        public FrameworkElement Control { get; set; }

        /// <summary>
        /// Callback set by the owner; it is null until assigned, so callers must check before
        /// invoking.
        /// </summary>
        public Action<FlexyDataObjectInfo> CopyFrom { get; set; }
        public Action RemoveFromSource { get; set; }

        public FlexyDataObjectInfo DataInfo { get; set; }
        public System.Windows.Media.ImageSource Thumbnail { get; set; }

        public FrameworkElement WorkingAreaItemPreviewControl { get; set; }
    }

    /// <summary>
    /// Empty base type that lets DataInfo hold either branch; readers downcast to reach the values.
    /// </summary>
    public class FlexyDataObjectInfo
    {

    }

    public class FlexyPageItemDataObjectInfo : FlexyDataObjectInfo
    {
        public double Angle { get; set; }
        public double Opacity { get; set; }
    }

    /// <summary>
    /// Keeps the inherited angle and opacity and adds a control reference.
    /// </summary>
    public class FlexyControlDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public FlexyPageItemControl Control { get; set; }
    }

    public class FlexyDecoratorDataObjectInfo : FlexyDataObjectInfo
    {
        public String DecoratorRefId { get; set; }
    }
}
