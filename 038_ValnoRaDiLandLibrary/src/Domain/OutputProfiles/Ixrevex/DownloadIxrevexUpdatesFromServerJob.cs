/*
 * Downloads an XML product catalog and the images it refers to for an Ixrevex profile. The profile
 * is loaded by key in a new Session. The catalog goes to a temporary file and is parsed. Image
 * URLs are then taken from the Category "image" attributes and the Product "img_dettaglio" and
 * "img_lista" attributes. Each image is saved in Images under the hash of its URL, so images
 * already there are skipped. Only after every image is handled does the temporary file replace
 * Catalog.xml.
 */
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System;
using ValnoRa.Base.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixrevex
{
	class DownloadIxrevexUpdatesFromServerJob : Job
	{
		readonly object outputProfileKey;
		public DownloadIxrevexUpdatesFromServerJob(object outputProfileKey)
		{
			this.outputProfileKey = outputProfileKey;
			Logger = LogManager.GetLogger(this);
		}

		public override bool CancellationSupported
		{
			get
			{
				return true;
			}
		}

		public override bool ProgressSupported
		{
			get
			{
				return true;
			}
		}

		protected override void OnExecute()
		{
			if (!NetUtils.CheckForInternetConnection())
			{
				return;
			}
			var session = new Session();
			var outputProfile = session.GetObjectByKey<IxrevexOutputProfile>(this.outputProfileKey);
			var localDir = outputProfile.LocalDirectory;
			var catalog = localDir.GetChildFile("Catalog.xml");
			var tempCatalog = catalog.GetTemporary(true);
			var webClient = new System.Net.WebClient();
			var url = "http://www.catalog-provider.example/b2b/index.php?module=exportXml&method=exportCatalog";
			if(StringUtils.HasContent(outputProfile.ShopCode))
			{
				// The ShopCode is added as the code parameter only when it has content.
				url += "&code=" + outputProfile.ShopCode;
			}
			webClient.DownloadFile(url, tempCatalog.FullName);
			XElement xdoc;
			// DTDs are ignored and no resolver is set, so no external resources are fetched while
			// parsing.
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (var reader = XmlReader.Create(tempCatalog.FullName, readerSettings))
			{
				xdoc = XElement.Load(reader);
			}
			List<string> fileNames = new List<string>();
			foreach (var xcategory in xdoc.Descendants("Category"))
			{
				fileNames.Add(XLinqUtils.GetAttributeValueOrDefault<string>(xcategory, "image", null));
			}
			foreach (var xproduct in xdoc.Descendants("Product"))
			{
				fileNames.Add(XLinqUtils.GetAttributeValueOrDefault<string>(xproduct, "img_dettaglio", null));
				fileNames.Add(XLinqUtils.GetAttributeValueOrDefault<string>(xproduct, "img_lista", null));
			}
			// Missing or empty attributes are dropped. A duplicated URL is downloaded once,
			// because the second time the file already exists.
			var validFiles = fileNames.Where(x => StringUtils.HasContent(x)).ToList();
			var staticImagesDir = localDir.GetChildDirectory("Images");
			int progress = 0;
			foreach (var file in validFiles)
			{
				var key = StringUtils.Hash(file);
				var localFile = staticImagesDir.GetChildFile(key);
				if (!localFile.Exists)
				{
					webClient.DownloadFile(file, localFile.FullName);
				}
				progress++;
				ReportProgress(progress, validFiles.Count);
			}
			catalog.SafeDelete();
			tempCatalog.MoveTo(catalog.FullName, true);
			// Reports completion even when the catalog lists no images.
			ReportProgress(1, 1);
		}
	}
}
