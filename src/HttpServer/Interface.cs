using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace PhonebookServer.HttpServer {

	/// <summary>
	/// A directory node in the served tree; children are looked up by name.
	/// </summary>
	public interface IDirectory : IResource, IDisposable {

		IDirectory GetDirectory(string dir);

		IFile GetFile(string filename);

		ICollection GetDirectories();

		ICollection GetFiles();

		/// <summary>
		/// Returns either a file or a subdirectory with the given name.
		/// </summary>
		IResource GetResource(string name);
	}

	public interface IFile : IResource, IDisposable {

		/// <summary>
		/// Executed when the file is requested.
		/// </summary>
		/// <param name="request">Details of the file request.</param>
		/// <param name="directory">The plugin directory.</param>
		void OnFileRequested(Server.HttpRequest request, IDirectory directory);

		/// <summary>
		/// Gets the content type of the file.
		/// </summary>
		/// <value>The content type.</value>
		string ContentType { get; }
	}

	/// <summary>
	/// Implemented by resources backed by a real path on disk.
	/// </summary>
	public interface IPhysicalResource {

		string Path { get; }
	}

	public interface IResource : IDisposable {

		string Name { get; }

		IDirectory Parent { get; }

	}

	/// <summary>
	/// Values start at 1, so 0 matches no image kind.
	/// </summary>
	public enum ImageType {
		Photo = 1,
		Capture = 2,
	}

}
