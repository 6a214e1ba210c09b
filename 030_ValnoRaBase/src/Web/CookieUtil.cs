using System;
using System.Windows.Browser;
using System.Text;


namespace ValnoRa.Base.Web
{
  /// <summary>
  ///     This class provide some static methods for accessing cookies.  By cookies, I
  ///     mean cookies that contain values less than 4K.
  /// </summary>
  public class CookieUtil
  {
    /// <summary>
    ///     This function gets the value of a key in a cookie for a specific
    ///     definition of specific cookiename and field name (key).
    /// </summary>
    /// <param name="cookiename">The cookie name</param>
    /// <param name="key">The field name</param>
    /// <returns>A string representing the field, key, in the cookie, cookiename</returns>
    public static string GetCookieField(string cookiename, string key)
    {
      // An empty string is returned both when the key is missing and when its value is empty.
      string foundvalue = "";
      // Cookie and key names match ignoring case here, unlike in SetCookieField.
      string ukey = cookiename.ToUpper();
      string ktofind = key.ToUpper();

      string[] cks = HtmlPage.Document.Cookies.Split(';');

      //Iterate through the document cookies and look for one with a cookiename with ukey
      for (int i = 0; (i < cks.Length) && (string.IsNullOrEmpty(foundvalue)); i++)
      {
        string curc = cks[i].Trim();

        string[] ancbyval = curc.Split('=');

        if (ancbyval[0].Trim().ToUpper() == ukey) // we found the cookie that matches the cookiename
        {
          // The cookie is read as "name=key1=v1&key2=v2". The first segment splits into three
          // parts and the later ones into two.
          string[] nvpair = cks[i].Split('&');

          //Iterate through the cookie name value pairs looking for a name that that matches the key to find
          for (int n = 0; (n < nvpair.Length) && (string.IsNullOrEmpty(foundvalue)); n++)
          {
            // An empty value does not stop the search, so a later duplicate key can still match.
            string curnvpair = nvpair[n].Trim();

            string[] namevalue = curnvpair.Split('=');

            if (namevalue.Length == 2) //Cookie with more than two pairs of name value
            {
              if (namevalue[0].Trim().ToUpper() == ktofind) // we found the key in the cookie
              {
                foundvalue = namevalue[1];
              }
            }
            else if (namevalue.Length == 3) //Cookie with only a cookie name and a cookie value
            {
              // The first segment holds the cookie name, its first key and that key's value.
              if ((namevalue[0].Trim().ToUpper() == ukey) && (namevalue[1].Trim().ToUpper() == ktofind))
              {
                // we found the key in the cookie
                foundvalue = namevalue[2];
              }
            }
          } //End of iterate thru name value pairs
        }
      } //End of iterate thru cookies

      return foundvalue;
    } //End of function GetCookieField

    /// <summary>
    ///     This function sets the value of a key in a cookie for a specific
    ///     definition of specific cookiename and field name (key), specifying an expiration date,
    ///     assuming a path of "/".
    /// </summary>
    /// <param name="cookiename">The cookie name</param>
    /// <param name="key">The field name</param>
    /// <param name="value">The value for the field</param>
    /// <param name="expires">Expiration date of the cookie</param>
    public static void SetCookieField(string cookiename, string key, string value, DateTime expires)
    {
      // Uses path "/", no domain, and no secure flag.
      SetCookieField(cookiename, key, value, expires, "/", null, false);
    } //End of function SetCookieField

    /// <summary>
    ///     This function sets the value of a key in a cookie for a specific
    ///     definition of specific cookiename and field name (key), specifying an expiration date,
    ///     path, and domain parameters
    /// </summary>
    /// <param name="cookiename">The cookie name</param>
    /// <param name="key">The field name</param>
    /// <param name="value">The value for the field</param>
    /// <param name="expires">Expiration date of the cookie</param>
    /// <param name="path"> The path for the cookie</param>
    /// <param name="domain"> The domain for the cookie</param>
    /// <param name="isSecure"> has the secure caveat or not </param>
    public static void SetCookieField(string cookiename, string key, string value, DateTime expires, string path,
                                      string domain,
                                      bool isSecure)
    {
      // The browser only exposes name=value, so expiry, path, domain and secure are written again
      // on every update.
      string expiration = string.Format(";expires={0}", expires.ToString("R"));
      string pathString = ((path != null) ? string.Format(";path={0}", path) : "");
      string domainString = ((domain != null) ? string.Format(";domain={0}", domain) : "");
      string secureString = (isSecure ? ";secure" : "");

      //First get the current doc cookies
      string[] cks = HtmlPage.Document.Cookies.Split(';');

      bool foundcookiename = false;

      //Iterate through the document cookies looking for a cookiename that has a valued that matches key
      for (int i = 0; (i < cks.Length) && !foundcookiename; i++)
      {
        string curc = cks[i].Trim();

        string[] ancbyval = curc.Split('=');

        // This is an exact, case-sensitive match, unlike in GetCookieField.
        if (ancbyval[0].Trim() == cookiename) //This is the cookiename we are looking for
        {
          foundcookiename = true;
          bool foundkeyval = false;
          StringBuilder tosetvalue = new StringBuilder();

          // "prefs=lang=it&theme=dark" with key theme and value light becomes
          // "prefs=lang=it&theme=light", followed by the attributes.
          string[] nvpair = curc.Split('&');

          //Iterate through the cookie name value pairs looking for a name that that matches the key to set
          for (int n = 0; (n < nvpair.Length); n++)
          {
            string curnvpair = nvpair[n].Trim();

            string[] namevalue = curnvpair.Split('=');

            // Segments that split into anything other than two or three parts are left out of the
            // rewritten cookie.
            if (namevalue.Length == 2) //Cookie with more than one pair of names and values
            {
              if (namevalue[0].Trim() == key) //This is the namevalue pair we want to set
              {
                foundkeyval = true;
                namevalue[1] = value; //Set the value
              }

              // Later segments are rewritten trimmed, each with a leading '&'.
              tosetvalue.Append(string.Format(@"&{0}={1}", namevalue[0].Trim(), namevalue[1].Trim()));
            }
            else if (namevalue.Length == 3) //Cookie with only one cookie name and cookie value
            {
              if (namevalue[1].Trim() == key) //This is the namevalue pair we want to set
              {
                foundkeyval = true;
                namevalue[2] = value; //Set the value
              }

              // This segment carries the cookie name, so it is written first with no '&'.
              tosetvalue.Append(string.Format(@"{0}={1}={2}", namevalue[0], namevalue[1], namevalue[2]));

              //What I did here was to treat the first cookie name and value independently so that the none or single cookie name and value
              //is recombined in place.
            }
          } //End of for iterating through name value pairs

          if (!foundkeyval) //The key value pair is nonexistent, so we append it to the existing cookie
          {
            // A missing key is appended after the existing pairs.
            tosetvalue.Append(string.Format(@"&{0}={1}", key, value));
          }

          tosetvalue.Append(expiration);
          tosetvalue.Append(pathString);
          tosetvalue.Append(domainString);
          tosetvalue.Append(secureString);

          //put the new cookie value back to the client document
          ((ScriptObject)HtmlPage.Document).SetProperty("cookie", tosetvalue.ToString());
        }
      }

      if (!foundcookiename) //We did not find an existing cookie that has the name we are looking for
        //So we create a new cookie.
      {
        // A new cookie uses the same layout, e.g. "prefs=theme=light;expires=...;path=/".
        string tosetvalue = string.Format("{0}={1}={2}{3}{4}{5}{6}", cookiename, key, value, expiration, pathString,
                                          domainString, secureString);
        ((ScriptObject)HtmlPage.Document).SetProperty("cookie", tosetvalue);
      }
    } //End of function SetCookieField

  } //End of class CookieUtil.
}
