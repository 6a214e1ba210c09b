using System.Windows;
using System.Resources;
using System.IO;
using Microsoft.Win32;
using System.Printing;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.IO
{
    /// <summary>
    /// Extends <see cref="FileSystemInfo"/>; provides easy data access for file system objects.
    /// </summary>
    public abstract class FileSystemInfoEx
    {
        /// <summary>   
        /// Initializes a new instance of the <see cref="FileSystemInfoEx"/> class.   
        /// </summary>   
        public FileSystemInfoEx(string fullName)
        {
            FullName = fullName;
        }

        /// <summary>   
        /// Gets or sets the attributes.   
        /// The <see cref="FileSystemInfoEx"/> that are set cannot be reset .
        /// </summary>
        public abstract FileAttributes Attributes { get; set; }

        /// <summary>   
        /// Gets the extension.   
        /// </summary> 
        public string Extension
        {
            get { return Path.GetExtension(FullName); }
        }

        /// <summary>   
        /// Gets a value indicating whether the filesystem entry exists.   
        /// </summary>   
        /// <value><c>true</c> if the filesystem entry exists; otherwise, <c>false</c>.</value>   
        public abstract bool Exists { get; }

        /// <summary>   
        /// Gets the full name.   
        /// </summary>   
        public string FullName { get; protected set; }

        /// <summary>   
        /// Gets the name of the file system entry.
        /// </summary> 
        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        /// <summary>   
        /// Gets the name of the file without extension.   
        /// </summary>   
        public string NameWithoutExtension
        {
            get { return Path.GetFileNameWithoutExtension(FullName); }
        }

        /// <summary>   
        /// Gets the parent directory of a specified subdirectory.   
        /// </summary>   
        public DirectoryInfoEx Parent
        {
            // The parent directory is built from FullName alone. For a root path GetDirectoryName
            // returns null, which is passed through to DirectoryInfoEx.
            get { return new DirectoryInfoEx(Path.GetDirectoryName(FullName), true); }
        }

        /// <summary>   
        /// Gets the length of the current <see cref="FileSystemInfoEx"/>.   
        /// </summary>   
        /// <param name="unit">The unit for the returned length.</param>   
        /// <returns>value for how many blocks of length <paramref name="unit"/> the file takes up.</returns>
        public abstract double GetLength(FileSystemLengthUnit unit);

        /// <summary>   
        /// Gets the root portion.   
        /// </summary> 
        public string Root
        {
            get { return Path.GetPathRoot(FullName); }
        }

        /// <summary>
        /// Provides <see cref="Name"/> with its extension changed to the given <paramref name="extension"/>.
        /// </summary>
        /// <param name="extension">file extension that should be used instead of old one.</param>
        /// <returns><see cref="string"/> with given extension in place of the old one of <see cref="Name"/>.</returns>
        public string GetNameWithChangedExtension(string @extension)
        {
            // Only the file name is changed, not the directory. A null extension removes it.
            return Path.ChangeExtension(Name, @extension);
        }

        /// <summary>
        /// Safely delete a <see cref="FileSystemInfoEx"/>.
        /// </summary>
        public abstract void SafeDelete();
    }
}
