/*
 * Stores marketing end-user email entries as XPO domain objects, each with a Transferred flag. Two
 * static helpers query them: one checks whether an email is already stored, using its own
 * short-lived session, and one loads the entries whose flag is still false.
 */
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain
{
  [DisplayName(Labels.MarketingEndUserDetailsDisplayName)]
  public class MarketingEndUserDetails : DomainObject
  {
    public MarketingEndUserDetails(Session session) : base(session)
    {
    }

    [DisplayName(Labels.EmailDisplayName)]
    public string Email
    {
      get { return GetPropertyValue<string>("Email"); }
      set { SetPropertyValue("Email", value); }
    }

    [DisplayName("Stato")]
    public bool Transferred
    {
      get { return GetPropertyValue<bool>("Transferred"); }
      set { SetPropertyValue("Transferred", value); }
    }

    /// <summary>
    /// Opens a new Session just for this query and disposes it before returning, so the caller
    /// needs no session; the result is true when at least one stored entry has exactly this Email
    /// value.
    /// </summary>
    public static bool EmailExists(string email)
    {
      bool ret = false;
      using (Session session = new Session())
      {
        ret = session.FindObject<MarketingEndUserDetails>(CriteriaOperator.Parse("Email = ?", email)) != null;
      }

      return ret;
    }

    public static XPCollection<MarketingEndUserDetails> GetItemsToTransfer(Session session)
    {
      // Returns the entries whose Transferred flag is false, loaded through the caller's session.
      return new XPCollection<MarketingEndUserDetails>(session, CriteriaOperator.Parse("Transferred = ?", false));
    }
  }
}
