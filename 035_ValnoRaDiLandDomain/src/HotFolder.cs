/*
 * Stored watch-folder definitions. Static helpers list the paths of active folders and count them,
 * and validation requires only the directory path.
 */
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Domain
{
	public class HotFolder : ComplexObject
	{
		public static string[] GetDirectories()
		{
			XPCollection hotFolders = new XPCollection(typeof(HotFolder));
			ArrayList dirs = new ArrayList();
			// All folders are loaded and filtered in memory, whereas CountHotFolders filters in
			// the query.
			foreach (HotFolder hotFolder in hotFolders)
				if (hotFolder.Active)
					dirs.Add(hotFolder.DirPath);
			// Returns an empty array when no folder is active.
			return (string[])dirs.ToArray(typeof(string));
		}

		public static int CountHotFolders()
		{
			BinaryOperator criteria = new BinaryOperator("Active", true);
			return (new XPCollection(typeof(HotFolder), criteria)).Count;
		}

		private string name = string.Empty;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		private string description = string.Empty;
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		private string dirPath = string.Empty;
		[Size(1000)]
		public string DirPath
		{
			get { return dirPath; }
			set { dirPath = value; }
		}
		private bool active = true;
		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public override string Caption
		{
			// A saved folder with an empty Name gets an empty caption, since Name is not
			// validated.
			get { return IsNewObject ? "Senza nome" : Name; }
		}

		protected override void FillWithErrors(ArrayList errors)
		{
			if (!Common.CommonHelper.IsValidString(DirPath))
				errors.Add("La hot folder è obbligatoria.");
		}
	}
}
