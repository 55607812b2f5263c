/*
 * Suggests a spelling correction for a single word and gathers issue records for a Word document.
 * CorrectWord runs a fixed chain of checks. Those are skip rules, rules keyed on the previous and
 * next word, string substitutions, prefix swaps, single-character deletions and swaps, and a
 * correction table. The chain ends with a fuzzy scan of the word list scored through EditDistance,
 * and the first rule that succeeds returns. Every candidate is accepted only if LoadWordList()
 * contains it. The document entry points all end in FindTermIssues. The progress variant first
 * loads data and merges catalog matches found in the full document text into the shared issues
 * list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        /// <summary>
        /// Computes the optimal string alignment distance. Insertions, deletions, substitutions and
        /// swaps of two adjacent characters each cost one, and the comparison is ordinal and
        /// case-sensitive. For example, "ab" against "ba" gives 1 rather than the 2 that plain
        /// substitution would need.
        /// </summary>
        public static int EditDistance(string source, string target)
        {
            // A null string is treated like an empty one, so the result is the other string's
            // length, and two null or empty inputs give 0.
            if (string.IsNullOrEmpty(source))
                return string.IsNullOrEmpty(target) ? 0 : target.Length;
            if (string.IsNullOrEmpty(target))
                return source.Length;
            
            var sourceLength = source.Length;
            var targetLength = target.Length;
            // Cell [i, j] holds the distance between the first i characters of source and the
            // first j characters of target. The extra row and column stand for the empty prefixes.
            var distances = new int[sourceLength + 1, targetLength + 1];
            
            // Turning a prefix into the empty string takes one deletion per character, and
            // building a prefix from nothing takes one insertion per character.
            for (var i = 0; i <= sourceLength; i++)
                distances[i, 0] = i;
            for (var j = 0; j <= targetLength; j++)
                distances[0, j] = j;
            
            for (var i = 1; i <= sourceLength; i++)
            {
                for (var j = 1; j <= targetLength; j++)
                {
                    var cost = (source[i - 1] == target[j - 1]) ? 0 : 1;
                    // The cell takes the cheapest of three moves: deleting from source, inserting
                    // into target, or matching or substituting the current pair.
                    distances[i, j] = Math.Min(Math.Min(distances[i - 1, j] + 1, distances[i, j - 1] + 1), distances[i - 1, j - 1] + cost);
                    
                    // When the last two characters appear crossed, the cell may also come from two
                    // rows and columns back. For "ab" against "ba" at i = 2, j = 2, cost is 1 ('b'
                    // against 'a') and distances[0, 0] is 0, so the cell drops from 2 to 1.
                    if (i > 1 && j > 1 && source[i - 1] == target[j - 2] && source[i - 2] == target[j - 1])
                        distances[i, j] = Math.Min(distances[i, j], distances[i - 2, j - 2] + cost);
                }
            }
            
            return distances[sourceLength, targetLength];
        }
        
        /// <summary>
        /// Returns either the input word unchanged or a replacement passed through MatchCase
        /// together with the original word. The context words only matter for the rules keyed on
        /// neighbours, and they are compared after lowercasing and trimming.
        /// </summary>
        public static string CorrectWord(string word, string previousWord = null, string nextWord = null)
        {
            // Null or empty input comes straight back, so callers can pass raw tokens without
            // checking them first.
            if (string.IsNullOrEmpty(word))
                return word;
            
            // Composed normalization makes a character written as a base letter plus a combining
            // mark compare equal to its single-code-point form in later lookups.
            word = word.Normalize(NormalizationForm.FormC);
            // A null context word stays null, so every later equality test against it is false and
            // no context rule fires.
            if (previousWord != null)
                previousWord = previousWord.ToLower().Normalize(NormalizationForm.FormC).Trim();
            if (nextWord != null)
                nextWord = nextWord.ToLower().Normalize(NormalizationForm.FormC).Trim();
            
            // Words that contain any of the three strings or match the Wj() pattern are left alone
            // before any lookup happens.
            if (word.Contains(DocumentStrings.LocalizedStrings.fD()) || word.Contains(DocumentStrings.LocalizedStrings.Pw()) || word.Contains(DocumentStrings.LocalizedStrings.ef()) || Regex.IsMatch(word, DocumentStrings.LocalizedStrings.Wj()))
                return word;
            // Text equal to its uppercase form with two or more characters is kept. This includes
            // strings without letters such as "42", while a single character goes on to the checks
            // below.
            if (word == word.ToUpper() && word.Length >= 2)
                return word;
            if (IsExcludedWord(word))
                return word;
            
            var lower = word.ToLower();
            // Known words return here. Every rule below therefore only ever sees words missing
            // from the list, including the context rules.
            if (LoadWordList().Contains(lower))
                return word;

            // This branch returns in every case, so words equal to or starting with pa() never
            // reach the later rules. The next word is tested before the previous one, and a hit in
            // either list yields pB().
            if (lower == DocumentStrings.LocalizedStrings.pa() || lower.StartsWith(DocumentStrings.LocalizedStrings.pa()))
            {
                var nextWordTriggers = new string[]
                {
                    DocumentStrings.LocalizedStrings.Wv(),
                    DocumentStrings.LocalizedStrings.WW(),
                    DocumentStrings.LocalizedStrings.Ww(),
                    DocumentStrings.LocalizedStrings.WX(),
                    DocumentStrings.LocalizedStrings.Wx(),
                    DocumentStrings.LocalizedStrings.WY(),
                    DocumentStrings.LocalizedStrings.Wy(),
                    DocumentStrings.LocalizedStrings.WZ(),
                    DocumentStrings.LocalizedStrings.Wz(),
                    DocumentStrings.LocalizedStrings.wA(),
                    DocumentStrings.LocalizedStrings.wa(),
                    DocumentStrings.LocalizedStrings.wB(),
                    DocumentStrings.LocalizedStrings.wb(),
                    DocumentStrings.LocalizedStrings.wC(),
                    DocumentStrings.LocalizedStrings.wc(),
                    DocumentStrings.LocalizedStrings.wD(),
                    DocumentStrings.LocalizedStrings.wd(),
                    DocumentStrings.LocalizedStrings.wE(),
                    DocumentStrings.LocalizedStrings.we(),
                    DocumentStrings.LocalizedStrings.wF(),
                    DocumentStrings.LocalizedStrings.wf(),
                    DocumentStrings.LocalizedStrings.wG(),
                    DocumentStrings.LocalizedStrings.wg(),
                    DocumentStrings.LocalizedStrings.wH(),
                    DocumentStrings.LocalizedStrings.wh(),
                    DocumentStrings.LocalizedStrings.wI(),
                    DocumentStrings.LocalizedStrings.wi(),
                    DocumentStrings.LocalizedStrings.wJ(),
                    DocumentStrings.LocalizedStrings.wj(),
                    DocumentStrings.LocalizedStrings.wK()
                };
                var previousWordTriggers = new string[]
                {
                    DocumentStrings.LocalizedStrings.wk(),
                    DocumentStrings.LocalizedStrings.wL(),
                    DocumentStrings.LocalizedStrings.wl(),
                    DocumentStrings.LocalizedStrings.wM(),
                    DocumentStrings.LocalizedStrings.wm(),
                    DocumentStrings.LocalizedStrings.wN(),
                    DocumentStrings.LocalizedStrings.wn(),
                    DocumentStrings.LocalizedStrings.wO(),
                    DocumentStrings.LocalizedStrings.wo(),
                    DocumentStrings.LocalizedStrings.wP(),
                    DocumentStrings.LocalizedStrings.wp(),
                    DocumentStrings.LocalizedStrings.wQ(),
                    DocumentStrings.LocalizedStrings.wq(),
                    DocumentStrings.LocalizedStrings.wR(),
                    DocumentStrings.LocalizedStrings.wr(),
                    DocumentStrings.LocalizedStrings.wS(),
                    DocumentStrings.LocalizedStrings.pB(),
                    DocumentStrings.LocalizedStrings.ws()
                };
                
                // Context that was only whitespace is empty after trimming and is skipped here.
                if (!string.IsNullOrEmpty(nextWord))
                {
                    foreach (var trigger in nextWordTriggers)
                        if (nextWord == trigger)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.pB());
                }
                if (!string.IsNullOrEmpty(previousWord))
                {
                    foreach (var trigger in previousWordTriggers)
                        if (previousWord == trigger)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.pB());
                }
                // When no trigger matches, the word is kept as written rather than passed to the
                // substitution or fuzzy steps.
                return word;
            }
        
            // Any of these ten exact forms changes only when the previous word is exactly WZ().
            // Otherwise control falls through to the next rules.
            if (lower == DocumentStrings.LocalizedStrings.wT() || lower == DocumentStrings.LocalizedStrings.wt() || lower == DocumentStrings.LocalizedStrings.wU() || lower == DocumentStrings.LocalizedStrings.wu() || lower == DocumentStrings.LocalizedStrings.wV() || lower == DocumentStrings.LocalizedStrings.wv() || lower == DocumentStrings.LocalizedStrings.wW() || lower == DocumentStrings.LocalizedStrings.ww() || lower == DocumentStrings.LocalizedStrings.wX() || lower == DocumentStrings.LocalizedStrings.wx())
            {
                if (previousWord == DocumentStrings.LocalizedStrings.WZ())
                    return MatchCase(word, DocumentStrings.LocalizedStrings.wY());
            }
            // A word with the wy() prefix that ends in any of the same ten strings is replaced by
            // pC(), whatever its neighbours are.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.wy()))
            {
                if (lower.EndsWith(DocumentStrings.LocalizedStrings.wT()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wt()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wU()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wu()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wV()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wv()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wW()) || lower.EndsWith(DocumentStrings.LocalizedStrings.ww()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wX()) || lower.EndsWith(DocumentStrings.LocalizedStrings.wx()))
                    return MatchCase(word, DocumentStrings.LocalizedStrings.pC());
            }
            // This rule and the next one map wZ() and Xb() onto each other depending on the
            // previous word. Each returns at once, so one call never bounces between them.
            if (lower == DocumentStrings.LocalizedStrings.wZ())
            {
                if (previousWord == DocumentStrings.LocalizedStrings.wz() || previousWord == DocumentStrings.LocalizedStrings.Qb() || previousWord == DocumentStrings.LocalizedStrings.XA() || previousWord == DocumentStrings.LocalizedStrings.Xa() || previousWord == DocumentStrings.LocalizedStrings.XB())
                    return MatchCase(word, DocumentStrings.LocalizedStrings.Xb());
            }
            if (lower == DocumentStrings.LocalizedStrings.Xb())
            {
                if (previousWord == DocumentStrings.LocalizedStrings.wd() || previousWord == DocumentStrings.LocalizedStrings.XC() || previousWord == DocumentStrings.LocalizedStrings.Xc() || previousWord == DocumentStrings.LocalizedStrings.wZ())
                    return MatchCase(word, DocumentStrings.LocalizedStrings.wZ());
            }
            // Replaced unconditionally, with no context needed.
            if (lower == DocumentStrings.LocalizedStrings.pc())
                return MatchCase(word, DocumentStrings.LocalizedStrings.pD());
            // XD() becomes Xd() only before we() or wF(), and the next rule turns Xd() back into
            // XD() before XE().
            if (lower == DocumentStrings.LocalizedStrings.XD())
            {
                if (nextWord == DocumentStrings.LocalizedStrings.we() || nextWord == DocumentStrings.LocalizedStrings.wF())
                    return MatchCase(word, DocumentStrings.LocalizedStrings.Xd());
            }
            if (lower == DocumentStrings.LocalizedStrings.Xd() && nextWord == DocumentStrings.LocalizedStrings.XE())
                return MatchCase(word, DocumentStrings.LocalizedStrings.XD());
            if (lower == DocumentStrings.LocalizedStrings.Xe())
            {
                if (nextWord == DocumentStrings.LocalizedStrings.XF() || nextWord == DocumentStrings.LocalizedStrings.Xf() || nextWord == DocumentStrings.LocalizedStrings.XG())
                    return MatchCase(word, DocumentStrings.LocalizedStrings.Xg());
            }
            // Requires both the word and the previous word to match. A null previous word never
            // satisfies the rule.
            if (lower == DocumentStrings.LocalizedStrings.XH() && previousWord == DocumentStrings.LocalizedStrings.Xh())
                return MatchCase(word, DocumentStrings.LocalizedStrings.XI());
        
            // This branch always returns and falls back to xN() when no neighbour matches. The
            // order of tests is next word against the first-form list, then the second-form list,
            // then the previous word against the same two kinds of list.
            if (lower == DocumentStrings.LocalizedStrings.Xi())
            {
                var nextFirstForms = new string[]
                {
                    DocumentStrings.LocalizedStrings.XJ(),
                    DocumentStrings.LocalizedStrings.Xj(),
                    DocumentStrings.LocalizedStrings.wi(),
                    DocumentStrings.LocalizedStrings.XK(),
                    DocumentStrings.LocalizedStrings.we(),
                    DocumentStrings.LocalizedStrings.wF(),
                    DocumentStrings.LocalizedStrings.Xk(),
                    DocumentStrings.LocalizedStrings.XL(),
                    DocumentStrings.LocalizedStrings.Xl(),
                    DocumentStrings.LocalizedStrings.XM(),
                    DocumentStrings.LocalizedStrings.Xm(),
                    DocumentStrings.LocalizedStrings.XN(),
                    DocumentStrings.LocalizedStrings.Xn(),
                    DocumentStrings.LocalizedStrings.XO(),
                    DocumentStrings.LocalizedStrings.Xo(),
                    DocumentStrings.LocalizedStrings.XP(),
                    DocumentStrings.LocalizedStrings.Xp(),
                    DocumentStrings.LocalizedStrings.XQ(),
                    DocumentStrings.LocalizedStrings.Xq(),
                    DocumentStrings.LocalizedStrings.wH(),
                    DocumentStrings.LocalizedStrings.XR()
                };
                var previousFirstForms = new string[]
                {
                    DocumentStrings.LocalizedStrings.Xr(),
                    DocumentStrings.LocalizedStrings.XS(),
                    DocumentStrings.LocalizedStrings.Xs(),
                    DocumentStrings.LocalizedStrings.wo(),
                    DocumentStrings.LocalizedStrings.wM(),
                    DocumentStrings.LocalizedStrings.XT(),
                    DocumentStrings.LocalizedStrings.Xt(),
                    DocumentStrings.LocalizedStrings.XU(),
                    DocumentStrings.LocalizedStrings.Xu(),
                    DocumentStrings.LocalizedStrings.XV(),
                    DocumentStrings.LocalizedStrings.Xv()
                };
                var nextSecondForms = new string[]
                {
                    DocumentStrings.LocalizedStrings.XW(),
                    DocumentStrings.LocalizedStrings.Xw(),
                    DocumentStrings.LocalizedStrings.XX(),
                    DocumentStrings.LocalizedStrings.Xx(),
                    DocumentStrings.LocalizedStrings.XY(),
                    DocumentStrings.LocalizedStrings.Xy(),
                    DocumentStrings.LocalizedStrings.XZ(),
                    DocumentStrings.LocalizedStrings.Xz(),
                    DocumentStrings.LocalizedStrings.xA(),
                    DocumentStrings.LocalizedStrings.xa(),
                    DocumentStrings.LocalizedStrings.xB(),
                    DocumentStrings.LocalizedStrings.xb(),
                    DocumentStrings.LocalizedStrings.xC(),
                    DocumentStrings.LocalizedStrings.xc(),
                    DocumentStrings.LocalizedStrings.xD(),
                    DocumentStrings.LocalizedStrings.xd(),
                    DocumentStrings.LocalizedStrings.xE(),
                    DocumentStrings.LocalizedStrings.xe(),
                    DocumentStrings.LocalizedStrings.xF(),
                    DocumentStrings.LocalizedStrings.xf(),
                    DocumentStrings.LocalizedStrings.xG(),
                    DocumentStrings.LocalizedStrings.xg(),
                    DocumentStrings.LocalizedStrings.xH(),
                    DocumentStrings.LocalizedStrings.xh(),
                    DocumentStrings.LocalizedStrings.xI(),
                    DocumentStrings.LocalizedStrings.xi()
                };
                var previousSecondForms = new string[]
                {
                    DocumentStrings.LocalizedStrings.xJ(),
                    DocumentStrings.LocalizedStrings.xj(),
                    DocumentStrings.LocalizedStrings.xK(),
                    DocumentStrings.LocalizedStrings.xk(),
                    DocumentStrings.LocalizedStrings.xL(),
                    DocumentStrings.LocalizedStrings.xl(),
                    DocumentStrings.LocalizedStrings.xM(),
                    DocumentStrings.LocalizedStrings.xm()
                };
                
                // Because the next word is tested first, a next-word match decides the form even
                // when the previous word would point the other way.
                if (!string.IsNullOrEmpty(nextWord))
                {
                    foreach (var form in nextFirstForms)
                        if (nextWord == form)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.xN());
                    foreach (var form in nextSecondForms)
                        if (nextWord == form)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.xn());
                }
                if (!string.IsNullOrEmpty(previousWord))
                {
                    foreach (var form in previousFirstForms)
                        if (previousWord == form)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.xN());
                    foreach (var form in previousSecondForms)
                        if (previousWord == form)
                            return MatchCase(word, DocumentStrings.LocalizedStrings.xn());
                }
                // Without any matching context the first form is the default.
                return MatchCase(word, DocumentStrings.LocalizedStrings.xN());
            }
        
            // Each substitution rule replaces every occurrence of its string, not just the first.
            // The result is kept only if it is a listed word, and the first rule in this order
            // that produces a listed word wins.
            if (lower.Contains(DocumentStrings.LocalizedStrings.xO()))
            {
                var replaced = lower.Replace(DocumentStrings.LocalizedStrings.xO(), DocumentStrings.LocalizedStrings.xo());
                if (LoadWordList().Contains(replaced))
                    return MatchCase(word, replaced);
            }
            if (lower.Contains(DocumentStrings.LocalizedStrings.xP()))
            {
                var replaced = lower.Replace(DocumentStrings.LocalizedStrings.xP(), DocumentStrings.LocalizedStrings.xp());
                if (LoadWordList().Contains(replaced))
                    return MatchCase(word, replaced);
            }
            if (lower.Contains(DocumentStrings.LocalizedStrings.xQ()))
            {
                var replaced = lower.Replace(DocumentStrings.LocalizedStrings.xQ(), DocumentStrings.LocalizedStrings.xq());
                if (LoadWordList().Contains(replaced))
                    return MatchCase(word, replaced);
            }
            if (lower.Contains(DocumentStrings.LocalizedStrings.xR()))
            {
                var replaced = lower.Replace(DocumentStrings.LocalizedStrings.xR(), DocumentStrings.LocalizedStrings.xr());
                if (LoadWordList().Contains(replaced))
                    return MatchCase(word, replaced);
            }
            if (lower.Contains(DocumentStrings.LocalizedStrings.xS()))
            {
                var replaced = lower.Replace(DocumentStrings.LocalizedStrings.xS(), DocumentStrings.LocalizedStrings.xs());
                if (LoadWordList().Contains(replaced))
                    return MatchCase(word, replaced);
            }
            
            // A word with the Wu() prefix whose character at index 3 passes IsSpecialChar is
            // rebuilt as WQ() followed by everything from index 3. The length guard keeps that
            // index in range.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.Wu()) && lower.Length >= 4)
            {
                var following = lower[3];
                if (IsSpecialChar(following))
                {
                    var candidate = DocumentStrings.LocalizedStrings.WQ() + lower.Substring(3);
                    if (LoadWordList().Contains(candidate))
                        return MatchCase(word, candidate);
                }
            }
            // The Wu() exclusion keeps words already covered by the previous prefix rule out of
            // this reverse rewrite, which checks index 2 with IsUnreservedChar.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.WQ()) && !lower.StartsWith(DocumentStrings.LocalizedStrings.Wu()) && lower.Length >= 3)
            {
                var following = lower[2];
                if (IsUnreservedChar(following))
                {
                    var candidate = DocumentStrings.LocalizedStrings.Wu() + lower.Substring(2);
                    if (LoadWordList().Contains(candidate))
                        return MatchCase(word, candidate);
                }
            }
            // The same pattern applies with index 2: a WR()-prefixed word followed by a special
            // character becomes Ws() plus the rest.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.WR()) && lower.Length >= 3)
            {
                var following = lower[2];
                if (IsSpecialChar(following))
                {
                    var candidate = DocumentStrings.LocalizedStrings.Ws() + lower.Substring(2);
                    if (LoadWordList().Contains(candidate))
                        return MatchCase(word, candidate);
                }
            }
            // This is the reverse of the rule above. Words already starting with WR() or xT() are
            // excluded, so only a plain Ws() start followed by an unreserved character is
            // rewritten.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.Ws()) && !lower.StartsWith(DocumentStrings.LocalizedStrings.WR()) && !lower.StartsWith(DocumentStrings.LocalizedStrings.xT()) && lower.Length >= 2)
            {
                var following = lower[1];
                if (IsUnreservedChar(following))
                {
                    var candidate = DocumentStrings.LocalizedStrings.WR() + lower.Substring(1);
                    if (LoadWordList().Contains(candidate))
                        return MatchCase(word, candidate);
                }
            }
            // An xt() start that is not a Wo() start has its first character replaced by xU() when
            // the second character passes IsUnreservedChar.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.xt()) && !lower.StartsWith(DocumentStrings.LocalizedStrings.Wo()) && lower.Length >= 2)
            {
                var following = lower[1];
                if (IsUnreservedChar(following))
                {
                    var candidate = DocumentStrings.LocalizedStrings.xU() + lower.Substring(1);
                    if (LoadWordList().Contains(candidate))
                        return MatchCase(word, candidate);
                }
            }
            
            // Drops one trailing character if it appears in the Wm() string. The minimum length of
            // 3 keeps the stripped result at two or more characters.
            if (lower.Length >= 3 && DocumentStrings.LocalizedStrings.Wm().IndexOf(lower[lower.Length - 1]) >= 0)
            {
                var trimmed = lower.Substring(0, lower.Length - 1);
                if (LoadWordList().Contains(trimmed))
                    return MatchCase(word, trimmed);
            }
            
            var patternMatch = WordPattern.Match(lower);
            if (patternMatch.Success)
            {
                // Only the single character at the start of the match is removed, even when the
                // pattern matches a longer span.
                var withoutMatch = lower.Remove(patternMatch.Index, 1);
                if (LoadWordList().Contains(withoutMatch))
                    return MatchCase(word, withoutMatch);
            }
            
            // Tries deleting each character from left to right, and the leftmost deletion that
            // gives a listed word wins. For example "helllo" becomes "hello" at index 2 when
            // "hello" is listed.
            for (int i = 0; i < lower.Length; i++)
            {
                var shortened = lower.Remove(i, 1);
                if (LoadWordList().Contains(shortened))
                {
                    // A candidate is refused if it has the Wu()/special or WR()/special shape that
                    // the prefix rules rewrite. Otherwise a deletion could produce a form those
                    // rules would change again.
                    if (!shortened.StartsWith(DocumentStrings.LocalizedStrings.Wu()) || shortened.Length < 4 || !IsSpecialChar(shortened[3]))
                    {
                        if (!shortened.StartsWith(DocumentStrings.LocalizedStrings.WR()) || shortened.Length < 3 || !IsSpecialChar(shortened[2]))
                            return MatchCase(word, shortened);
                    }
                }
            }
            
            for (int i = 0; i < lower.Length - 1; i++)
            {
                // The array is rebuilt from lower on every pass, so each candidate differs from
                // the input by exactly one adjacent swap. A one-character word skips this loop.
                var chars = lower.ToCharArray();
                var temp = chars[i];
                chars[i] = chars[i + 1];
                chars[i + 1] = temp;
                var swapped = new string(chars);
                if (LoadWordList().Contains(swapped))
                    return MatchCase(word, swapped);
            }
            
            // The correction table is consulted only after every list-based edit has failed, so an
            // edit that yields a listed word takes precedence over a table entry.
            if (Corrections.ContainsKey(lower))
                return MatchCase(word, Corrections[lower]);
            
            // The fuzzy scan walks the whole word list on every call that gets this far, so its
            // cost grows with the list size times the cost of each EditDistance call.
            string bestMatch = null;
            var bestScore = int.MaxValue;
            foreach (var entry in LoadWordList())
            {
                // Only entries whose length differs from the word by at most one character are
                // scored, which bounds the edit distance work per entry.
                if (Math.Abs(entry.Length - lower.Length) <= 1)
                {
                    var score = EditDistance(lower, entry);
                    // A different first letter adds 2, so an entry that differs only at the start
                    // already needs a distance of 0 to stay under the threshold.
                    if (entry.Length > 0 && lower.Length > 0 && entry[0] != lower[0])
                        score += 2;
                    if (entry.Length > 0 && lower.Length > 0)
                    {
                        var wordSpecial = FindFirstSpecialChar(lower);
                        var entrySpecial = FindFirstSpecialChar(entry);
                        // The penalty applies only when both sides return a nonzero result from
                        // FindFirstSpecialChar and the two results differ.
                        if (wordSpecial != 0 && entrySpecial != 0 && wordSpecial != entrySpecial)
                            score += 2;
                    }
                    // Counts each character of the entry that is absent from the word, once per
                    // occurrence in the entry, and adds 3 per miss. A single miss therefore pushes
                    // the score past the threshold.
                    var missing = 0;
                    foreach (var ch in entry)
                        if (lower.IndexOf(ch) < 0)
                            missing++;
                    score += missing * 3;
                    // The strict comparison keeps the earliest entry in the list's enumeration
                    // order when scores tie. A score of 0 cannot be beaten, so the scan stops
                    // early.
                    if (score < bestScore)
                    {
                        bestScore = score;
                        bestMatch = entry;
                        if (score == 0)
                            break;
                    }
                }
            }
            // Only scores up to 2 are accepted. "helo" against "hello" scores 1 (one insertion,
            // same first letter, no missing letters) and is accepted. "jello" against "hello"
            // scores 1 + 2 + 3 = 6 and is rejected.
            if (bestMatch != null && bestScore <= 2)
                return MatchCase(word, bestMatch);
            return word;
        }

        /// <summary>
        /// Runs the term check alone, with the flag set to false and no progress reporting, and
        /// skips LoadData and the catalog merge.
        /// </summary>
        public static void CheckDocument(Document document, List<RecordInfo> issues)
        {
            FindTermIssues(document, issues, false, null, null);
        }

        public static void CheckDocumentWithProgress(Document document, List<RecordInfo> issues, Action<string> statusCallback = null)
        {
            // Wraps the single-argument status callback in a relay whose Forward method is passed
            // on as the two-argument progress delegate. The delegate passed on is therefore never
            // null, even when statusCallback is.
            var relay = new StatusRelay();
            relay.Callback = statusCallback;
            CheckDocumentWithProgress(document, issues, new Action<int, string>(relay.Forward));
        }
            
        /// <summary>
        /// Reports progress at 10, 20 and 30 before the term pass. It loads data first, then merges
        /// catalog matches from the whole document text into issues, and finally runs
        /// FindTermIssues with the flag set to true and the same progress delegate.
        /// </summary>
        public static void CheckDocumentWithProgress(Document document, List<RecordInfo> issues, Action<int, string> progress)
        {
            if (progress != null)
                progress(10, DocumentStrings.LocalizedStrings.xu());
            // LoadData runs before the catalog search and the term pass, which come after it in
            // this method.
            LoadData(progress);
            if (progress != null)
                progress(20, DocumentStrings.LocalizedStrings.xV());
            // An exception raised while reading the text or searching the catalog ends this step
            // without reaching the caller. Records added before the exception stay in issues, and
            // the method continues with the term pass.
            try
            {
                // Content.Text returns the document's main text as a single string, so the catalog
                // search sees the whole body at once.
                var text = document.Content.Text;
                var found = SearchCatalog(text);
                
                if (found != null && found.Count > 0)
                {
                    foreach (var record in found)
                    {
                        // Skips a record whose Code() matches an existing issue when case is
                        // ignored. Because issues grows inside this loop, repeats within the found
                        // records are also skipped after their first entry.
                        bool exists = false;
                        foreach (var existing in issues)
                        {
                            if (string.Equals(existing.Code(), record.Code(), StringComparison.OrdinalIgnoreCase))
                            {
                                exists = true;
                                break;
                            }
                        }
                        
                        if (!exists)
                        {
                            issues.Add(record);
                        }
                    }
                }
            }
            catch{}
            if (progress != null)
                progress(30, DocumentStrings.LocalizedStrings.xv());

            // The term pass runs after the catalog merge, so it sees the records just added to
            // issues.
            FindTermIssues(document, issues, true, null, progress);
        }

        /// <summary>
        /// Behaves exactly like CheckDocument, with no loading, catalog merge or progress
        /// reporting.
        /// </summary>
        public static void CheckDocumentSimple(Document document, List<RecordInfo> issues)
        {
            CheckDocument(document, issues);
        }
    }
}
