using System;

namespace ValnoRa.Base.Web
{
  /// <summary>
  /// Attribute to identify a cookie and the expiration settings
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public class CookieAttribute : Attribute
  {
    /// <summary>
    /// Set only through the constructor. On a class it names the cookie; on a field it names the
    /// key inside it. That key's Default applies only when the key is present but empty.
    /// </summary>
    private readonly string _name;

    /// <summary>
    /// Vale di default in caso di mancanza
    /// </summary>
    public string Default { get; set; }

    /// <summary>
    /// Numeo di giorni di validità
    /// </summary>
    public int ExpireDays {get; set; }

    /// <summary>
    /// Name for the cookie - you can supply any name
    /// </summary>
    public string Name
    {
      get { return _name; }
    }


    /// <summary>
    /// Constructor for the class
    /// </summary>
    public CookieAttribute(string name)
    {
      _name = name;
    }
  }
}
