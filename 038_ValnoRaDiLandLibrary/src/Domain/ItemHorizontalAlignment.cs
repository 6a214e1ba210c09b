using DevExpress.Xpo;
using ValnoRa.DiLand.Flexy;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
}
