using System;
using System.IO;
using PhonebookServer.HttpServer.Server;

namespace PhonebookServer.HttpServer
{
    /// <summary>
    /// Represents a file on a local drive.
    /// </summary>
    [Serializable]
    public class DriveFile : IFile, IResource, IDisposable, IPhysicalResource
    {
        private string path;
        private string name;
        private IDirectory parent;

        /// <summary>
        /// Create a new instance of the file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="parent"></param>
        public DriveFile(string path, IDirectory parent)
            : this(path, parent, true)
        {
        }

        /// <summary>
        /// With checkPath false, the path is stored as given, unnormalised and unchecked. The
        /// caller must supply an absolute path to an existing file.
        /// </summary>
        internal DriveFile(string path, IDirectory parent, bool checkPath)
        {
            if (checkPath)
            {
                // A relative path is resolved against the current working directory before the
                // existence check.
                path = System.IO.Path.GetFullPath(path);
                if (!File.Exists(path))
                    throw new FileNotFoundException(path + " not found");
                if (path.IndexOfAny(System.IO.Path.InvalidPathChars) >= 0)
                    throw new ArgumentException("Path cantains invalid characters.", "path");
            }
            this.path = path;
            this.parent = parent;
        }

        /// <summary>
        /// Returns the absolute path to the file.
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }

        #region IFile Members

        /// <summary>
        /// 局域网电话簿文件请求
        /// </summary>
        /// <param name="request"></param>
        /// <param name="directory"></param>
        public void OnFileRequested(HttpRequest request, IDirectory directory)
        {
            // DateTime.MinValue means the header was absent. Each comparison uses the file's UTC
            // write time; a file that the headers don't hold back is served.
            if (request.IfModifiedSince != DateTime.MinValue && File.GetLastWriteTimeUtc(this.path) < request.IfModifiedSince)
            {
                request.Response.ResponseCode = "304";
            }
            else if (request.IfUnmodifiedSince != DateTime.MinValue && File.GetLastWriteTimeUtc(this.path) > request.IfUnmodifiedSince)
            {
                request.Response.ResponseCode = "412";
            }
            else if (System.IO.Path.GetFileName(path).StartsWith("."))
            {
                // File names starting with a dot are refused.
                request.Response.ResponseCode = "403";
            }
            else
            {
                try
                {
                    // The stream is handed to the response and not disposed here. FileShare.Read
                    // lets other readers open the file but blocks writers while it is open.
                    request.Response.ResponseContent = new FileStream(this.path, FileMode.Open, FileAccess.Read, System.IO.FileShare.Read);
                }
                catch (FileNotFoundException)
                {
                    // The file may have been deleted since construction, which gives 404. Other
                    // I/O errors are logged and give 500.
                    request.Response.ResponseCode = "404";
                }
                catch (IOException e)
                {
                    request.Response.ResponseCode = "500";
                    request.Server.Log.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// 局域网电话簿文件类型
        /// </summary>
        public string ContentType
        {
            get { return PhonebookServer.HttpServer.Server.ContentTypes.GetExtensionType(System.IO.Path.GetExtension(this.path)); }
        }

        #endregion

        #region IResource Members

        /// <summary>
        /// 局域网电话簿文件名称
        /// </summary>
        public string Name
        {
            get
            {
                // A file without a parent has no name. Otherwise the name is computed once and
                // cached.
                if (parent == null)
                    return null;
                if (name == null)
                    name = System.IO.Path.GetFileName(path);
                return name;
            }
        }

        public IDirectory Parent
        {
            get { return this.parent; }
        }

        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion

        public override string ToString()
        {
            // This returns the cached field, which stays null until Name has been read on a file
            // with a parent.
            return name;
        }
    }
}
