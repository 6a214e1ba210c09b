namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// Keeps a list of recently used items in a text file, one per line, the most recent first.
	/// </summary>
	public class RecentItemsManager
	{
		private readonly string fileName;

		public RecentItemsManager(string fileName)
		{
			this.fileName = fileName;
		}

		public void AddRecentItem(string item)
		{
			var items = GetItems().Where(x => x != item).ToList();
			items.Insert(0, item);
			File.WriteAllLines(fileName, items);
		}

		public void Clear()
		{
			File.WriteAllText(fileName, string.Empty);
		}

		public IEnumerable<string> GetItems()
		{
			return File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0];
		}
	}
}
