using System;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// An order that cannot be processed, with the reason to show.
    /// </summary>
    public class OrderException : Exception
    {
        public OrderException(string message)
            : base(message)
        { }
    }
}
