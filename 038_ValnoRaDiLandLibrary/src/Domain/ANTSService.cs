/*
 * Lists ANTS service variants. Each StringValue attribute holds a display name, except Undefined,
 * which holds an S_ prefixed key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum ANTSService
    {
        [StringValue("Easyephoto")] Easyephoto,
        [StringValue("Portail Photographe V1")] FNP,
        [StringValue("Portail Photographe")] FNPv2,
        [StringValue("Easyephoto V2")] Easyephotov2,
        [StringValue("S_Texts_Undefined")] Undefined
    }
}
