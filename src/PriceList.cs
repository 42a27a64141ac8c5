/*
 * Product prices kept in memory and mirrored to a CSV file of "name,amount" lines in a paydaylib
 * folder under the current world's mod save directory. The constructor reads the file, and every
 * change rewrites the whole file. A missing name reads as -1, the value callers treat as not for
 * sale.
 */
using System;
using System.Collections.Generic;
using SDTM;

namespace SDTMPaydayLib
{
    public class PriceList
    {
        private string dataDirPath;
        private string filePath
        {
            get { return (dataDirPath + System.IO.Path.DirectorySeparatorChar + fileName); }
        }

        private string fileName;

        private Dictionary<string, int> prices;

        public PriceList()
        {
            dataDirPath = FileUtils.GetCurrentWorldModSaveDir() + System.IO.Path.DirectorySeparatorChar + "paydaylib";
            this.fileName = "prices.csv";
            this.prices = new Dictionary<string, int>();

            this.Read();
        }

        public bool ItemHasPrice(string itemName)
        {
            return this.prices.ContainsKey(itemName);
        }

        /// <summary>
        /// A stored price of -1 cannot be told apart from a missing price.
        /// </summary>
        public int GetItemAmount(string itemName)
        {
            if(this.prices.ContainsKey(itemName))
            {
                return this.prices[itemName];
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// An existing entry is replaced, and the whole file is then written out. The return value
        /// is that of Write.
        /// </summary>
        public bool SetItemAmount(string itemName, int itemCost)
        {
            if (this.prices.ContainsKey(itemName))
            {
                this.prices.Remove(itemName);
            }

            this.prices.Add(itemName, itemCost);
            return this.Write();
        }

        /// <summary>
        /// Removing a name that is not present returns true and does not write the file.
        /// </summary>
        public bool RemoveItemAmount(string itemName)
        {
            if(!this.prices.ContainsKey(itemName))
            {
                return true;
            }

            this.prices.Remove(itemName);
            return this.Write();
        }

        /// <summary>
        /// A missing file counts as success and leaves the list empty. The directory is created
        /// first if needed.
        /// </summary>
        public bool Read()
        {
            if (!FileUtils.ensureDirectoryExists(this.dataDirPath))
            {
                Log.Out("Could not create Directory: " + this.dataDirPath);
                return false;
            }

            if (!System.IO.File.Exists(filePath))
            {
                return true;
            }

            using System.IO.StreamReader _reader = new System.IO.StreamReader(this.filePath);

            while(!_reader.EndOfStream)
            {
                string line = _reader.ReadLine();
                // Only the first two comma-separated fields are used, so a name cannot contain a
                // comma.
                string[] parts = line.Split(',');

                string itemName = parts[0];
                int amount = -1;
                // Lines without a second field, or whose second field is not an integer, are
                // logged and skipped.
                if (parts.Length < 2 || !int.TryParse(parts[1], out amount))
                {
                    Log.Out("[PaydayLib] Invalid Price value for: " + itemName);
                    continue;
                }

                // When a name appears on several lines, the later line's price wins.
                this.prices[itemName] = amount;
            }

            return true;
        }

        /// <summary>
        /// Every entry is written as one "name,amount" line, which replaces the file's previous
        /// contents.
        /// </summary>
        public bool Write()
        {
            if (!FileUtils.ensureDirectoryExists(this.dataDirPath))
            {
                Log.Out("Could not create Directory: " + this.dataDirPath);
                return false;
            }

            System.IO.StreamWriter _writer = new System.IO.StreamWriter(this.filePath);

            foreach(KeyValuePair<string, int> p in prices)
            {
                _writer.WriteLine(p.Key + "," + p.Value);
            }

            _writer.Flush();
            _writer.Close();

            return true;
        }
    }
}
