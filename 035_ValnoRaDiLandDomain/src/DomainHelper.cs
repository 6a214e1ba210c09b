/*
 * Static helpers for validation, shared-file paths, FotoLab data exchange, and naming rules for
 * order folders and print files.
 */
using System;
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
	public sealed class DomainHelper
	{
		private DomainHelper()
		{
		}

		public static bool IsDefaultVisible(ProductType productType)
		{
			return true;
		}

		public static void FillWithAliasErrors(ArrayList errors, Type aliasType, XPCollection objectAliases)
		{
			ArrayList aliasList = new ArrayList();

			foreach (AliasBase alias in objectAliases)
				if (alias.HasValidAlias() && alias.IsNewObject)
					aliasList.Add(alias.Alias);

			// Aliases from unsaved objects in the given collection are pooled with every stored
			// alias of the type. Each name that appears more than once adds one error per extra
			// occurrence, so a new "X" plus a stored "X" gives one message.
			XPCollection allAliases = new XPCollection(aliasType);
			foreach (AliasBase alias in allAliases)
				if (alias.HasValidAlias())
					aliasList.Add(alias.Alias);

			aliasList.Sort();

			ArrayList duplicateAliases = new ArrayList();
			foreach (string aliasName in aliasList)
				if (!duplicateAliases.Contains(aliasName))
					duplicateAliases.Add(aliasName);
				else
					errors.Add(string.Format("L'alias '{0}' è già stato utilizzato.", aliasName));
		}

		public static bool CodeExists(object objToValidate, string code)
		{
			return CheckUnique(objToValidate, "Code", code);
		}

		public static bool CheckUnique(object objToValidate, string propName, object propValue)
		{
			Type objToValidateType = objToValidate.GetType();
			XPCollection coll = new XPCollection(objToValidateType, new BinaryOperator(propName, propValue));

			// The comparison is by reference, so any match counts as a duplicate unless the
			// collection yields this very instance.
			foreach (object objFound in coll)
				if (objFound != objToValidate)
					return true;

			return false;
		}

		public static string GetSharedFile(string fileName)
		{
			string sharedFolder = Settings.Current.DiLandSharedFolder;
			// The shared folder is created if needed before the path is built.
			CommonHelper.CreateDirectoryIfNeed(sharedFolder);

			return System.IO.Path.Combine(sharedFolder, fileName);
		}

		public static void ImportDataFromFotoLab()
		{
			Product.ImportProductsFromFotoLab();
		}

		public static void ExportDataToFotoLab()
		{
			Product.ExportProductsToFotoLab();
		}

		public static bool IsOrderImported(string directory)
		{
			string flagFile = System.IO.Path.Combine(directory, "IMPORTED");

			// An IMPORTED marker file, or an .OLD extension on the directory name compared
			// case-insensitively, marks the order as done; for example "123.old" qualifies.
			return (System.IO.File.Exists(flagFile) || (string.Compare(System.IO.Path.GetExtension(directory), ".OLD", true) == 0));
		}

		public static bool IsPrintTypeFitOrFill(PrintType printType) 
		{
			switch (printType) 
			{
				case PrintType.Default:
				case PrintType.FitImage:
				case PrintType.FillImage:
					return true;
				default:
					return false;
			}
		}

		public static string GetIndexPrintLineFileName(Product product, int cnt)
		{
			return string.Format("IndexPrint_{0}_{1}.jpg", CommonHelper.PurgeName(product.Code), cnt);
		}
	}
}
