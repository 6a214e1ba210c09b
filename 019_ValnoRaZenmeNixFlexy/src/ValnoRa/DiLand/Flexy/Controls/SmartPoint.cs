/*
 * A trajectory point pairing a Value with a Position, where sorting compares Value alone and
 * ignores Position.
 */
using System;

using System.Windows;

using System.Xml.Serialization;

namespace ValnoRa.DiLand.Flexy.Controls
{
    /// <summary>
    /// Define el punto de una trayectoria
    /// </summary>
    public struct SmartPoint : IComparable
    {
        public double Position;
        public double Value;

        /// <summary>
        /// Arguments go value first, then position, which is the reverse of the field order above.
        /// </summary>
        public SmartPoint(double value, double position)
        {
            Value = value;
            Position = position;
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // Unboxing throws if obj is null or not a SmartPoint.
            SmartPoint c = (SmartPoint)obj;
            return this.Value.CompareTo(c.Value);
        }

        #endregion IComparable Members

    }
}
