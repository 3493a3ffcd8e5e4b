/*
 * Wraps one video file on disk for the view. It exposes the file's name, folder, creation time and
 * size, raises size notifications through a FileInfoChangeDetector when Library reports a change,
 * and opens Explorer with the file selected.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using ValviRel.Contracts.Models;
using ValviRel.Helper;

namespace ValviRel.ViewModels
{
    public class TsFile : ViewModelBase, IVideoFile
    {
        FileInfo _fileInfo;
        FileInfoChangeDetector _detector;

        public TsFile(string file)
        {
            _fileInfo = new FileInfo(file);
            _detector = new FileInfoChangeDetector(_fileInfo);
        }

        /// <summary>
        /// Equality and hash both use the full path, so two instances made by separate scans of the
        /// same file compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TsFile && FullName == ((TsFile)obj).FullName;
        }

        public override int GetHashCode()
        {
            return _fileInfo.FullName.GetHashCode();
        }

        public string Name { get { return _fileInfo.Name; } }

        public string Directory { get { return _fileInfo.DirectoryName; } }

        public DateTime CreationTime { get { return _fileInfo.CreationTime; } }

        public string FullName { get { return _fileInfo.FullName; } }

        /// <summary>
        /// Divides the byte count by one billion and rounds to one decimal; for example,
        /// 1,234,567,890 bytes gives 1.2. A file that does not exist gives 0.
        /// </summary>
        public double Size
        {
            get
            {
                if (!_fileInfo.Exists) return 0;
                var sizeGB = _fileInfo.Length / 1000000000D;
                sizeGB = Math.Round(sizeGB, 1);
                return sizeGB;
            }
        }

        /// <summary>
        /// Text form of Size with a GB unit, for example "1.2 GB ".
        /// </summary>
        public string SizeMB { get { return Size + " GB "; } }

        public void OpenContainingFolder()
        {
            try
            {
                Process.Start("explorer.exe", string.Format("/select,\"{0}\"", _fileInfo.FullName));
            }
            catch (Exception ex)
            {
                Views.Toast.MakeText(ex.Message).Show(4000);
            }
        }

        internal void Update()
        {
            _detector.Refresh();
            // Property changes are raised only when the detector reports a new length.
            if (_detector.IsLengthChanged)
            {
                RaisePropertyChanged("SizeMB");
                RaisePropertyChanged("Size");
            }
        }

        public FileInfoChangeDetector Detector { get { return _detector; } }

        public string Extension
        {
            get
            {
                // Text after the last dot; for example, "a.b.ts" gives "ts". A name with no dot
                // returns the whole name.
                return Name.Split('.').LastOrDefault();
            }
        }
    }
}
