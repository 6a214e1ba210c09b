using System;
using ValnoRa.Base.WindowsApp;

namespace ValnoRa.DiLand.Flexy.Controls
{
    /// <summary>
    /// Argumento del evento que informa de que una pieza de estilo ha sido cortada
    /// </summary>
    public class FlexyCutItemEventArgs : EventArgs
    {
        /// <summary>
        /// No argument is checked, so Format and Object may arrive null.
        /// </summary>
        public FlexyCutItemEventArgs(bool onlyIfNotExsts, string format, FlexyDataObject obj)
        {
            OnlyIfNotExsts = onlyIfNotExsts;
            Format = format;
            Object = obj;
        }

        /// <summary>
        /// Setters are private, so handlers see the values fixed at construction and cannot change
        /// them.
        /// </summary>
        public string Format
        { get; private set; }

        public FlexyDataObject Object
        { get; private set; }

        public bool OnlyIfNotExsts
        { get; private set; }
    }
}
