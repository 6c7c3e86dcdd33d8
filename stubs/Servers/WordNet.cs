// Stand-in for the online dictionary's data: word lookups in WordNet's database files (Debian's wordnet-base).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs
{
    sealed class WordNet
    {
        public sealed class Entry { public string Word, Type, Definition, Id; public bool Offensive; }

        static readonly string[] Parts = { "noun", "verb", "adj", "adv" };
        static readonly Regex Marked = new Regex(@"\b(obscene|vulgar|slur|offensive (term|name|word|slang))\b", RegexOptions.IgnoreCase);
        static readonly string[] MarkedDomains = { "obscenity", "vulgarism", "ethnic_slur" };
        readonly string dir;
        Dictionary<string, string>[] index;

        public WordNet(string dir) { this.dir = dir; }

        /// <summary>The word's first sense, in the first part of speech (noun, verb, adjective, adverb) that has it; null if none.</summary>
        public Entry Find(string word)
        {
            string key = (word ?? "").Trim().ToLowerInvariant().Replace(' ', '_');
            if (key.Length == 0) return null;
            lock (this) index ??= Parts.Select(LoadIndex).ToArray();
            for (int p = 0; p < Parts.Length; p++)
            {
                if (!index[p].TryGetValue(key, out string line)) continue;
                // lemma pos synset_cnt p_cnt [ptr_symbol...] sense_cnt tagsense_cnt synset_offset...
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string offset = f[4 + int.Parse(f[3]) + 2];
                string data = ReadSynset(Parts[p], offset);
                int bar = data.IndexOf(" | ", StringComparison.Ordinal);
                string gloss = bar < 0 ? "" : data.Substring(bar + 3).Trim();
                string definition = gloss.Split(';')[0].Split(": \"")[0].Trim();   // up to the first ';' or example
                string[] d = data.Substring(0, bar < 0 ? data.Length : bar).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new Entry
                {
                    Word = key.Replace('_', ' '),
                    Type = d[2] == "n" ? "noun" : d[2] == "v" ? "verb" : d[2] == "r" ? "adverb" : "adjective",
                    Definition = definition,
                    Offensive = Marked.IsMatch(definition) || UsageDomains(d).Any(w => MarkedDomains.Contains(w)),
                    Id = offset
                };
            }
            return null;
        }

        Dictionary<string, string> LoadIndex(string part)
        {
            var map = new Dictionary<string, string>();
            foreach (string line in File.ReadLines(Path.Combine(dir, "index." + part)))
                if (!line.StartsWith(" ")) map[line.Substring(0, line.IndexOf(' '))] = line;
            return map;
        }

        string ReadSynset(string part, string offset)
        {
            using var fs = new FileStream(Path.Combine(dir, "data." + part), FileMode.Open, FileAccess.Read);
            fs.Seek(long.Parse(offset), SeekOrigin.Begin);
            var bytes = new List<byte>();
            for (int b = fs.ReadByte(); b >= 0 && b != '\n'; b = fs.ReadByte()) bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        // The words of the synsets this synset's usage-domain pointers (";u") point to.
        IEnumerable<string> UsageDomains(string[] d)
        {
            // offset lex_filenum ss_type w_cnt (word lex_id)... p_cnt (symbol offset pos source/target)...
            int w = Convert.ToInt32(d[3], 16), at = 4 + 2 * w, count = int.Parse(d[at]);
            for (int i = 0; i < count; i++)
            {
                int k = at + 1 + 4 * i;
                if (d[k] != ";u") continue;
                string part = d[k + 2] == "n" ? "noun" : d[k + 2] == "v" ? "verb" : d[k + 2] == "r" ? "adv" : "adj";
                string[] t = ReadSynset(part, d[k + 1]).Split(' ');
                int n = Convert.ToInt32(t[3], 16);
                for (int j = 0; j < n; j++) yield return t[4 + 2 * j];
            }
        }
    }
}
