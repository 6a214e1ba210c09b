using System;
using System.Reflection;
using System.Windows.Browser;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace ValnoRa.Base.Web
{
  /// <summary>
  /// This is an abstract base class, the concrete cookie classes are specified as children of this class.
  /// Declaration of type safe class members that are stored in the cookie are represented by a parent class 
  /// with *value* as fields
  /// Type safe cookies are automatically serialized/de-serialized from browser
  /// </summary>
  public abstract class BrowserCookie
  {
    /// <summary>
    /// Key/value pairs of the cookie, keyed by each field's CookieAttribute name.
    /// </summary>
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    /// <summary>
    /// Filled on first use so the reflection runs once per instance.
    /// </summary>
    private FieldInfo[] _fields;

    /// <summary>
    /// Constructor - deserializes the cookie from the browser
    /// </summary>
    protected BrowserCookie()
    {
      // This runs after the derived class's field initializers but before its constructor body.
      // Stored values therefore override initializers, and the constructor body can still
      // overwrite them.
      Initialize();
    }

    /// <summary>
    /// Name of the cookie.
    /// </summary>
    public string Name
    {
      get
      {

        // find attributes of derived class
        string name = string.Empty;
        // The CookieAttribute on the derived class gives the cookie name. Without one, the name is
        // empty.
        CookieAttribute attribute = (CookieAttribute)Attribute.GetCustomAttribute(GetType(),
                                                            typeof(CookieAttribute));

        if (attribute != null)
        {
          name = attribute.Name;
        }

        return name;
      }
    }

    private IEnumerable<FieldInfo> Fields
    {
      get
      {
        if (this._fields == null)
        {
          // Only public instance fields are mapped, and those without a CookieAttribute are
          // skipped later.
          this._fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        }

        return this._fields;
      }
    }

    /// <summary>
    /// Displays the text representation of this object.
    /// </summary>
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Clears the cookie from the browser.
    /// </summary>
    public void Clear()
    {

      // make the cookie expire now.
      DateTime expiry = DateTime.UtcNow;

      // notice the 'path=/' part.  This is because the cookie
      // javascript-wise is identified by name and path and not
      // just name, so you can have 2 cookies with the same name.
      ((ScriptObject)HtmlPage.Document).SetProperty(
          "cookie",
          string.Format("{0}=; expires={1}; path=/", Name, expiry.ToString("R")));
    }

    /// <summary>
    /// Serialize cookie to the browser
    /// </summary>
    public void Save()
    {
      ((ScriptObject)HtmlPage.Document).SetProperty("cookie", CreateCookieString());
    }

    private string CreateCookieString()
    {
      // Rebuilt from the fields on every save, so the string holds only current non-null field
      // values.
      _values.Clear();
      foreach (FieldInfo field in Fields)
      {
        SetValue(field);
      }

      StringBuilder value = new StringBuilder();

      value.Append(string.Format("{0}=", Name));

      foreach (KeyValuePair<string, string> pair in _values)
      {
        // Pairs are written as Name=k1=v1&k2=v2 without escaping. Keys and values must therefore
        // not contain '&', '=' or ';', the characters they are split on when read.
        value.Append(string.Format("{0}={1}&", pair.Key, pair.Value));
      }

      //strip off last & 
      if (value.Length > 1)
      {
        value.Remove(value.Length - 1, 1);
      }

      //append the path...needed for persisting the cookie after refresh	
      value.Append("; path=/");

      return value.ToString();
    }

    private string GetCookieString()
    {
      string foundCookie = string.Empty;
      // The browser lists cookies as "a=1; b=2", with name and value only.
      string[] cookies = HtmlPage.Document.Cookies.Split(';');
      bool cookieFound = false;

      //search for the cookie we are looking for and simultaneously load the values into a string
      //array
      for (int i = 0; i < cookies.Length && !cookieFound; i++)
      {
        string cookie = cookies[i].Trim();
        string[] pair = cookie.Split('=');
        // Cookie names match ignoring case, and the first match wins.
        if (pair[0].Trim().ToUpper() == Name.ToUpper())
        {
          foundCookie = cookie;
          cookieFound = true;
        }
      }

      return foundCookie;
    }

    private void GetCookieValues(string cookieString)
    {
      int posEqual = cookieString.IndexOf("=");

      if (posEqual >= 0)
      {
        // Everything after the first '=', the one following the cookie name, is the list of pairs.
        string cookieValues = cookieString.Substring(posEqual + 1).Trim();

        foreach (string pair in cookieValues.Split('&'))
        {
          string[] tuple = pair.Split('=');
          // Pairs that do not have exactly one '=' are dropped. A repeated key makes Add throw.
          if (tuple.Length == 2)
          {
            _values.Add(tuple[0], tuple[1]);
          }
        }
      }
    }

    private string GetValue(FieldInfo cookieField)
    {
      string val = null;

      CookieAttribute attribute = (CookieAttribute)Attribute.GetCustomAttribute(
                                                  cookieField, typeof(CookieAttribute));

      if (attribute != null)
      {
        // An absent key gives null, which leaves the field as it was. A key that is present but
        // empty falls back to the attribute's Default.
        if (_values.ContainsKey(attribute.Name))
        {
          val = _values[attribute.Name];

          if (string.IsNullOrEmpty(val))
          {
            //set default val
            val = attribute.Default;
          }
        }
      }

      return val;
    }

    private void Initialize()
    {
      _values.Clear();
      //get the cookie string for this class 
      string cookieString = GetCookieString();

      if (!string.IsNullOrEmpty(cookieString))
      {
        //store the pairs in the collection
        GetCookieValues(cookieString);
        //map values to fields
        SetFieldValues();
      }
    }

    private void SetFieldValues()
    {
      foreach (FieldInfo field in Fields)
      {
        string val = GetValue(field);

        if (val != null)
        {
          // Guid and enums get their own parsing because Convert.ChangeType handles neither. Enum
          // names match ignoring case. A value that fails to convert throws out of the
          // constructor.
          if (field.FieldType == typeof(Guid))
          {
            field.SetValue(this, new Guid(val));
          }
          else if (field.FieldType == typeof(decimal))
          {
            field.SetValue(this, Convert.ToDecimal(val));
          }
          else if (field.FieldType.IsEnum)
          {
            object enumValue = Enum.Parse(field.FieldType, val, true);
            field.SetValue(this, enumValue);
          }
          else if (field.FieldType != typeof(string))
          {
            //cultured convert
            IFormatProvider provider = (IFormatProvider)CultureInfo.CurrentUICulture.GetFormat(field.FieldType);
            object typeSafeValue = Convert.ChangeType(val, field.FieldType, provider);
            field.SetValue(this, typeSafeValue);
          }
          else //strings dont need to be converted
          {
            field.SetValue(this, val);
          }
        }
      }
    }

    private void SetValue(FieldInfo cookieField)
    {
      CookieAttribute attribute = (CookieAttribute)Attribute.GetCustomAttribute(
                                        cookieField, typeof(CookieAttribute));

      if (attribute != null)
      {
        object val = cookieField.GetValue(this);

        if (val != null)
        {
          // The indexer overwrites, so when two fields share a key the later one wins. Null fields
          // are left out.
          _values[attribute.Name] = val.ToString();
        }
      }
    }
  }
}
