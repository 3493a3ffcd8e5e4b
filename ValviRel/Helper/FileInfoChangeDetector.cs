/*
 * Snapshots a file's creation time, length, last write time and last access time, and reports
 * which of them differ from the FileInfo's current values. Refresh first copies FileInfo's cached
 * values into the snapshot and then reloads FileInfo, so the Is…Changed properties compare the
 * state before the latest Refresh with the state after it. Reading Length throws
 * FileNotFoundException for a missing file, so construction fails for one.
 */
using System;
using System.IO;

namespace ValviRel.Helper
{
    public class FileInfoChangeDetector
    {
        FileInfo _fileInfo;
        DateTime _creationTime;
        long _length;
        DateTime _lastWriteTime;
        DateTime _lastAccessTime;
        public FileInfoChangeDetector(FileInfo fileInfo)
        {
            if (fileInfo == null)
                throw new ArgumentNullException();

            this._fileInfo = fileInfo;
            this.resetProperties();
        }

        public void Refresh()
        {
            // The order matters. If FileInfo were refreshed first, the snapshot would equal the
            // new values and every property would report false.
            this.resetProperties();
            this._fileInfo.Refresh();
        }

        private void resetProperties()
        {
            this._creationTime = this._fileInfo.CreationTime;
            this._length = this._fileInfo.Length;
            this._lastWriteTime = this._fileInfo.LastWriteTime;
            this._lastAccessTime = this._fileInfo.LastAccessTime;
        }

        public bool IsCreationTimeChanged
        {
            get
            {
                return this._fileInfo.CreationTime != this._creationTime;
            }
        }

        public bool IsLastWriteTimeChanged
        {
            get
            {
                return this._fileInfo.LastWriteTime != this._lastWriteTime;
            }
        }

        public bool IsLastAccessTimeChanged
        {
            get
            {
                return this._fileInfo.LastAccessTime != this._lastAccessTime;
            }
        }

        public bool IsLengthChanged
        {
            get
            {
                return this._fileInfo.Length != this._length;
            }
        }
    }
}
