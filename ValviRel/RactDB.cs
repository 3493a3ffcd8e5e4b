/*
 * Keeps string-keyed values per file path in memory and writes them to that path as indented XML
 * with DataContractSerializer. Open hands out one shared instance per path string from the static
 * _dbMap and loads the file on the first open. Put calls change only memory until Save rewrites
 * the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace ValviRel
{
    public class RactDB
    {
        string path;
        public static Dictionary<string, RactDB> _dbMap = new Dictionary<string, RactDB>();
        // The types deserialize knows are known here too, so values loaded from disk can be saved again.
        List<Type> knownTypes = new List<Type> { typeof(int), typeof(string[]) };
        Dictionary<string, object> _dictionary;
        /// <summary>
        /// A missing file starts an empty store, and the path is kept for Save.
        /// </summary>
        private RactDB(string path)
        {
            if (File.Exists(path))
            {
                _dictionary = deserialize(path);
            }
            else
            {
                _dictionary = new Dictionary<string, object>();
            }
            this.path = path;
        }
        public static RactDB Open(string path)
        {
            if (!_dbMap.ContainsKey(path))
            {
                return _dbMap[path] = new RactDB(path);
            }
            return _dbMap[path];
        }

        /// <summary>
        /// Casts the stored value, so a non-string value under the key throws InvalidCastException.
        /// def only covers a missing key.
        /// </summary>
        public string GetString(string key, string def = "")
        {
            if (_dictionary.ContainsKey(key))
            {
                return (string)_dictionary[key];
            }
            else
            {
                return def;
            }
        }
        /// <summary>
        /// Returns the store, so puts can be chained before Save.
        /// </summary>
        public RactDB PutString(string key, string value)
        {
            _dictionary[key] = value;
            return this;
        }

        public object GetObject(string key, object def = null)
        {
            if (_dictionary.ContainsKey(key))
            {
                return _dictionary[key];
            }
            else
            {
                return def;
            }
        }
        internal RactDB PutObject(string key, object value)
        {
            _dictionary[key] = value;
            // Registers the value's runtime type for the serializer. A null value is stored first
            // and then GetType throws NullReferenceException.
            knownTypes.Add(value.GetType());
            return this;
        }

        public void Save()
        {
            serialize();
        }
        /// <summary>
        /// A value that cannot be written throws to the caller; the file is closed either way.
        /// </summary>
        public void serialize()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes);

            using (XmlWriter xw = XmlWriter.Create(path, new XmlWriterSettings() { Indent = true }))
            {
                serializer.WriteObject(xw, _dictionary);
            }
        }
        /// <summary>
        /// Reads with a fixed list of types. An IOException or SerializationException, for example
        /// from a value of another type in the file, yields an empty dictionary, as does a root
        /// that is not such a dictionary.
        /// </summary>
        public static Dictionary<string, object> deserialize(string path)
        {
            try
            {
                using (XmlReader xr = XmlReader.Create(path))
                {
                    //読み込む
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>), new Type[] { typeof(Dictionary<string, object>), typeof(int), typeof(string[]) });
                    object obj = serializer.ReadObject(xr);
                    if (obj is Dictionary<string, object>)
                    {
                        return (Dictionary<string, object>)obj;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            return new Dictionary<string, object>();
            
        }
    }
}
