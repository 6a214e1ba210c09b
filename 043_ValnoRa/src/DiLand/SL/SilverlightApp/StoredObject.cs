/*
 * Wraps an object persisted as DataContractSerializer XML in a text file. One constructor wraps an
 * object in memory; the other reads and deserializes a file and remembers its path for Save. The
 * subclasses fix the payload to a Properties dictionary, a map of Properties, or a list, each with
 * an empty default.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region StoredObject class

    public class StoredObject<T>
    {
        /// <summary>
        /// Set only by the file constructor; for an instance built from an object it stays null, so
        /// such instances must be written with SaveTo.
        /// </summary>
        readonly string file;

        public StoredObject(T obj)
        {
            Object = obj;
        }

        public StoredObject(string file)
        {
            // A missing or malformed file throws here, before the path is stored.
            string str = File.ReadAllText(file);
            Object = StorageUtils.DeserializeObject<T>(str);

            this.file = file;
        }

        public T Object { get; private set; }

        public void SaveTo(string file)
        {
            string str = StorageUtils.SerializeObject(Object);
            File.WriteAllText(file, str);
        }

        public void Save()
        {
            SaveTo(file);
        }
    }



    #endregion

    #region StoredDictionary class

    public class StoredDictionary : StoredObject<Properties>
    {
        public StoredDictionary()
            : base(new Properties())
        {
        }

        public StoredDictionary(string file)
            : base(file)
        {
        }
    }

    #endregion

    #region StoredProductInfo class

    public class StoredProductInfo : StoredObject<Dictionary<string, Properties>>
    {
        public StoredProductInfo()
            : base(new Dictionary<string, Properties>())
        {
        }

        public StoredProductInfo(string file)
            : base(file)
        {
        }
    }

    #endregion

    #region StoredList class

    public class StoredList<T> : StoredObject<List<T>>
    {
        public StoredList() : base(new List<T>())
        {
            
        }

        public StoredList(string file) : base(file)
        {
            
        }
    }

    #endregion
}
