using DevExpress.Xpo;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
}
