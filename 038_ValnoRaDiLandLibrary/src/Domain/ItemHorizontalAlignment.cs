using DevExpress.Xpo;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
}
