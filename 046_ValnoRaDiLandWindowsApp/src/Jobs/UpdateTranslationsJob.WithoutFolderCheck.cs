/*
 * Downloads the translation table from the service, unpacks it and writes one WPF resource
 * dictionary per language as <lang>.xaml into the given directory. The payload is Base64 text: the
 * first four bytes give the uncompressed length, and the rest is a GZip stream of UTF-8 XML. That
 * XML is deserialized through the nested Strings, Str and Tran classes and regrouped by language.
 * The job reports that it supports neither cancellation nor progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class UpdateTranslationsJob : Job
    {
        private readonly DirectoryInfoEx directory;

        public UpdateTranslationsJob(DirectoryInfoEx directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Expected XML: a strings root of str elements with id and type, each holding tran
        /// elements with lang, type and value attributes.
        /// </summary>
        [XmlRoot("strings")]
        public class Strings
        {
            [XmlElement("str")]
            public Str[] Strs;
        }

        public class Str
        {
            [XmlAttribute("id")]
            public string Id = string.Empty;

            [XmlAttribute("type")]
            public string Type = string.Empty;

            [XmlElement("tran")]
            public Tran[] Trans;
        }

        public class Tran
        {
            [XmlAttribute("lang")]
            public string Lang = string.Empty;

            [XmlAttribute("type")]
            public string Type = string.Empty;

            [XmlAttribute("value")]
            public string Value = string.Empty;
        }

        protected override void OnExecute()
        {
            var resultXml = DecompressString(ProxyManager.GetProxies().DiLandService.GetUpdatedTranslations());
            var strings = Deserialize<Strings>(resultXml);
            DoResourceDictionary(strings, directory.FullName);
        }

        public override bool CancellationSupported
        {
            get
            {
                return false;
            }
        }

        public override bool ProgressSupported
        {
            get
            {
                return false;
            }
        }

        private string DecompressString(string compressedText)
        {
            var gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                // The length prefix is read with BitConverter and sets the output buffer size;
                // only the bytes after it go into the stream that is decompressed.
                var dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
                var buffer = new byte[dataLength];
                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    var offset = 0;
                    int read;
                    // A single Read may return fewer bytes than asked for, so reads repeat until
                    // the buffer is full or the stream ends.
                    while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += read;
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }

        private T Deserialize<T>(string xml)
        {
            // Null or empty input returns default(T), which is null for Strings.
            if (string.IsNullOrEmpty(xml))
                return default(T);
            var settings = new XmlReaderSettings();
            using (var sr = new StringReader(xml))
            using (var reader = XmlReader.Create(sr, settings))
            {
                var xs = new XmlSerializer(typeof(T));
                return (T)xs.Deserialize(reader);
            }
        }

        private void DoResourceDictionary(Strings strings, string path)
        {
            var resourceDictionaries = new Dictionary<string, ResourceDictionary>();
        	foreach(var str in strings.Strs)
        	{
        		foreach(var tran in str.Trans)
        		{
        			// The else belongs to the inner if: a blank value becomes an empty string for
        			// it and en, and for any other language that translation is skipped.
        			if(string.IsNullOrWhiteSpace(tran.Value))
						if(tran.Lang == "it" || tran.Lang == "en")
							tran.Value = string.Empty;
						else
							continue;
        			
        			// Ids starting with R_ are never written to any dictionary.
        			if(str.Id.StartsWith("R_"))
        			{
        				continue;
        			}
        			
        			ResourceDictionary resourceDictionary;
        			if(!resourceDictionaries.ContainsKey(tran.Lang))
        			{
        				resourceDictionary = new ResourceDictionary();
        				resourceDictionaries.Add(tran.Lang, resourceDictionary);
        			}
        			else
        				resourceDictionary = resourceDictionaries[tran.Lang];
        			
					resourceDictionary.Add(str.Id, tran.Value);
        		}
        	}

            // Each language file is written as UTF-16 text and replaces any file of the same name.
            foreach (var lang in resourceDictionaries.Keys)
            {
                var filePath = Path.Combine(path, lang + ".xaml");
                string xaml = XamlWriter.Save(resourceDictionaries[lang]);
                File.WriteAllText(filePath, xaml, Encoding.Unicode);
            }
        }
    }
}
