using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace ValnoRa.Base.Libraries
{
    /// <summary>
    /// An HTML form posted as multipart/form-data: text values and attached files.
    /// </summary>
    public class HttpForm
    {
        private readonly string uri;
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

        public HttpForm(string uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Raised while the files are sent, each time SubmitProgressPercentage changes.
        /// </summary>
        public event EventHandler SubmitProgressPercentageChanged;

        public int SubmitProgressPercentage { get; private set; }

        public void SetValue(string name, string value)
        {
            values.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AttachFile(string name, string path)
        {
            files.Add(new KeyValuePair<string, string>(name, path));
        }

        /// <summary>
        /// Posts the form; onWrite, when given, is called before each block of file data is sent.
        /// </summary>
        public HttpWebResponse Submit(Action onWrite)
        {
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.AllowWriteStreamBuffering = false;
            request.SendChunked = true;

            long total = 0, sent = 0;
            foreach (var file in files)
                total += new FileInfo(file.Value).Length;

            using (var stream = request.GetRequestStream())
            {
                foreach (var value in values)
                    Write(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + value.Key + "\"\r\n\r\n" + value.Value + "\r\n");
                foreach (var file in files)
                {
                    Write(stream, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + Path.GetFileName(file.Value) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    using (var source = File.OpenRead(file.Value))
                    {
                        var buffer = new byte[8192];
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (onWrite != null)
                                onWrite();
                            stream.Write(buffer, 0, read);
                            sent += read;
                            SetSubmitProgressPercentage((int)(sent * 100 / total));
                        }
                    }
                    Write(stream, "\r\n");
                }
                Write(stream, "--" + boundary + "--\r\n");
            }

            return (HttpWebResponse)request.GetResponse();
        }

        private void SetSubmitProgressPercentage(int value)
        {
            if (value == SubmitProgressPercentage)
                return;
            SubmitProgressPercentage = value;
            if (SubmitProgressPercentageChanged != null)
                SubmitProgressPercentageChanged(this, EventArgs.Empty);
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
