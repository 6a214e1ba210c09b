/*
 * Animation entry in the digital-signage tree: a presenter that holds child resources, shows a
 * fixed localized header and exposes only the date-range and repetition fields.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using DigitalSignageSdk = ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_DigitalSignageAnimation_SingularName")]
    [DomainObject("S_Config_DigitalSignageAnimation_SingularName", "", "")]
    public class DigitalSignageAnimation : DigitalSignageMultiResourcePresenter
    {
        public override string Header
        {
            get
            {
                return LocManager.GetString("S_Config_DigitalSignageAnimation_SingularName");
            }
        }

        public override string GetFields()
        {
            return "MinDate+MaxDate,Repetitions+Frequence";
        }

        public DigitalSignageAnimation(Session session)
            : base(session)
        { }

        /// <summary>
        /// The base presenter casts this object to the SDK multi-resource presenter and fills it
        /// with its valid children, so the type returned here must derive from that presenter.
        /// </summary>
        protected override DigitalSignageSdk.DigitalSignageResource CreateDigitalSignageResource()
        {
            return new DigitalSignageSdk.DigitalSignageAnimation();
        }
    }
}
