using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    /// <summary>
    /// The folders of the orders whose pages are still to be rendered, one folder name a line in
    /// a text file.
    /// </summary>
    public class ProcessingOrderManager
    {
        private readonly string file;
        private readonly List<string> orders = new List<string>();

        public ProcessingOrderManager(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                orders.AddRange(File.ReadAllLines(file).Where(x => x.Length > 0));
            }
        }

        public void AddOrder(string directoryName)
        {
            lock (orders)
            {
                if (!orders.Contains(directoryName))
                {
                    orders.Add(directoryName);
                    Save();
                }
            }
        }

        public List<string> GetOrdersToPropare()
        {
            lock (orders)
            {
                return orders.ToList();
            }
        }

        public void RemoveAll()
        {
            lock (orders)
            {
                orders.Clear();
                Save();
            }
        }

        public void RemoveOrder(string directoryName)
        {
            lock (orders)
            {
                if (orders.Remove(directoryName))
                {
                    Save();
                }
            }
        }

        private void Save()
        {
            File.WriteAllLines(file, orders);
        }
    }
}
