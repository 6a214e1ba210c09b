/*
 * Describes a graphic item carrying error, to-prepare and version state, plus a Prepare method.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IGraphicItemToPrepare
    {
        bool HasError { get; set; }
        bool HasToPrepare { get; set; }
        int Version { get; set; }

        void Prepare();
    }
}
