/*
 * Imports image files as graphic elements of one category, inside the unit of work given by the
 * base job. Each file is matched by file name to an existing element of the given type, whose
 * Version goes up, or else the factory creates a new element. The element is added to the category
 * and the file is copied over the element's full file. The job then records the pixel size, saves
 * a tiny copy at most 1000 pixels square and a thumb at most 200, and calls AfterImport.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using DevExpress.Data.Filtering;
	using DevExpress.Xpo;
	using ValnoRa.Base.Imaging;
	using ValnoRa.Base.IO;
	using ValnoRa.DiLand.Library.Domain;

	public class ImportGraphicElementsJob : UnitOfWorkJob
	{
		private readonly object categoryKey;
		/// <summary>
		/// Factory used only when no element of graphicElementType has the same file name.
		/// </summary>
		private readonly Func<Session, GraphicElement> createGraphicElement;
		private readonly ICollection<string> filesToImport;
		private readonly Type graphicElementType;
		private const int ThumbMaxSize = 200;
		private const int TinyMaxSize = 1000;

		public ImportGraphicElementsJob(Type graphicElementType, object categoryKey, Func<Session, GraphicElement> createGraphicElement, ICollection<string> files)
		{
			this.graphicElementType = graphicElementType;
			this.categoryKey = categoryKey;
			this.createGraphicElement = createGraphicElement;
			this.filesToImport = files;
		}

		protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
		{
			foreach (string sourceFile in this.filesToImport)
			{
				this.CheckStatus(true);

				// Any failure on one file is passed on and stops the batch; progress is still
				// advanced in finally, keeping the bar in step with the count.
				try
				{
					GraphicElement newElement = GetGraphicElement(uow, sourceFile);
					// The category is fetched by key in the same unit of work for each file.
					GraphicCategory category = uow.GetObjectByKey<GraphicCategory>(this.categoryKey);
					category.Elements.Add(newElement);

					// Overwriting lets a re-imported element replace its earlier full file.
					File.Copy(sourceFile, newElement.FullFile.FullName, true);

					Size size = ImagingUtils.GetImageSizeInPixel(newElement.FullFile.FullName);
					newElement.Width = (int)size.Width;
					newElement.Height = (int)size.Height;

					// The image is opened once at tiny size; the thumb is resized from that
					// already reduced image, not from the full file.
					using (IImage image = ImagingUtils.OpenResizedImage(newElement.FullFile.FullName, new Size(TinyMaxSize, TinyMaxSize)))
					{
						image.Save(newElement.TinyFile.FullName);
						image.Resize(new Size(ThumbMaxSize, ThumbMaxSize));
						image.Save(newElement.ThumbFile.FullName);
					}
					newElement.AfterImport();
				}
				finally
				{
					this.IncrementProgressValue(1);
				}
			}
		}

		protected override int GetProgressMaximum()
		{
			return this.filesToImport.Count;
		}

		private GraphicElement GetGraphicElement(Session session, string path)
		{
			string fileName = Path.GetFileName(path);
			// The lookup is by exact file name only, without regard to folder.
			GraphicElement result = session.FindObject(this.graphicElementType, new BinaryOperator("FileName", fileName)) as GraphicElement;
			if (result != null)
			{
				result.Version += 1;
			}
			else
			{
				result = this.createGraphicElement(session);
				result.FileName = fileName;
			}

			return result;
		}
	}
}
