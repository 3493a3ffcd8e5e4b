/*
 * Describes a watched folder, with its path and whether subfolders are included, as a bindable
 * object that raises change notifications. TargetFolderList turns lists of these folders into XML
 * and back with DataContractSerializer. The serializer reads and writes the private fields marked
 * DataMember, so the contract names Path and IncludeSubdirectories must stay unchanged for saved
 * data to load. On a SerializationException, Serialize returns null and Deserialize returns an
 * empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ValviRel.ViewModels;
using ValviRel.Contracts;
using ValviRel.Contracts.Models;

namespace ValviRel
{
    [DataContract(Name = "TargetFolder")]
    public class TargetFolder : ViewModelBase, ITargetFolder
    {
        [DataMember(Name = "Path")]
        private string _path = null;
        [DataMember(Name = "IncludeSubdirectories")]
        private bool _includeSubdirectories = false;

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // The notification is raised only on a real change, so assigning the same path
                // again raises nothing.
                if (_path != value)
                {
                    _path = value;
                    RaisePropertyChanged("Path");
                }
            }
        }

        public bool IncludeSubdirectories
        {
            get
            {
                return _includeSubdirectories;
            }
            set
            {
                if (_includeSubdirectories != value)
                {
                    _includeSubdirectories = value;
                    RaisePropertyChanged("IncludeSubdirectories");
                }
            }
        }
    }

    public static class TargetFolderList
    {
        public static string Serialize(IEnumerable<TargetFolder> targetFolders)
        {
            // The root contract is List<TargetFolder>, the same type Deserialize expects.
            DataContractSerializer serializer = new DataContractSerializer(typeof(List<TargetFolder>));
            StringBuilder sb = new StringBuilder();
            try
            {
                var writer = System.Xml.XmlWriter.Create(sb);
                // Written as the List the serializer expects, whatever sequence is passed.
                serializer.WriteObject(writer, targetFolders.ToList());
                // Close flushes the writer into sb, so sb holds the complete XML only after this
                // call.
                writer.Close();
            }
            catch (SerializationException)
            {
                // Only SerializationException is turned into null; other exceptions go to the
                // caller.
                return null;
            }

            return sb.ToString();
        }

        public static IEnumerable<TargetFolder> Deserialize(string data)
        {
            // A null data string makes StringReader throw here, outside the try.
            var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(data));
            DataContractSerializer serializer = new DataContractSerializer(typeof(List<TargetFolder>), new Type[] { typeof(TargetFolder) });
            try
            {
                object obj = serializer.ReadObject(reader);

                // Any other root type falls through to the empty result instead of failing a cast.
                if (obj is List<TargetFolder>)
                    return (List<TargetFolder>)obj;
            }
            catch (SerializationException)
            {
            }

            // The empty result is shared by bad data and by a failed read.
            return Enumerable.Empty<TargetFolder>();
        }
    }
}
