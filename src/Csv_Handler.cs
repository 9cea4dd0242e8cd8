using System.Collections.Generic;
using System.IO;

namespace Csv_Functions
{
    public static class Csv_Handler
    {
        /// <summary>
        /// Maps the trimmed keyColumn cell of each row to its trimmed valueColumn cell; rows without
        /// those columns are skipped. Returns null when the file can't be read.
        /// </summary>
        public static Dictionary<string, string> build_mapping_dictionary(string path, int keyColumn, int valueColumn)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (System.Exception)
            {
                return null;
            }

            var mapping = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                var cells = line.Split(',');
                if (cells.Length <= keyColumn || cells.Length <= valueColumn) continue;
                mapping[cells[keyColumn].Trim()] = cells[valueColumn].Trim();
            }
            return mapping;
        }
    }
}
