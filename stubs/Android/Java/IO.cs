// Stands in for the Android device/platform: Java.IO.File and FileOutputStream, working on the device's folder on the local disk.
using System.IO;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        readonly string _path;

        public File(string pathname)
        {
            _path = pathname.Length > 1 ? pathname.TrimEnd('/') : pathname;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent._path, child))
        {
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public bool Exists()
        {
            return System.IO.File.Exists(_path) || Directory.Exists(_path);
        }

        // Creates only the last level: false when it exists already or its parent is missing.
        public bool Mkdir()
        {
            var parent = System.IO.Path.GetDirectoryName(AbsolutePath);
            if (Exists() || parent == null || !Directory.Exists(parent))
            {
                return false;
            }
            Directory.CreateDirectory(_path);
            return true;
        }

        // Deletes a file or an empty folder; false when there is nothing to delete or the folder is not empty.
        public bool Delete()
        {
            if (System.IO.File.Exists(_path))
            {
                System.IO.File.Delete(_path);
                return true;
            }
            if (Directory.Exists(_path) && Directory.GetFileSystemEntries(_path).Length == 0)
            {
                Directory.Delete(_path);
                return true;
            }
            return false;
        }

        // Creates an empty file; false when the name exists already; IOException when its folder is missing.
        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }
            var parent = System.IO.Path.GetDirectoryName(AbsolutePath);
            if (parent == null || !Directory.Exists(parent))
            {
                throw new IOException("No such file or directory");
            }
            using (new FileStream(_path, FileMode.CreateNew))
            {
            }
            return true;
        }

        public override string ToString()
        {
            return _path;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream _stream;

        public FileOutputStream(File file) : this(file, false)
        {
        }

        public FileOutputStream(File file, bool append)
        {
            try
            {
                _stream = new FileStream(file.AbsolutePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                throw new FileNotFoundException(file.AbsolutePath + ": open failed: " + e.Message);
            }
        }

        public void Write(byte[] buffer)
        {
            _stream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        public void Close()
        {
            _stream.Dispose();
        }
    }
}
