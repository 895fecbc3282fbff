using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EmbeddedAssets
{
    // The SQL texts of the library: StringTable.txt, embedded in the assembly, one text a line
    // (the id, a tab, the text to the end of the line), read once.
    public static class StringTable
    {
        private static readonly Lazy<Dictionary<int, string>> moTexts = new Lazy<Dictionary<int, string>>(Load);

        public static string GetString(int tnId)
        {
            if (moTexts.Value.TryGetValue(tnId, out string lcText))
                return lcText;
            throw new KeyNotFoundException("StringTable has no text with id " + tnId);
        }

        private static Dictionary<int, string> Load()
        {
            var laTexts = new Dictionary<int, string>();
            using Stream loStream = typeof(StringTable).Assembly.GetManifestResourceStream("EmbeddedAssets.StringTable.txt");
            using var loReader = new StreamReader(loStream);
            string lcLine;
            while ((lcLine = loReader.ReadLine()) != null)
            {
                int lnTab = lcLine.IndexOf('\t');
                if (lnTab > 0 && int.TryParse(lcLine.Substring(0, lnTab), out int lnId))
                    laTexts[lnId] = lcLine.Substring(lnTab + 1);
            }
            return laTexts;
        }
    }
}
