using System.Collections;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Noritsu
{
  /// <summary>
  /// Descrittore di profili output Noritsu.
  /// </summary>
  public class NoritsuOutputProfileDescriptor : OutputProfileDescriptor
  {
    #region Public members

    /// <summary>
    /// Recupera l'identificativo univoco del profilo di output.
    /// </summary>
    /// <value>Una stringa contenente l'identificativo univoco.</value>
    public override string UniqueId
    {
      // Must stay constant across releases: a changed id would no longer match profiles already
      // stored under this descriptor.
      get
      {
        return "cd6379e1-928f-4f24-850a-06fc51bafa99";
      }
    }

    /// <summary>
    /// Recupera il nome del profilo di output.
    /// </summary>
    /// <value>Una stringa contenente il nome.</value>
    public override string Name
    {
      get
      {
        return "Noritsu";
      }
    }

    #region CustomProperties

    /// <summary>
    /// Recupera l'elenco delle proprietà custom del profilo di output.
    /// </summary>
    /// <returns>Un array di <see cref="ProfilePropertyInfo"/>.</returns>
    public override ProfilePropertyInfo[] GetCustomProperties()
    {
      // The key strings are the names under which values arrive in the customProperties table
      // passed to CreateOutputProfile, so renaming one orphans saved values.
      return new ProfilePropertyInfo[]{
        new ProfilePropertyInfo("Folder", "Cartella di destinazione", @"C:\Noritsu", true, ProfilePropertyType.Folder),
        new ProfilePropertyInfo("QuantityOnFileName", "Scrivi la quantità nel nome del file", true, true, ProfilePropertyType.BoolType),
        new ProfilePropertyInfo("DefaultDisplayFill", "Disegna il ritaglio di default", true, true, ProfilePropertyType.BoolType),
      };
    }

    /// <summary>
    /// Recupera l'elenco delle proprietà custom del prodotto del profilo di output.
    /// </summary>
    /// <returns>Un array di <see cref="ProfilePropertyInfo"/>.</returns>
    public override ProfilePropertyInfo[] GetProductCustomProperties()
    {
      // Per-product setting with an empty default, so a product has no channel until one is
      // entered even though the property is typed as an integer.
      return new ProfilePropertyInfo[]{
        new ProfilePropertyInfo("Channel", "Channel", string.Empty, true, ProfilePropertyType.IntType)
      };
    }

    #endregion

    /// <summary>
    /// Esegue le operazioni specifiche per inizializzare il profilo di output.
    /// </summary>
    /// <param name="name">Il nome del profilo da inizializzare.</param>
    /// <param name="customProperties">Le proprietà custom del profilo da inizializzare.</param>
    /// <returns>Il profilo inizializzato.</returns>
    public override OutputProfile CreateOutputProfile(string name, Hashtable customProperties)
    {
      // Any configuration check is left to the profile itself: the table is handed over unchanged
      // and may lack some keys.
      return new NoritsuOutputProfile(name, customProperties);
    }

    #endregion
  }
}
