/*
 * Keeps glossary entries in one in-memory list and persists it as JSON text in a file under the
 * user's application-data folder; each entry has a name, a kind such as stop word, abbreviation or
 * synonym, a prefix and a suffix. The first call through EnsureLoaded reads that file, or builds
 * and writes the built-in defaults when it is absent. On a successful read it also patches some
 * stored entries and merges in missing defaults, and on every path it rebuilds three derived
 * indexes: a stop-word set, the abbreviation entries and a synonym form-to-name map. Each method
 * that changes the list does so under one shared lock and then calls SaveInternal, which writes
 * the file and rebuilds those indexes. Readers receive copies of the list, the abbreviation list
 * or the map, while IsKeyword reads the stop-word set directly. A flag set by a failed read or
 * parse stops file writes until a load succeeds or the store is reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LocalizedStrings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    /// <summary>
    /// Quản lý các quy tắc thay thế từ viết tắt
    /// </summary>
    public static class GlossaryStore
    {
        #region Thread Safety
        /// <summary>
        /// Lock object để đảm bảo thread safety cho các thao tác đọc/ghi rules
        /// </summary>
        private static readonly object _abbreviationLock = new object();
        #endregion

        #region Khởi tạo và Load
        /// <summary>
        /// Becomes true after the first load and is never set back to false, so EnsureLoaded reads
        /// the file once per process; ForceReload is the only shown way to read it again.
        /// </summary>
        private static bool _isLoaded = false;
        /// <summary>
        /// Set when the rules file exists but could not be read or parsed, so the defaults in
        /// memory are not written over it.
        /// </summary>
        private static bool _loadFailed = false;
        /// <summary>
        /// The source list from which the three index fields below are derived. Load, reset and
        /// ReplaceAll swap in a new list rather than clearing this one, and every change must be
        /// followed by RebuildCachedIndices, which SaveInternal does, or the indexes go stale.
        /// </summary>
        private static List<ConnectionSettings> _rules = new List<ConnectionSettings>();
        /// <summary>
        /// Holds trimmed, lowercased stop-word names plus every part of each name split at spaces,
        /// hyphens and slashes; the comparer is case-insensitive as well, so lookups ignore case.
        /// </summary>
        private static HashSet<string> _stopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Abbreviation entries in the order they appear in _rules, holding the same entry objects
        /// rather than copies.
        /// </summary>
        private static List<ConnectionSettings> _groups = new List<ConnectionSettings>();
        /// <summary>
        /// Maps each synonym form taken from an entry's Prefix to that entry's trimmed name; keys
        /// compare case-insensitively, so forms differing only in case share one slot.
        /// </summary>
        private static Dictionary<string, string> _groupLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Thread-safe getter cho _rules
        public static List<ConnectionSettings> GetEntries()
        {
            // Loading happens first; EnsureLoaded takes the same lock itself only while the store
            // is still unloaded. The returned list is new, but it holds the store's own entry
            // objects, so setting a field on one changes the stored rule without saving it or
            // rebuilding the indexes.
            EnsureLoaded();
            lock (_abbreviationLock)
            {
                return new List<ConnectionSettings>(_rules);
            }
        }

        /// <summary>
        /// Tìm đường dẫn file quy tắc JSON trong thư mục ApplicationData
        /// </summary>
        private static string GetFilePath()
        {
            try
            {
                // Creates the support folder when it is missing, so merely resolving the path can
                // write to disk.
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string supportDir = Path.Combine(appDataDir, LocalizedStrings.uM());
                if (!Directory.Exists(supportDir))
                {
                    Directory.CreateDirectory(supportDir);
                }
                return Path.Combine(supportDir, LocalizedStrings.aUb());
            }
            catch
            {
                // Any failure while locating or creating the folder yields the bare file name,
                // which later file calls resolve against the process's current directory.
                return LocalizedStrings.aUb();
            }
        }

        /// <summary>
        /// Load rules từ file JSON hoặc tạo mới
        /// </summary>
        public static void EnsureLoaded()
        {
            // Unlocked fast path: once loaded, callers return here without contending for the
            // lock.
            if (_isLoaded) return;

            lock (_abbreviationLock)
            {
                if (_isLoaded) return; // Double-check sau khi acquire lock

                // LoadInternal may write the file itself, when it is missing or after a successful
                // merge, before the flag is set, so the first call that triggers loading can
                // include a disk write.
                LoadInternal();
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Xây dựng stopWordsSet và groupLookup O(1)
        /// </summary>
        private static void RebuildCachedIndices()
        {
            // Fresh collections are filled and assigned only at the end, so IsKeyword, which reads
            // _stopWords without the lock, sees either the old complete set or the new one, never
            // a half-filled set.
            HashSet<string> newStopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<ConnectionSettings> newGroups = new List<ConnectionSettings>();
            Dictionary<string, string> newGroupLookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in _rules)
            {
                // Entries with a null or empty name are left out of all three indexes, though they
                // stay in _rules.
                if (string.IsNullOrEmpty(item.Name())) continue;

                if (item.Kind() == SettingKind.STOP_WORD)
                {
                    // Example: a stop-word entry named "New York-City/Area" adds "new
                    // york-city/area" as a whole, then "new", "york", "city" and "area" from the
                    // split, so IsKeyword("york") is true on its own.
                    string key = item.Name().Trim().ToLowerInvariant();
                    newStopWords.Add(key);

                    // Thêm sub-word cho cụm từ
                    string[] parts = item.Name().Split(new char[] { ' ', '-', '/' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string part in parts)
                    {
                        string partKey = part.Trim().ToLowerInvariant();
                        if (!string.IsNullOrEmpty(partKey)) newStopWords.Add(partKey);
                    }
                }
                else if (item.Kind() == SettingKind.ABBREVIATION)
                {
                    // Only the entry reference is kept here, with no normalisation of its name or
                    // replacement; GetRawEntries hands these out.
                    newGroups.Add(item);
                }
                else if (item.Kind() == SettingKind.SYNONYM)
                {
                    // Thêm cặp synonym thật vào lookup O(1)
                    string originalValue = item.Name().Trim();
                    // Prefix holds the alternative forms separated by commas or semicolons, and a
                    // synonym with an empty Prefix adds nothing to the map. Example: name " New
                    // York " with Prefix "NY; N.Y.,nyc" gives keys "NY", "N.Y." and "nyc", each
                    // mapping to "New York".
                    if (!string.IsNullOrEmpty(item.Prefix()))
                    {
                        string[] forms = item.Prefix().Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string form in forms)
                        {
                            string cleanForm = form.Trim();
                            if (!string.IsNullOrEmpty(cleanForm))
                            {
                                // Indexer assignment rather than Add, so a form claimed by two
                                // synonyms does not throw; the entry later in _rules wins.
                                newGroupLookup[cleanForm] = originalValue;
                            }
                        }
                    }
                }
            }

            // Three reference swaps; callers holding the lock see all three updated together.
            _stopWords = newStopWords;
            _groups = newGroups;
            _groupLookup = newGroupLookup;
        }

        /// <summary>
        /// Kiểm tra từ có phải stop-word không — O(1)
        /// </summary>
        public static bool IsKeyword(string word)
        {
            // Null or empty input returns false without triggering a load.
            if (string.IsNullOrEmpty(word)) return false;
            EnsureLoaded();

            // Normalised the same way the set keys were built, so spaces around the argument are
            // ignored. The read takes no lock and relies on RebuildCachedIndices replacing the set
            // reference rather than editing the set.
            string key = word.Trim().ToLowerInvariant();
            return _stopWords.Contains(key);
        }

        /// <summary>
        /// Lấy danh sách quy tắc viết tắt
        /// </summary>
        public static List<ConnectionSettings> GetRawEntries()
        {
            EnsureLoaded();

            lock (_abbreviationLock)
            {
                // New list of the same abbreviation entry objects; adding or removing items in it
                // does not affect the store.
                return new List<ConnectionSettings>(_groups);
            }
        }

        /// <summary>
        /// Lấy synonym lookup — O(1)
        /// </summary>
        public static Dictionary<string, string> GetAliasMap()
        {
            EnsureLoaded();

            lock (_abbreviationLock)
            {
                // The copy is given the same case-insensitive comparer; without it, lookups on the
                // returned map would become case-sensitive although the index is not.
                return new Dictionary<string, string>(_groupLookup, StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Buộc đọc lại file JSON
        /// </summary>
        public static void ForceReload()
        {
            // Rereads the file even when already loaded, bypassing EnsureLoaded; if the file no
            // longer exists, the defaults are rebuilt and written again. Setting _isLoaded keeps a
            // later EnsureLoaded from loading a second time.
            lock (_abbreviationLock)
            {
                LoadInternal();
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Load rules từ file - phải gọi trong lock
        /// </summary>
        private static void LoadInternal()
        {
            // Replaces _rules, and every path through this method leaves the indexes rebuilt to
            // match it.
            string path = GetFilePath();
            // Cleared first so that a successful read after an earlier failure re-enables saving;
            // the catch below sets it again if this read fails.
            _loadFailed = false;
            // With no file, the defaults are installed, indexed and written out at once, which
            // creates the file for the next run; this path returns before the common rebuild at
            // the end.
            if (!File.Exists(path))
            {
                _rules = CreateDefaultEntries();
                RebuildCachedIndices();
                SaveInternal();
                return;
            }

            try
            {
                // A read error, such as a locked or unreadable file, lands in the catch just like
                // a parse error.
                string json = File.ReadAllText(path, Encoding.UTF8);
                List<ConnectionSettings> loaded = ParseJsonArray(json);

                // Cập nhật các quy tắc đã lỗi thời trong file
                if (loaded != null && loaded.Count > 0)
                {
                    // The patches and merge run only when at least one entry parsed. An empty
                    // parse result falls to the else branch, where defaults are used in memory
                    // without saving; _loadFailed stays false, so the next save overwrites that
                    // file with the current list.
                    List<ConnectionSettings> defaults = CreateDefaultEntries();

                    // Every loaded entry whose name equals either of these two names, ignoring
                    // case, is dropped at each load, so such an entry lasts only until the next
                    // load.
                    loaded.RemoveAll(r => (string.Equals(r.Name(), LocalizedStrings.aYr(), StringComparison.OrdinalIgnoreCase) || string.Equals(r.Name(), LocalizedStrings.aYS(), StringComparison.OrdinalIgnoreCase)));
                    // Find returns only the first match, so a second entry with the same name
                    // keeps its values. This entry is renamed and given a new suffix matching a
                    // default entry's name and suffix, so the merge below finds it under the new
                    // name and does not append a second copy; its kind and prefix are kept.
                    ConnectionSettings _rrd1 = loaded.Find(r => string.Equals(r.Name(), LocalizedStrings.aYs(), StringComparison.OrdinalIgnoreCase));
                    if (_rrd1 != null) { _rrd1.Name(LocalizedStrings.aUC()); _rrd1.Suffix(LocalizedStrings.aUc()); }
                    // These four patches give stored entries the same suffix their same-named
                    // entries carry in CreateDefaultEntries. The merge below never changes the
                    // suffix of an existing entry, so this is the only way such stored values get
                    // updated, and changing one of those defaults means changing the matching
                    // patch here.
                    ConnectionSettings _rrd2 = loaded.Find(r => string.Equals(r.Name(), LocalizedStrings.awm(), StringComparison.OrdinalIgnoreCase));
                    if (_rrd2 != null) { _rrd2.Suffix(LocalizedStrings.aUD()); }
                    ConnectionSettings _rrd3 = loaded.Find(r => string.Equals(r.Name(), LocalizedStrings.aVL(), StringComparison.OrdinalIgnoreCase));
                    if (_rrd3 != null) { _rrd3.Suffix(LocalizedStrings.aUd()); }

                    ConnectionSettings _rrd4 = loaded.Find(r => string.Equals(r.Name(), LocalizedStrings.aVM(), StringComparison.OrdinalIgnoreCase));
                    if (_rrd4 != null) { _rrd4.Suffix(LocalizedStrings.aUE()); }

                    ConnectionSettings _rrd5 = loaded.Find(r => string.Equals(r.Name(), LocalizedStrings.aVl(), StringComparison.OrdinalIgnoreCase));
                    if (_rrd5 != null) { _rrd5.Suffix(LocalizedStrings.aUe()); }

                    // Add default rules nếu chưa có trong loaded
                    foreach (var def in defaults)
                    {
                        // Each default is looked up by name, ignoring case, and a missing one is
                        // appended after the loaded entries in default order. A default removed
                        // with RemoveByName therefore comes back at the next load.
                        if (loaded.Find(r => string.Equals(r.Name(), def.Name(), StringComparison.OrdinalIgnoreCase)) == null)
                        {
                            loaded.Add(def);
                        }
                        else
                        {
                            // Bổ sung các dạng đồng nghĩa nếu file JSON cũ chưa có
                            ConnectionSettings loadedRule = loaded.Find(r => string.Equals(r.Name(), def.Name(), StringComparison.OrdinalIgnoreCase));
                            // Only a synonym default whose stored counterpart has an empty Prefix
                            // changes that entry: its kind becomes synonym and it takes the
                            // default's forms. Example: a stored stop-word entry with an empty
                            // Prefix becomes a synonym carrying the default's forms, while a
                            // stored synonym with its own forms is left alone.
                            if (def.Kind() == SettingKind.SYNONYM && string.IsNullOrEmpty(loadedRule.Prefix()))
                            {
                                loadedRule.Kind(def.Kind());
                                loadedRule.Prefix(def.Prefix());
                            }
                        }
                    }
                    // The merged list is written back so the removals, patches and added defaults
                    // persist; SaveInternal rebuilds the indexes here, and the rebuild at the end
                    // runs again.
                    _rules = loaded;
                    SaveInternal();
                }
                else
                {
                    _rules = CreateDefaultEntries();
                }
            }
            catch
            {
                // Any read or parse failure falls back to defaults without saving, which leaves
                // the file on disk untouched. Later saves also skip the write until a load succeeds.
                _loadFailed = true;
                _rules = CreateDefaultEntries();
            }

            // Reached after a merge, an empty parse or a failure, so the indexes match whatever
            // _rules now holds.
            RebuildCachedIndices();
        }
        #endregion

        #region Lưu file
        /// <summary>
        /// Lưu rules vào file JSON
        /// </summary>
        public static void SaveNow()
        {
            // Takes the lock because SaveInternal reads _rules and replaces the index fields.
            lock (_abbreviationLock)
            {
                SaveInternal();
            }
        }

        /// <summary>
        /// Lưu rules vào file - phải gọi trong lock
        /// </summary>
        private static void SaveInternal()
        {
            try
            {
                string path = GetFilePath();
                // The JSON is built even when the write is skipped, and the indexes are rebuilt
                // either way; only the disk write depends on the failure flag.
                string json = BuildJson(_rules);
                if (!_loadFailed) File.WriteAllText(path, json, Encoding.UTF8);
                // The rebuild follows the write, so if WriteAllText throws, the empty catch skips
                // it and the indexes keep describing the earlier list until a later save or load
                // succeeds; callers get no sign of the failure.
                RebuildCachedIndices();
            }
            catch { }
        }

        /// <summary>
        /// Reset về mặc định
        /// </summary>
        public static void ResetToDefaults()
        {
            // Clearing the flag before saving lets the defaults overwrite a file that failed to
            // load, which is how such a file gets replaced; any user entries it held are lost.
            lock (_abbreviationLock)
            {
                _rules = CreateDefaultEntries();
                _loadFailed = false;
                SaveInternal();
            }
        }
        #endregion

        #region Thao tác quy tắc
        /// <summary>
        /// Thêm hoặc cập nhật quy tắc
        /// </summary>
        public static void AddOrUpdate(string original, SettingKind type, string replacement, string category = "")
        {
            // A null or empty name is ignored without saving; otherwise the name is trimmed before
            // it is matched and stored.
            if (string.IsNullOrEmpty(original)) return;
            EnsureLoaded();

            original = original.Trim();

            lock (_abbreviationLock)
            {
                // Matches on the trimmed name ignoring case and updates only the first such entry.
                int idx = _rules.FindIndex(r => string.Equals(r.Name(), original, StringComparison.OrdinalIgnoreCase));
                if (idx >= 0)
                {
                    // The name is rewritten with the caller's casing, so passing "ny" for a stored
                    // "NY" changes the stored spelling too.
                    _rules[idx].Name(original);
                    _rules[idx].Kind(type);
                    // A null category or replacement becomes LocalizedStrings.A() rather than
                    // null; the category is trimmed but the replacement is stored as given.
                    _rules[idx].Prefix(category != null ? category.Trim() : LocalizedStrings.A());
                    _rules[idx].Suffix(replacement ?? LocalizedStrings.A());
                }
                else
                {
                    // New entries go to the end of the list; the constructor takes the replacement
                    // before the category, the same order ParseJsonArray uses.
                    _rules.Add(new ConnectionSettings(original, type, replacement ?? LocalizedStrings.A(), category != null ? category.Trim() : LocalizedStrings.A()));
                }

                // Each call writes the whole file and rebuilds every index, so ReplaceAll saves
                // once for a batch of changes.
                SaveInternal();
            }
        }

        /// <summary>
        /// Xóa quy tắc
        /// </summary>
        public static bool RemoveByName(string original)
        {
            if (string.IsNullOrEmpty(original)) return false;
            EnsureLoaded();

            lock (_abbreviationLock)
            {
                // Removes every entry with the trimmed name, ignoring case, not only the first.
                // Nothing is saved when none matched, and true is returned only when at least one
                // was removed.
                int removed = _rules.RemoveAll(r => string.Equals(r.Name(), original.Trim(), StringComparison.OrdinalIgnoreCase));
                if (removed > 0)
                {
                    SaveInternal();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Thay thế toàn bộ quy tắc bằng danh sách mới (Bulk import/edit)
        /// </summary>
        public static void ReplaceAll(List<ConnectionSettings> newRules)
        {
            if (newRules == null) return;
            // Loading first keeps a later EnsureLoaded from running the load, which would re-add
            // defaults missing from newRules and apply the patches again.
            EnsureLoaded();

            lock (_abbreviationLock)
            {
                // Copied into a new list, so later changes to the caller's list do not reach the
                // store. Entries are not checked: duplicates are kept, and null-named entries are
                // skipped only by the indexes.
                _rules = new List<ConnectionSettings>(newRules);
                SaveInternal();
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Returns a new list of new entry objects on every call, so LoadInternal and
        /// ResetToDefaults can modify the result freely. Its order is the order entries are written
        /// to a fresh file: seven synonyms with their own fourth argument, then stop-word and
        /// abbreviation blocks added through the local helper.
        /// </summary>
        public static List<ConnectionSettings> CreateDefaultEntries()
        {
            List<ConnectionSettings> list = new List<ConnectionSettings>();
            // The helper fixes the fourth constructor argument to the same value for every
            // non-synonym default and appends to list through the closure.
            Action<string, SettingKind, string> add = (name, kind, value) =>
                list.Add(new ConnectionSettings(name, kind, value, LocalizedStrings.A()));

            // ========== Đồng nghĩa (Synonym) ==========
            list.Add(new ConnectionSettings(LocalizedStrings.aUF(), SettingKind.SYNONYM, LocalizedStrings.aUf(), LocalizedStrings.aUG()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUg(), SettingKind.SYNONYM, LocalizedStrings.aUH(), LocalizedStrings.aUh()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUI(), SettingKind.SYNONYM, LocalizedStrings.aUi(), LocalizedStrings.aUJ()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUj(), SettingKind.SYNONYM, LocalizedStrings.aUK(), LocalizedStrings.aUk()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUL(), SettingKind.SYNONYM, LocalizedStrings.aUl(), LocalizedStrings.aUM()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUm(), SettingKind.SYNONYM, LocalizedStrings.aUN(), LocalizedStrings.aUn()));
            list.Add(new ConnectionSettings(LocalizedStrings.aUO(), SettingKind.SYNONYM, LocalizedStrings.aUo(), LocalizedStrings.aUP()));

            // Stop-word names feed the stop-word set, each also split into parts there; the third
            // argument is the replacement position, which none of the indexes read.
            add(LocalizedStrings.aUp(), SettingKind.STOP_WORD, LocalizedStrings.aUQ());
            add(LocalizedStrings.aUq(), SettingKind.STOP_WORD, LocalizedStrings.aUR());
            add(LocalizedStrings.aUr(), SettingKind.STOP_WORD, LocalizedStrings.aUS());

            // Abbreviation defaults reach callers only through GetRawEntries, with name and
            // replacement used as given.
            add(LocalizedStrings.Fh(), SettingKind.ABBREVIATION, LocalizedStrings.aUs());
            add(LocalizedStrings.fG(), SettingKind.ABBREVIATION, LocalizedStrings.aUT());
            add(LocalizedStrings.aUt(), SettingKind.ABBREVIATION, LocalizedStrings.aUU());
            add(LocalizedStrings.aUu(), SettingKind.ABBREVIATION, LocalizedStrings.aUV());
            add(LocalizedStrings.aUv(), SettingKind.ABBREVIATION, LocalizedStrings.aUW());
            add(LocalizedStrings.aUw(), SettingKind.ABBREVIATION, LocalizedStrings.aUX());
            add(LocalizedStrings.aUx(), SettingKind.ABBREVIATION, LocalizedStrings.aUY());
            add(LocalizedStrings.aUy(), SettingKind.ABBREVIATION, LocalizedStrings.aUZ());
            add(LocalizedStrings.aUz(), SettingKind.ABBREVIATION, LocalizedStrings.auA());
            add(LocalizedStrings.aua(), SettingKind.ABBREVIATION, LocalizedStrings.auB());
            add(LocalizedStrings.fM(), SettingKind.ABBREVIATION, LocalizedStrings.aub());
            add(LocalizedStrings.fJ(), SettingKind.ABBREVIATION, LocalizedStrings.auC());
            add(LocalizedStrings.auc(), SettingKind.ABBREVIATION, LocalizedStrings.auD());
            add(LocalizedStrings.aud(), SettingKind.ABBREVIATION, LocalizedStrings.auE());

            add(LocalizedStrings.aue(), SettingKind.STOP_WORD, LocalizedStrings.auF());
            add(LocalizedStrings.auf(), SettingKind.STOP_WORD, LocalizedStrings.auG());
            add(LocalizedStrings.aug(), SettingKind.STOP_WORD, LocalizedStrings.auH());
            add(LocalizedStrings.auh(), SettingKind.STOP_WORD, LocalizedStrings.auI());
            add(LocalizedStrings.aui(), SettingKind.STOP_WORD, LocalizedStrings.auJ());
            add(LocalizedStrings.auj(), SettingKind.STOP_WORD, LocalizedStrings.auK());
            add(LocalizedStrings.auk(), SettingKind.STOP_WORD, LocalizedStrings.auL());
            add(LocalizedStrings.NW(), SettingKind.STOP_WORD, LocalizedStrings.aul());
            add(LocalizedStrings.auM(), SettingKind.STOP_WORD, LocalizedStrings.aum());
            add(LocalizedStrings.auN(), SettingKind.STOP_WORD, LocalizedStrings.aun());
            add(LocalizedStrings.auO(), SettingKind.STOP_WORD, LocalizedStrings.auo());
            add(LocalizedStrings.auP(), SettingKind.STOP_WORD, LocalizedStrings.aup());
            add(LocalizedStrings.auQ(), SettingKind.STOP_WORD, LocalizedStrings.auq());
            add(LocalizedStrings.auR(), SettingKind.STOP_WORD, LocalizedStrings.aur());
            add(LocalizedStrings.auS(), SettingKind.STOP_WORD, LocalizedStrings.aus());
            add(LocalizedStrings.auT(), SettingKind.STOP_WORD, LocalizedStrings.aut());
            add(LocalizedStrings.auU(), SettingKind.STOP_WORD, LocalizedStrings.auu());
            add(LocalizedStrings.auV(), SettingKind.STOP_WORD, LocalizedStrings.auv());
            add(LocalizedStrings.auW(), SettingKind.STOP_WORD, LocalizedStrings.auw());
            add(LocalizedStrings.auX(), SettingKind.STOP_WORD, LocalizedStrings.aux());
            add(LocalizedStrings.auY(), SettingKind.STOP_WORD, LocalizedStrings.auy());
            add(LocalizedStrings.auZ(), SettingKind.STOP_WORD, LocalizedStrings.auz());
            add(LocalizedStrings.aVA(), SettingKind.STOP_WORD, LocalizedStrings.aVa());
            add(LocalizedStrings.aVB(), SettingKind.STOP_WORD, LocalizedStrings.aVb());
            add(LocalizedStrings.aVC(), SettingKind.STOP_WORD, LocalizedStrings.aVc());
            add(LocalizedStrings.aVD(), SettingKind.STOP_WORD, LocalizedStrings.aVd());
            add(LocalizedStrings.aVE(), SettingKind.STOP_WORD, LocalizedStrings.aVe());
            add(LocalizedStrings.aVF(), SettingKind.STOP_WORD, LocalizedStrings.aVf());
            add(LocalizedStrings.aVG(), SettingKind.STOP_WORD, LocalizedStrings.aVg());
            add(LocalizedStrings.aVH(), SettingKind.STOP_WORD, LocalizedStrings.aVh());
            add(LocalizedStrings.aVI(), SettingKind.STOP_WORD, LocalizedStrings.aVi());
            add(LocalizedStrings.aVJ(), SettingKind.STOP_WORD, LocalizedStrings.aVj());
            add(LocalizedStrings.aVK(), SettingKind.STOP_WORD, LocalizedStrings.aVk());
            // These three entries share names and replacements with the suffix patches in
            // LoadInternal. Files written before get the values set in those patches, not the ones
            // here, so edit both together.
            add(LocalizedStrings.aVL(), SettingKind.STOP_WORD, LocalizedStrings.aUd());
            add(LocalizedStrings.aVl(), SettingKind.STOP_WORD, LocalizedStrings.aUe());
            add(LocalizedStrings.aVM(), SettingKind.STOP_WORD, LocalizedStrings.aUE());
            add(LocalizedStrings.aVm(), SettingKind.STOP_WORD, LocalizedStrings.aVN());
            add(LocalizedStrings.aVn(), SettingKind.STOP_WORD, LocalizedStrings.aVO());
            add(LocalizedStrings.aVo(), SettingKind.STOP_WORD, LocalizedStrings.aVP());
            // The replacements on these eight lines are the same LocalizedStrings members used as
            // names of abbreviation defaults above, so each of those strings appears in both
            // roles.
            add(LocalizedStrings.fs(), SettingKind.STOP_WORD, LocalizedStrings.Fh());
            add(LocalizedStrings.nO(), SettingKind.STOP_WORD, LocalizedStrings.fG());
            add(LocalizedStrings.nP(), SettingKind.STOP_WORD, LocalizedStrings.aUt());
            add(LocalizedStrings.np(), SettingKind.STOP_WORD, LocalizedStrings.aUu());
            add(LocalizedStrings.nq(), SettingKind.STOP_WORD, LocalizedStrings.aUv());
            add(LocalizedStrings.nQ(), SettingKind.STOP_WORD, LocalizedStrings.aUw());
            add(LocalizedStrings.no(), SettingKind.STOP_WORD, LocalizedStrings.aUx());
            add(LocalizedStrings.Jn(), SettingKind.STOP_WORD, LocalizedStrings.fM());
            add(LocalizedStrings.aVp(), SettingKind.STOP_WORD, LocalizedStrings.aVQ());
            add(LocalizedStrings.aVq(), SettingKind.STOP_WORD, LocalizedStrings.aVR());
            add(LocalizedStrings.aVr(), SettingKind.STOP_WORD, LocalizedStrings.aVS());
            add(LocalizedStrings.aVs(), SettingKind.STOP_WORD, LocalizedStrings.aVT());
            add(LocalizedStrings.aVt(), SettingKind.STOP_WORD, LocalizedStrings.aVU());
            add(LocalizedStrings.aVu(), SettingKind.STOP_WORD, LocalizedStrings.aVV());
            add(LocalizedStrings.aVv(), SettingKind.STOP_WORD, LocalizedStrings.aVW());
            add(LocalizedStrings.aVw(), SettingKind.STOP_WORD, LocalizedStrings.aVX());
            add(LocalizedStrings.aVx(), SettingKind.STOP_WORD, LocalizedStrings.aVY());
            add(LocalizedStrings.aVy(), SettingKind.STOP_WORD, LocalizedStrings.aVZ());
            add(LocalizedStrings.aVz(), SettingKind.STOP_WORD, LocalizedStrings.avA());
            add(LocalizedStrings.ava(), SettingKind.STOP_WORD, LocalizedStrings.avB());
            add(LocalizedStrings.avb(), SettingKind.STOP_WORD, LocalizedStrings.avC());
            add(LocalizedStrings.avc(), SettingKind.STOP_WORD, LocalizedStrings.avD());
            add(LocalizedStrings.avd(), SettingKind.STOP_WORD, LocalizedStrings.avE());
            add(LocalizedStrings.abY(), SettingKind.STOP_WORD, LocalizedStrings.ave());
            add(LocalizedStrings.avF(), SettingKind.STOP_WORD, LocalizedStrings.avf());
            add(LocalizedStrings.avG(), SettingKind.STOP_WORD, LocalizedStrings.avg());
            add(LocalizedStrings.avH(), SettingKind.STOP_WORD, LocalizedStrings.avh());
            add(LocalizedStrings.avI(), SettingKind.STOP_WORD, LocalizedStrings.avi());
            add(LocalizedStrings.avJ(), SettingKind.STOP_WORD, LocalizedStrings.avj());
            add(LocalizedStrings.avK(), SettingKind.STOP_WORD, LocalizedStrings.avk());
            add(LocalizedStrings.avL(), SettingKind.STOP_WORD, LocalizedStrings.avl());
            add(LocalizedStrings.avM(), SettingKind.STOP_WORD, LocalizedStrings.avm());
            add(LocalizedStrings.avN(), SettingKind.STOP_WORD, LocalizedStrings.avn());
            add(LocalizedStrings.avO(), SettingKind.STOP_WORD, LocalizedStrings.avo());
            add(LocalizedStrings.avP(), SettingKind.STOP_WORD, LocalizedStrings.avp());
            add(LocalizedStrings.avQ(), SettingKind.STOP_WORD, LocalizedStrings.avq());
            add(LocalizedStrings.avR(), SettingKind.STOP_WORD, LocalizedStrings.avr());
            add(LocalizedStrings.avS(), SettingKind.STOP_WORD, LocalizedStrings.avs());

            add(LocalizedStrings.avT(), SettingKind.ABBREVIATION, LocalizedStrings.avt());
            add(LocalizedStrings.avU(), SettingKind.ABBREVIATION, LocalizedStrings.avu());
            add(LocalizedStrings.avV(), SettingKind.ABBREVIATION, LocalizedStrings.avv());
            add(LocalizedStrings.avW(), SettingKind.ABBREVIATION, LocalizedStrings.avw());
            add(LocalizedStrings.avX(), SettingKind.ABBREVIATION, LocalizedStrings.avx());
            add(LocalizedStrings.avY(), SettingKind.ABBREVIATION, LocalizedStrings.avy());
            add(LocalizedStrings.avZ(), SettingKind.ABBREVIATION, LocalizedStrings.avz());
            add(LocalizedStrings.aWA(), SettingKind.ABBREVIATION, LocalizedStrings.aWa());
            add(LocalizedStrings.aWB(), SettingKind.ABBREVIATION, LocalizedStrings.aWb());
            add(LocalizedStrings.aWC(), SettingKind.ABBREVIATION, LocalizedStrings.aWc());
            add(LocalizedStrings.aWD(), SettingKind.ABBREVIATION, LocalizedStrings.aWd());
            add(LocalizedStrings.aWE(), SettingKind.ABBREVIATION, LocalizedStrings.aWe());
            add(LocalizedStrings.aWF(), SettingKind.ABBREVIATION, LocalizedStrings.aWf());
            add(LocalizedStrings.aWG(), SettingKind.ABBREVIATION, LocalizedStrings.aWg());
            add(LocalizedStrings.aWH(), SettingKind.ABBREVIATION, LocalizedStrings.aWh());
            add(LocalizedStrings.aWI(), SettingKind.ABBREVIATION, LocalizedStrings.aWi());
            add(LocalizedStrings.aWJ(), SettingKind.ABBREVIATION, LocalizedStrings.aWj());
            add(LocalizedStrings.aWK(), SettingKind.ABBREVIATION, LocalizedStrings.aWk());
            add(LocalizedStrings.aWL(), SettingKind.ABBREVIATION, LocalizedStrings.aWl());
            add(LocalizedStrings.aWM(), SettingKind.ABBREVIATION, LocalizedStrings.aWm());
            add(LocalizedStrings.aWN(), SettingKind.ABBREVIATION, LocalizedStrings.aWn());
            add(LocalizedStrings.aWO(), SettingKind.ABBREVIATION, LocalizedStrings.aWo());

            // Các cụm cùng một dạng viết tắt
            string[] sharedAbbreviation = new string[]
            {
                LocalizedStrings.aWP(), LocalizedStrings.aWQ(), LocalizedStrings.aWq(), LocalizedStrings.aWR(),
                LocalizedStrings.aWr(), LocalizedStrings.aWS(), LocalizedStrings.aWs(), LocalizedStrings.aWT(),
                LocalizedStrings.aWt(), LocalizedStrings.aWU(), LocalizedStrings.aWu(), LocalizedStrings.aWV(),
                LocalizedStrings.aWv(), LocalizedStrings.aWW(), LocalizedStrings.aWw(), LocalizedStrings.aWX(),
                LocalizedStrings.aWx(), LocalizedStrings.aWY(), LocalizedStrings.aWy(), LocalizedStrings.aWZ(),
                LocalizedStrings.aWz(), LocalizedStrings.awA(), LocalizedStrings.awa(), LocalizedStrings.awB(),
                LocalizedStrings.awb(), LocalizedStrings.awC()
            };
            // Each of the 26 names becomes its own abbreviation entry with one shared replacement;
            // the merge in LoadInternal compares names, so each one is added separately to files
            // written before.
            foreach (string name in sharedAbbreviation)
            {
                add(name, SettingKind.ABBREVIATION, LocalizedStrings.aWp());
            }

            add(LocalizedStrings.awc(), SettingKind.ABBREVIATION, LocalizedStrings.awD());
            add(LocalizedStrings.awd(), SettingKind.ABBREVIATION, LocalizedStrings.awE());
            add(LocalizedStrings.awe(), SettingKind.ABBREVIATION, LocalizedStrings.awF());
            add(LocalizedStrings.awf(), SettingKind.ABBREVIATION, LocalizedStrings.awG());
            add(LocalizedStrings.awg(), SettingKind.ABBREVIATION, LocalizedStrings.awH());
            add(LocalizedStrings.awh(), SettingKind.ABBREVIATION, LocalizedStrings.awI());
            add(LocalizedStrings.awi(), SettingKind.ABBREVIATION, LocalizedStrings.awJ());

            add(LocalizedStrings.awj(), SettingKind.STOP_WORD, LocalizedStrings.awK());
            add(LocalizedStrings.awk(), SettingKind.STOP_WORD, LocalizedStrings.awL());
            add(LocalizedStrings.awl(), SettingKind.STOP_WORD, LocalizedStrings.awM());
            // Name and replacement here match the suffix patch for this name in LoadInternal.
            add(LocalizedStrings.awm(), SettingKind.STOP_WORD, LocalizedStrings.aUD());
            add(LocalizedStrings.awN(), SettingKind.STOP_WORD, LocalizedStrings.awn());
            add(LocalizedStrings.awO(), SettingKind.STOP_WORD, LocalizedStrings.awo());
            add(LocalizedStrings.awP(), SettingKind.STOP_WORD, LocalizedStrings.awp());
            add(LocalizedStrings.awQ(), SettingKind.STOP_WORD, LocalizedStrings.awq());
            add(LocalizedStrings.awR(), SettingKind.STOP_WORD, LocalizedStrings.awr());
            add(LocalizedStrings.awS(), SettingKind.STOP_WORD, LocalizedStrings.aws());
            add(LocalizedStrings.awT(), SettingKind.STOP_WORD, LocalizedStrings.awt());
            add(LocalizedStrings.awU(), SettingKind.STOP_WORD, LocalizedStrings.awu());
            add(LocalizedStrings.awV(), SettingKind.STOP_WORD, LocalizedStrings.awv());
            add(LocalizedStrings.awW(), SettingKind.STOP_WORD, LocalizedStrings.aww());
            add(LocalizedStrings.awX(), SettingKind.STOP_WORD, LocalizedStrings.awx());
            add(LocalizedStrings.awY(), SettingKind.STOP_WORD, LocalizedStrings.awy());
            add(LocalizedStrings.awZ(), SettingKind.STOP_WORD, LocalizedStrings.awz());
            add(LocalizedStrings.aXA(), SettingKind.STOP_WORD, LocalizedStrings.aXa());
            add(LocalizedStrings.aXB(), SettingKind.STOP_WORD, LocalizedStrings.aXb());
            add(LocalizedStrings.aXC(), SettingKind.STOP_WORD, LocalizedStrings.aXc());
            add(LocalizedStrings.aXD(), SettingKind.STOP_WORD, LocalizedStrings.aXd());
            add(LocalizedStrings.aXE(), SettingKind.STOP_WORD, LocalizedStrings.aXe());
            add(LocalizedStrings.aXF(), SettingKind.STOP_WORD, LocalizedStrings.aXf());
            // This is the name and replacement the rename patch in LoadInternal gives to a stored
            // entry, so after that patch the merge finds this default already present.
            add(LocalizedStrings.aUC(), SettingKind.STOP_WORD, LocalizedStrings.aUc());
            add(LocalizedStrings.aXG(), SettingKind.STOP_WORD, LocalizedStrings.aXg());
            add(LocalizedStrings.aXH(), SettingKind.STOP_WORD, LocalizedStrings.aXh());
            add(LocalizedStrings.aXI(), SettingKind.STOP_WORD, LocalizedStrings.aXi());

            // Các cụm cùng một giá trị thay thế
            string[] sharedReplacement = new string[]
            {
                LocalizedStrings.aXJ(), LocalizedStrings.aXK(), LocalizedStrings.aXk(), LocalizedStrings.aXL(),
                LocalizedStrings.aXl(), LocalizedStrings.aXM(), LocalizedStrings.aXm(), LocalizedStrings.aXN(),
                LocalizedStrings.aXn(), LocalizedStrings.aXO(), LocalizedStrings.aXo(), LocalizedStrings.aXP(),
                LocalizedStrings.aXp(), LocalizedStrings.aXQ(), LocalizedStrings.aXq(), LocalizedStrings.aXR(),
                LocalizedStrings.aXr(), LocalizedStrings.aXS(), LocalizedStrings.aXs(), LocalizedStrings.aXT(),
                LocalizedStrings.aXt(), LocalizedStrings.aXU(), LocalizedStrings.aXu(), LocalizedStrings.aXV(),
                LocalizedStrings.aXv(), LocalizedStrings.aXW(), LocalizedStrings.aXw(), LocalizedStrings.aXX(),
                LocalizedStrings.aXx(), LocalizedStrings.aXY(), LocalizedStrings.aXy(), LocalizedStrings.aXZ(),
                LocalizedStrings.aXz()
            };
            // Same pattern as the block above: each of the 33 names is added as a separate
            // abbreviation entry sharing one replacement.
            foreach (string name in sharedReplacement)
            {
                add(name, SettingKind.ABBREVIATION, LocalizedStrings.aXj());
            }

            add(LocalizedStrings.axA(), SettingKind.STOP_WORD, LocalizedStrings.axa());
            add(LocalizedStrings.axB(), SettingKind.STOP_WORD, LocalizedStrings.axb());
            // Two abbreviation entries sit between stop-word blocks; their position only affects
            // file order and the order GetRawEntries returns.
            add(LocalizedStrings.axC(), SettingKind.ABBREVIATION, LocalizedStrings.axc());
            add(LocalizedStrings.axD(), SettingKind.ABBREVIATION, LocalizedStrings.axd());

            add(LocalizedStrings.axE(), SettingKind.STOP_WORD, LocalizedStrings.axe());
            add(LocalizedStrings.axF(), SettingKind.STOP_WORD, LocalizedStrings.axf());
            add(LocalizedStrings.axG(), SettingKind.STOP_WORD, LocalizedStrings.axg());
            add(LocalizedStrings.axH(), SettingKind.STOP_WORD, LocalizedStrings.axh());
            add(LocalizedStrings.axI(), SettingKind.STOP_WORD, LocalizedStrings.axi());
            add(LocalizedStrings.axJ(), SettingKind.STOP_WORD, LocalizedStrings.axj());
            add(LocalizedStrings.axK(), SettingKind.STOP_WORD, LocalizedStrings.axk());
            add(LocalizedStrings.axL(), SettingKind.STOP_WORD, LocalizedStrings.axl());
            add(LocalizedStrings.axM(), SettingKind.STOP_WORD, LocalizedStrings.axm());
            add(LocalizedStrings.axN(), SettingKind.STOP_WORD, LocalizedStrings.axn());
            add(LocalizedStrings.axO(), SettingKind.STOP_WORD, LocalizedStrings.axo());
            add(LocalizedStrings.axP(), SettingKind.STOP_WORD, LocalizedStrings.axp());
            add(LocalizedStrings.axQ(), SettingKind.STOP_WORD, LocalizedStrings.axq());
            add(LocalizedStrings.axR(), SettingKind.STOP_WORD, LocalizedStrings.axr());
            add(LocalizedStrings.axS(), SettingKind.STOP_WORD, LocalizedStrings.axs());
            // Reuses the replacement given to an earlier stop-word default, so two stop words
            // share one replacement value.
            add(LocalizedStrings.axT(), SettingKind.STOP_WORD, LocalizedStrings.avr());
            add(LocalizedStrings.axt(), SettingKind.STOP_WORD, LocalizedStrings.axU());
            add(LocalizedStrings.axu(), SettingKind.STOP_WORD, LocalizedStrings.axV());
            add(LocalizedStrings.axv(), SettingKind.STOP_WORD, LocalizedStrings.axW());
            add(LocalizedStrings.axw(), SettingKind.STOP_WORD, LocalizedStrings.axX());
            add(LocalizedStrings.axx(), SettingKind.STOP_WORD, LocalizedStrings.axY());
            add(LocalizedStrings.axy(), SettingKind.STOP_WORD, LocalizedStrings.axZ());
            add(LocalizedStrings.axz(), SettingKind.STOP_WORD, LocalizedStrings.aYA());
            add(LocalizedStrings.aYa(), SettingKind.STOP_WORD, LocalizedStrings.aYB());
            add(LocalizedStrings.aYb(), SettingKind.STOP_WORD, LocalizedStrings.aYC());
            add(LocalizedStrings.aYc(), SettingKind.STOP_WORD, LocalizedStrings.aYD());
            add(LocalizedStrings.aYd(), SettingKind.STOP_WORD, LocalizedStrings.aYE());
            add(LocalizedStrings.arJ(), SettingKind.STOP_WORD, LocalizedStrings.aYe());
            add(LocalizedStrings.aYF(), SettingKind.STOP_WORD, LocalizedStrings.aYf());
            add(LocalizedStrings.tx(), SettingKind.STOP_WORD, LocalizedStrings.aYG());
            add(LocalizedStrings.aYg(), SettingKind.STOP_WORD, LocalizedStrings.aYH());
            add(LocalizedStrings.aYh(), SettingKind.STOP_WORD, LocalizedStrings.aYI());
            add(LocalizedStrings.aYi(), SettingKind.STOP_WORD, LocalizedStrings.aYJ());
            add(LocalizedStrings.aYj(), SettingKind.STOP_WORD, LocalizedStrings.aYK());
            add(LocalizedStrings.aYk(), SettingKind.STOP_WORD, LocalizedStrings.aYL());
            add(LocalizedStrings.aYl(), SettingKind.STOP_WORD, LocalizedStrings.aYM());
            add(LocalizedStrings.aYm(), SettingKind.STOP_WORD, LocalizedStrings.aYN());

            return list;
        }

        /// <summary>
        /// Reads entries with regular expressions rather than a JSON parser. The first pattern,
        /// with Singleline so that '.' also matches line breaks, captures each object's body in
        /// group 1, and four further patterns pull name, kind, category and replacement out of that
        /// body. Each field is searched separately, so field order inside an object does not
        /// matter, while text the object pattern does not match is skipped without error.
        /// </summary>
        private static List<ConnectionSettings> ParseJsonArray(string json)
        {
            List<ConnectionSettings> list = new List<ConnectionSettings>();
            // Null or empty text yields an empty list, never null; LoadInternal treats that like a
            // file with no entries.
            if (string.IsNullOrEmpty(json)) return list;

            Regex objRegex = new Regex(LocalizedStrings.aYP(), RegexOptions.Singleline);
            MatchCollection matches = objRegex.Matches(json);

            foreach (Match match in matches)
            {
                string obj = match.Groups[1].Value;
                // Each pattern's group 1 is taken as the raw value; a field that does not match
                // gets the fallbacks below.
                Match mOrig = Regex.Match(obj, LocalizedStrings.aYp());
                Match mType = Regex.Match(obj, LocalizedStrings.aYQ());
                Match mCat = Regex.Match(obj, LocalizedStrings.aYq());
                Match mReplace = Regex.Match(obj, LocalizedStrings.aYR());

                string original = mOrig.Success ? UnescapeJson(mOrig.Groups[1].Value) : LocalizedStrings.A();
                // A missing or non-numeric kind leaves 0, and any integer is cast to SettingKind
                // unchecked; a value other than the three kinds RebuildCachedIndices handles is
                // kept and saved but lands in no index.
                int typeVal = 0;
                if (mType.Success)
                {
                    int.TryParse(mType.Groups[1].Value, out typeVal);
                }
                // String values pass through UnescapeJson, and missing ones become
                // LocalizedStrings.A().
                string replacement = mReplace.Success ? UnescapeJson(mReplace.Groups[1].Value) : LocalizedStrings.A();
                string category = mCat.Success ? UnescapeJson(mCat.Groups[1].Value) : LocalizedStrings.A();

                // Objects without a name are dropped, which also drops any values parsed for them.
                if (!string.IsNullOrEmpty(original))
                {
                    list.Add(new ConnectionSettings(original, (SettingKind)typeVal, replacement, category));
                }

            }

            return list;
        }

        /// <summary>
        /// Writes the format ParseJsonArray reads: a header line, then one line per entry made of
        /// an opening piece, a format string filled with the escaped name, the kind as an integer,
        /// the escaped prefix and the escaped suffix, and a closing piece, then a footer line. Any
        /// change to these pieces must still match the object pattern and the four field patterns
        /// used for reading.
        /// </summary>
        private static string BuildJson(List<ConnectionSettings> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(LocalizedStrings.nY());

            for (int i = 0; i < list.Count; i++)
            {
                ConnectionSettings r = list[i];
                sb.Append(LocalizedStrings.aYn());
                // A null Prefix or Suffix is substituted before escaping, and the kind is written
                // as its integer value so ParseJsonArray can read it back with int.TryParse.
                sb.AppendFormat(
                    LocalizedStrings.aYO(),
                    EscapeJson(r.Name()), (int)r.Kind(), EscapeJson(r.Prefix() ?? LocalizedStrings.A()), EscapeJson(r.Suffix() ?? LocalizedStrings.A()));
                sb.Append(LocalizedStrings.aYo());

                // The piece from eO() follows every entry except the last, so none follows the
                // final entry before the footer.
                if (i < list.Count - 1)
                    sb.Append(LocalizedStrings.eO());

                sb.AppendLine();
            }

            sb.AppendLine(LocalizedStrings.ny());
            return sb.ToString();
        }

        /// <summary>
        /// Four ordered replacements; UnescapeJson reverses the same pairs, undoing the first pair
        /// here last. Order matters in both methods because a later replacement must not rewrite
        /// text produced by an earlier one, so add any new pair to both in matching positions.
        /// </summary>
        private static string EscapeJson(string str)
        {
            // Null or empty input returns LocalizedStrings.A(), so BuildJson never passes null on.
            if (string.IsNullOrEmpty(str)) return LocalizedStrings.A();
            return str.Replace(LocalizedStrings.aAD(), LocalizedStrings.aAd())
                      .Replace(LocalizedStrings.zm(), LocalizedStrings.aAE())
                      .Replace(LocalizedStrings.a(), LocalizedStrings.aAe())
                      .Replace(LocalizedStrings.bH(), LocalizedStrings.aAF());
        }

        /// <summary>
        /// Undoes EscapeJson for values captured by ParseJsonArray; sequences other than those four
        /// pairs are left as they are in the text.
        /// </summary>
        private static string UnescapeJson(string str)
        {
            if (string.IsNullOrEmpty(str)) return LocalizedStrings.A();
            return str.Replace(LocalizedStrings.aAE(), LocalizedStrings.zm())
                      .Replace(LocalizedStrings.aAe(), LocalizedStrings.a())
                      .Replace(LocalizedStrings.aAF(), LocalizedStrings.bH())
                      .Replace(LocalizedStrings.aAd(), LocalizedStrings.aAD());
        }
        #endregion


    }
}
