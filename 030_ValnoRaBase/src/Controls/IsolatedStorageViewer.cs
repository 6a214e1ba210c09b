/*
 * Shows the contents of isolated storage as a ListBox, with one TextBlock per entry: a quota line,
 * an optional ".." entry, then the subdirectories and files under the current path. View rebuilds
 * every item and records CurrentPath, so Refresh and each entry's click handler simply call View
 * again with the same path or a new one. Clicking a file opens a fresh read stream and hands it to
 * OnFileOpen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ValnoRa.Base.IO;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Controls
{
    public class IsolatedStorageViewer : ListBox
    {
        /// <summary>
        /// Called with the clicked file's stream and path. The stream is disposed as soon as the
        /// callback returns, so it must not be kept. When this is null, file clicks do nothing.
        /// </summary>
        public Action<Stream,string> OnFileOpen;

        public IsolatedStorageViewer()
        {
            CurrentPath = Root;
        }

        public string CurrentPath { get; private set; }

        public void View()
        {
            View(Root);
        }

        public void View(string path)
        {
            // Clearing first means each call shows only the new listing instead of adding to the
            // old one.
            Clear();
            CurrentPath = path;
            if(System.IO.IsolatedStorage.IsolatedStorageFile.IsEnabled)
            {
                //-----(Sec)
                TextBlock textBlockSec = new TextBlock() { Cursor=Cursors.Hand };
                // The placeholder indices differ from the argument order: {1} is the quota, {0}
                // the free space and {2} the used size. Clicking this line re-reads the same path
                // through Refresh.
                textBlockSec.Text = string.Format("[Quota]={1} [AvailableFreeSpace]={0} [UsedSize]={2}",
                    ValnoRa.Base.Utils.CommonUtils.SizeToByteString(SafeIsolatedStorage.Current.AvailableFreeSpace),
                    ValnoRa.Base.Utils.CommonUtils.SizeToByteString(SafeIsolatedStorage.Current.Quota),
                    ValnoRa.Base.Utils.CommonUtils.SizeToByteString(SafeIsolatedStorage.Current.UsedSize)
                    );
                textBlockSec.Foreground = Brushes.Blue;
                textBlockSec.MouseLeftButtonUp += (ss, ee) => { Refresh(); };
                Append(textBlockSec);
                //-----(Dirs)
                if (path != string.Empty && path != Root)
                {
                    // The ".." entry is shown only when the path is neither empty nor Root. This
                    // is why an empty path from GetUpPath counts as the top level.
                    TextBlock dirUp = new TextBlock() { Cursor = Cursors.Hand, Foreground=Brushes.DarkGreen };
                    dirUp.Inlines.Add(new Run() { FontStyle = FontStyles.Italic, Text = ".." });
                    dirUp.MouseLeftButtonUp += (ss, ee) => { View(GetUpPath(path)); };
                    Append(dirUp);
                }
                // For example, the path "\\a" gives the pattern "\\a\\*.*", and the same pattern
                // is used for both directories and files.
                string search = System.IO.Path.Combine(path, "*.*");
                foreach (string dirName in SafeIsolatedStorage.Current.GetDirectoryNames(search))
                {
                    string dirPath = System.IO.Path.Combine(path, dirName);
                    TextBlock dirBlock = new TextBlock() { Cursor = Cursors.Hand,Foreground=Brushes.DarkGreen };
                    dirBlock.Inlines.Add(new Run() { Text = dirPath, FontWeight=FontWeights.Bold});
                    dirBlock.Inlines.Add(new Run() { Text = string.Format(" CreationTime={0} GetLastAccessTime={1} GetLastWriteTime={2}", 
                        SafeIsolatedStorage.Current.GetCreationTime(dirPath), 
                        SafeIsolatedStorage.Current.GetLastAccessTime(dirPath), 
                        SafeIsolatedStorage.Current.GetLastWriteTime(dirPath)) });
                    dirBlock.MouseLeftButtonUp += (ss, ee) => { View(dirPath); };
                    Append(dirBlock);
                }
                //-----(Files)
                foreach (string fileName in SafeIsolatedStorage.Current.GetFileNames(search))
                {
                    string filePath = System.IO.Path.Combine(path, fileName);
                    TextBlock fileBlock = new TextBlock() { Cursor = Cursors.Hand };
                    fileBlock.Inlines.Add(new Run() { Text = filePath, FontWeight = FontWeights.Bold});
                    // Each file is opened here only to read its Length for the size label. The
                    // stream is closed straight away, so listing a folder opens every file in it
                    // once.
                    using (var stream = SafeIsolatedStorage.Current.Read(filePath))
                    {
                        fileBlock.Inlines.Add(new Run() { Text = " [" + ValnoRa.Base.Utils.CommonUtils.SizeToByteString(stream.Length) + "] " });
                    }
                    fileBlock.Inlines.Add(new Run() { Text = string.Format(" CreationTime={0} GetLastAccessTime={1} GetLastWriteTime={2}",
                        SafeIsolatedStorage.Current.GetCreationTime(filePath),
                        SafeIsolatedStorage.Current.GetLastAccessTime(filePath),
                        SafeIsolatedStorage.Current.GetLastWriteTime(filePath)) });
                    // Each click opens a new stream, so the callback always reads from position
                    // zero, however often the file is clicked.
                    fileBlock.MouseLeftButtonUp += (ss, ee) => { if(OnFileOpen!=null) { using(var stream=SafeIsolatedStorage.Current.Read(filePath)) { OnFileOpen(stream, filePath); } } };
                    Append(fileBlock);
                }
            }
            else
            {
                Append("IsolatedStorageFile is NOT enabled");
            }
        }

        public void Refresh()
        {
            this.View(CurrentPath);
        }

        private void Append(object value)
        {
            this.Items.Add(value);
        }

        private void Clear()
        {
            this.Items.Clear();
        }

        /// <summary>
        /// The path is split on backslashes, its last part is dropped and the rest are rejoined
        /// with Root. For example, "\\a\\b\\c" gives "a\\b" with no leading backslash. "\\a" leaves
        /// no parts and yields an empty string, while "\\" returns Root.
        /// </summary>
        private string GetUpPath(string path)
        {
            List<string> parts = new List<string>(path.Split("\\".ToCharArray(),StringSplitOptions.RemoveEmptyEntries));
            if(parts.Count>0)
            {
                parts.RemoveAt(parts.Count - 1);
                return string.Join(Root, parts);
            }
            return Root;
        }

        /// <summary>
        /// Root is a single backslash. It also serves as the separator when GetUpPath rejoins the
        /// path parts.
        /// </summary>
        public const string Root = "\\";

    }
}
