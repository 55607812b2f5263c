using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Res = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        /// <summary>
        /// One rule of the term check: the pattern (A), the replacement template (a) and the
        /// description format (B).
        /// </summary>
        private sealed class PatternRule<T1, T2, T3>
        {
            private readonly T1 pattern;
            private readonly T2 replacement;
            private readonly T3 description;

            public PatternRule(T1 pattern, T2 replacement, T3 description) { this.pattern = pattern; this.replacement = replacement; this.description = description; }

            public T1 Pattern() { return pattern; }
            public T2 Replacement() { return replacement; }
            public T3 Description() { return description; }
        }

        /// <summary>
        /// Gives target the letter case of source: all capitals when source is written in capitals
        /// (two or more letters), a capital first letter when source starts with one, and target
        /// unchanged otherwise. "Teh" with "the" gives "The".
        /// </summary>
        public static string MatchCase(string source, string target)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target)) return target;
            if (source.Length >= 2 && source == source.ToUpper() && source != source.ToLower()) return target.ToUpper();
            if (char.IsUpper(source[0])) return char.ToUpper(target[0]) + target.Substring(1);
            return target;
        }

        /// <summary>
        /// The base letter of c without its marks, lowercased: 'ế' gives 'e'.
        /// </summary>
        private static char BaseLetter(char c)
        {
            string decomposed = c.ToString().Normalize(NormalizationForm.FormD);
            return decomposed.Length > 0 ? char.ToLowerInvariant(decomposed[0]) : c;
        }

        /// <summary>
        /// A vowel that the front spellings (ngh, gh, k) may not precede: a, o, u or y with any
        /// marks (ă, â, ô, ơ, ư and their tones included).
        /// </summary>
        private static bool IsSpecialChar(char c)
        {
            return "aouy".IndexOf(BaseLetter(c)) >= 0;
        }

        /// <summary>
        /// A front vowel, i or e with any marks (ê and the tones included), the only letters that
        /// may follow ngh, gh and k.
        /// </summary>
        private static bool IsUnreservedChar(char c)
        {
            char letter = BaseLetter(c);
            return letter == 'i' || letter == 'e';
        }

        /// <summary>
        /// The first character of text for which IsSpecialChar holds, or '\0' when there is none.
        /// </summary>
        private static char FindFirstSpecialChar(string text)
        {
            if (string.IsNullOrEmpty(text)) return '\0';
            foreach (char c in text)
            {
                if (IsSpecialChar(c)) return c;
            }
            return '\0';
        }

        /// <summary>
        /// Longer keys first, so a longer term claims its span before a shorter term inside it.
        /// </summary>
        private static int CompareByKeyLengthDescending(KeyValuePair<string, string> first, KeyValuePair<string, string> second)
        {
            return (second.Key ?? Res.A()).Length.CompareTo((first.Key ?? Res.A()).Length);
        }

        /// <summary>
        /// Longer keys first as above; keys of equal length in ordinal order, so the order does not
        /// depend on the dictionary's.
        /// </summary>
        private static int CompareKeysByLength(KeyValuePair<string, string> first, KeyValuePair<string, string> second)
        {
            int byLength = CompareByKeyLengthDescending(first, second);
            return byLength != 0 ? byLength : string.CompareOrdinal(first.Key, second.Key);
        }

        /// <summary>
        /// Looks the text up in the loaded correction catalogue: each wrong spelling found as a
        /// whole word, ignoring case, gives one record shaped like the term check's dictionary
        /// records (its Comment is the word found, so the term check skips that word later).
        /// </summary>
        private static List<RecordInfo> SearchCatalog(string text)
        {
            List<RecordInfo> found = new List<RecordInfo>();
            if (string.IsNullOrEmpty(text)) return found;
            text = text.Normalize(NormalizationForm.FormC);
            string lowerText = text.ToLower();
            List<KeyValuePair<string, string>> entries;
            lock (cacheLock)
            {
                entries = new List<KeyValuePair<string, string>>(Corrections);
            }
            entries.Sort(CompareByKeyLengthDescending);
            foreach (var entry in entries)
            {
                if (string.IsNullOrEmpty(entry.Key) || string.Equals(entry.Key, entry.Value, StringComparison.OrdinalIgnoreCase)) continue;
                if (!lowerText.Contains(entry.Key.ToLower())) continue;
                Match match = Regex.Match(text, @"(?<!\w)" + Regex.Escape(entry.Key) + @"(?!\w)", RegexOptions.IgnoreCase);
                if (!match.Success) continue;
                string replacement = MatchCase(match.Value, entry.Value);
                found.Add(new RecordInfo(Res.bN(), match.Value, Res.Px(), string.Format(Res.xy(), match.Value, replacement), replacement, match.Value, Res.A(), -1, -1));
            }
            return found;
        }

        /// <summary>
        /// Queued by LoadData when no data file is found. Nothing is downloaded: the check takes the
        /// download slot under mapLock, reports the data service as not ready (the built-in lists
        /// stay in use) and frees the slot. A second check while one runs returns at once.
        /// </summary>
        private static void RunInstallCheck(object state)
        {
            lock (mapLock)
            {
                if (downloadInProgress) return;
                downloadInProgress = true;
                serviceReady = false;
            }
            lock (mapLock)
            {
                downloadInProgress = false;
            }
        }

        /// <summary>
        /// Called at host shutdown. The install check starts no helper process here, so this only
        /// ends its state: the download slot is freed and the service marked not ready.
        /// </summary>
        public static void KillProcesses()
        {
            lock (mapLock)
            {
                downloadInProgress = false;
                serviceReady = false;
            }
        }
    }
}
