/*
 * Loads the spelling tables that the correction routines use, then decides whether a word should
 * be flagged and what to suggest for it. LoadWordList builds a case-insensitive word set once and
 * caches it. That set comes from an embedded compressed list plus the first word file found near
 * the assembly. LoadData runs once under a lock and searches install, registry and profile
 * locations for a large encrypted data file. It decrypts and decompresses that file, and
 * ReadEntries fills Corrections, rankMap and the shared word set, with built-in defaults filling
 * any table left empty. IsExcludedWord and TrySuggestCorrection then apply pattern, prefix and
 * suffix rules on top of these tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Reflection;

namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        /// <summary>
        /// Returns the shared word set and builds it at most once using double-checked locking.
        /// Both sources are wrapped in empty catches, so a bad embedded blob or an unreadable file
        /// only leaves fewer words. The method itself does not throw for these failures, and it
        /// never returns null.
        /// </summary>
        public static HashSet<string> LoadWordList()
        {
            // The fast path takes no lock, so callers after the first build pay only a field read.
            if (lazyNames != null)
            {
                return lazyNames;
            }
            lock (namesLock)
            {
                // A second thread that waited on namesLock while the first was building finds the
                // set here and does not build it again.
                if (lazyNames != null)
                {
                    return lazyNames;
                }
                // OrdinalIgnoreCase makes lookups case-blind even though entries are also
                // lowercased on insert, so callers that lowercase first still match.
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // The embedded list is Base64 text wrapping GZip data. Decoding, decompressing
                    // and UTF-8 reading are chained so that each text line becomes one candidate
                    // entry.
                    byte[] packed = Convert.FromBase64String(DocumentStrings.LocalizedStrings.uG());
                    using (var packedStream = new MemoryStream(packed))
                    using (var unzipStream = new GZipStream(packedStream, CompressionMode.Decompress))
                    using (var reader = new StreamReader(unzipStream, Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Each line is trimmed and lowercased, so a line "  Apple " is stored
                            // as "apple". Lines that are blank after trimming are dropped.
                            string entry = line.Trim().ToLower();
                            if (!string.IsNullOrEmpty(entry))
                            {
                                names.Add(entry);
                            }
                        }
                    }
                }
                catch
                {
                }
                // A word file on disk extends the embedded list. If this part fails, the words
                // already read from the embedded list are kept.
                try
                {
                    string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Locations are tried in this order: beside the assembly, in a subfolder of
                    // it, and in the same-named subfolder one directory up.
                    List<string> candidates = new List<string>
                    {
                        Path.Combine(baseDir, DocumentStrings.LocalizedStrings.ug()),
                        Path.Combine(baseDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ug()),
                        Path.Combine(Path.GetDirectoryName(baseDir), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.ug())
                    };
                    foreach (string candidate in candidates)
                    {
                        // The first path that exists is the one used, even if reading it later
                        // fails partway.
                        if (File.Exists(candidate))
                        {
                            using (var reader = new StreamReader(candidate, Encoding.UTF8))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    string entry = line.Trim().ToLower();
                                    // Blank lines and lines beginning with the prefix returned by
                                    // uh() are kept out of the set.
                                    if (!string.IsNullOrEmpty(entry) && !entry.StartsWith(DocumentStrings.LocalizedStrings.uh()))
                                    {
                                        names.Add(entry);
                                    }
                                }
                            }
                            // Only the first existing candidate is read, and later locations are
                            // ignored even if they also exist.
                            break;
                        }
                    }
                }
                catch
                {
                }
                // The field is assigned only after both sources have been read. The unlocked check
                // at the top therefore returns the combined set rather than one holding only the
                // embedded words.
                lazyNames = names;
                return lazyNames;
            }
        }

        /// <summary>
        /// Set to true only by LoadData, after a format-2 data file's decrypted signature matched.
        /// Format-1 files and the built-in defaults do not set it.
        /// </summary>
        public static bool IsVerified
        {
            get { return isVerified; }
        }

        /// <summary>
        /// Holds the version number taken from a format-2 file's info block. LoadData does not
        /// assign it for format-1 files or when no file is found.
        /// </summary>
        public static long DataVersion
        {
            get { return dataVersion; }
        }

        /// <summary>
        /// Derives a 256-bit key with PBKDF2 (Rfc2898DeriveBytes) over 10000 iterations, with the
        /// salt UTF-8 encoded. The same password and salt always give the same 32 bytes, and
        /// LoadData relies on this to decrypt files written with that pair.
        /// </summary>
        private static byte[] DeriveKey(string password, string salt)
        {
            byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
            using (var derive = new Rfc2898DeriveBytes(password, saltBytes, 10000))
            {
                return derive.GetBytes(32);
            }
        }

        /// <summary>
        /// Loops because Stream.Read, and CryptoStream or GZipStream in particular, may return
        /// fewer bytes than asked for. It keeps reading until count bytes arrive or the stream
        /// reports end. For example, asking for 24 bytes when reads yield 16 and then 8 returns 24
        /// after two calls. At end of stream it returns the smaller total and leaves the rest of
        /// the buffer untouched.
        /// </summary>
        private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, offset + total, count - total);
                // A read of zero means end of stream; without this break the loop would spin
                // forever on a short stream.
                if (read <= 0)
                {
                    break;
                }

                total += read;
            }

            return total;
        }

        /// <summary>
        /// Parses three consecutive sections from the decompressed payload: correction pairs,
        /// ranked word pairs, and extra words. Each section starts with an Int32 count. Each string
        /// is a UInt16 byte length followed by that many UTF-8 bytes, read little-endian as
        /// BinaryReader does. Any exception, such as a truncated stream, is swallowed. Entries read
        /// before the failure stay in the tables, and later sections are not loaded.
        /// </summary>
        private static void ReadEntries(BinaryReader reader)
        {
            try
            {
                // The counts are trusted as stored. A count larger than the data simply ends in
                // the swallowed end-of-stream exception.
                int correctionCount = reader.ReadInt32();
                for (int i = 0; i < correctionCount; i++)
                {
                    // Each correction record has four length-prefixed fields. Only the first two
                    // are kept, and the last two are read and discarded so the reader stays
                    // aligned on the next record.
                    int wrongLength = (int)reader.ReadUInt16();
                    string wrong = Encoding.UTF8.GetString(reader.ReadBytes(wrongLength));
                    int rightLength = (int)reader.ReadUInt16();
                    string right = Encoding.UTF8.GetString(reader.ReadBytes(rightLength));
                    int extraLength1 = (int)reader.ReadUInt16();
                    reader.ReadBytes(extraLength1);
                    int extraLength2 = (int)reader.ReadUInt16();
                    reader.ReadBytes(extraLength2);
                    // The first value seen for a wrong form wins, whether from an earlier record
                    // or an earlier load. Later duplicates do not overwrite it.
                    if (!Corrections.ContainsKey(wrong))
                    {
                        Corrections[wrong] = right;
                    }
                }
                // The ranked section follows directly after the last correction record, so any
                // misread length above shifts every field read from here on.
                int rankCount = reader.ReadInt32();
                for (int i = 0; i < rankCount; i++)
                {
                    int firstLength = (int)reader.ReadUInt16();
                    string first = Encoding.UTF8.GetString(reader.ReadBytes(firstLength));
                    int secondLength = (int)reader.ReadUInt16();
                    string second = Encoding.UTF8.GetString(reader.ReadBytes(secondLength));
                    int rank = reader.ReadInt32();
                    // Keys are both words lowercased and joined by the separator from Pw(), so a
                    // lookup must build its key the same way. Unlike Corrections, a repeated pair
                    // overwrites the earlier rank.
                    string pairKey = first.ToLower() + DocumentStrings.LocalizedStrings.Pw() + second.ToLower();
                    rankMap[pairKey] = rank;
                }
                int nameCount = reader.ReadInt32();
                // Extra words go into the shared set from LoadWordList, so TrySuggestCorrection
                // also treats them as known. Calling it here forces the word list to be built
                // first if it has not been yet.
                var names = LoadWordList();
                for (int i = 0; i < nameCount; i++)
                {
                    int nameLength = (int)reader.ReadUInt16();
                    string name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                    names.Add(name.ToLower());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls LoadData with a null progress callback. LoadData returns at once when isLoaded is
        /// set, so calling this after a completed attempt does not reread any file.
        /// </summary>
        public static void Reload()
        {
            LoadData((Action<int, string>)null);
        }

        /// <summary>
        /// Loads the tables once, using the same check-lock-recheck pattern on isLoaded as
        /// LoadWordList uses. All work sits inside one try whose finally sets isLoaded. An attempt
        /// that throws therefore still counts as done and is not repeated.
        /// </summary>
        public static void LoadData(Action<int, string> progress)
        {
            if (isLoaded)
            {
                return;
            }

            lock (cacheLock)
            {
                if (isLoaded)
                {
                    return;
                }

                try
                {
                    // The fallback base directory comes from A(). It is replaced by the assembly's
                    // folder when that can be resolved.
                    string baseDir = DocumentStrings.LocalizedStrings.A();
                    try
                    {
                        baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                    catch
                    {
                    }

                    // Candidates are collected in priority order, and the first file that is large
                    // enough wins. Paths added earlier therefore take precedence over registry and
                    // profile paths added later.
                    List<string> candidates = new List<string>();
                    // Without a base directory the three assembly-relative paths are skipped,
                    // because Path.Combine would otherwise build paths from an empty root.
                    if (!string.IsNullOrEmpty(baseDir))
                    {
                        candidates.Add(Path.Combine(baseDir, DocumentStrings.LocalizedStrings.uI()));
                        candidates.Add(Path.Combine(baseDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                        candidates.Add(Path.Combine(Path.GetDirectoryName(baseDir), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                    }

                    try
                    {
                        // The AppDomain base directory can differ from the assembly location, for
                        // example when the assembly is shadow-copied, so both are tried.
                        candidates.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.uI()));
                        candidates.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                    }
                    catch
                    {
                    }

                    // Each product name forms a per-user registry key path. When that key holds a
                    // location value, the data file is also looked for around that location's
                    // directory.
                    string[] productNames = new string[] { DocumentStrings.LocalizedStrings.ui(), DocumentStrings.LocalizedStrings.uJ(), DocumentStrings.LocalizedStrings.uj() };
                    foreach (string productName in productNames)
                    {
                        try
                        {
                            string keyPath = DocumentStrings.LocalizedStrings.uK() + productName + DocumentStrings.LocalizedStrings.uk();
                            // OpenSubKey returns null for a missing key, which the next check
                            // handles. Exceptions are caught per product, so one bad entry does
                            // not stop the others.
                            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath))
                            {
                                if (key != null)
                                {
                                    string location = key.GetValue(DocumentStrings.LocalizedStrings.uL()) as string;
                                    if (!string.IsNullOrEmpty(location))
                                    {
                                        // The stored location is parsed as a URI and its LocalPath
                                        // is used, so a file URI becomes a plain path. A malformed
                                        // value throws, and the catch skips only that product.
                                        var locationUri = new Uri(location);
                                        string installDir = Path.GetDirectoryName(locationUri.LocalPath);
                                        candidates.Add(Path.Combine(installDir, DocumentStrings.LocalizedStrings.uI()));
                                        candidates.Add(Path.Combine(installDir, DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                                        candidates.Add(Path.Combine(Path.GetDirectoryName(installDir), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // Roaming application-data folders are added last, under three different
                        // folder names.
                        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        candidates.Add(Path.Combine(appData, DocumentStrings.LocalizedStrings.ul(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                        candidates.Add(Path.Combine(appData, DocumentStrings.LocalizedStrings.Jn(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                        candidates.Add(Path.Combine(appData, DocumentStrings.LocalizedStrings.uM(), DocumentStrings.LocalizedStrings.uH(), DocumentStrings.LocalizedStrings.uI()));
                    }
                    catch
                    {
                    }

                    string dataPath = null;
                    foreach (string candidate in candidates)
                    {
                        // A candidate must exceed 10,000,000 bytes. Smaller files at a matching
                        // path are passed over, and the search continues with the next candidate.
                        if (File.Exists(candidate) && new FileInfo(candidate).Length > 10000000L)
                        {
                            dataPath = candidate;
                            break;
                        }
                    }

                    // When no data file is found, an install check is queued on the thread pool.
                    // This is skipped if the executing assembly's name contains the text from
                    // um(), compared case-insensitively. Loading then continues below with the
                    // defaults.
                    if (dataPath == null)
                    {
                        bool skipInstall = false;
                        try
                        {
                            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                            if (assemblyName.IndexOf(DocumentStrings.LocalizedStrings.um(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                skipInstall = true;
                            }
                        }
                        catch
                        {
                        }

                        if (!skipInstall)
                        {
                            // RunInstallCheck runs on a pool thread, and LoadData does not wait
                            // for it. This load goes on without anything that check produces.
                            ThreadPool.QueueUserWorkItem(RunInstallCheck);
                        }
                    }

                    if (dataPath != null)
                    {
                        // FileShare.Read lets other readers open the file while it is being read
                        // here.
                        using (var fileStream = new FileStream(dataPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Header layout: a 4-byte ASCII magic, then a UInt16 format version at
                            // offset 4. Version 1 keeps the IV at bytes 6 to 21, with data from
                            // byte 22. Version 2 and later keep the IV at bytes 16 to 31, with
                            // data from byte 32.
                            byte[] header = new byte[32];
                            int headerLength = fileStream.Read(header, 0, 32);
                            // At least 22 bytes, the size of a version-1 header, must be read
                            // before any field is trusted.
                            if (headerLength >= 22)
                            {
                                string magic = Encoding.ASCII.GetString(header, 0, 4);
                                if (magic == DocumentStrings.LocalizedStrings.uN())
                                {
                                    ushort formatVersion = BitConverter.ToUInt16(header, 4);
                                    // For example, version 2 gives dataOffset 32 and ivOffset 16,
                                    // while version 1 gives 22 and 6.
                                    int dataOffset = formatVersion >= 2 ? 32 : 22;

                                    byte[] iv = new byte[16];
                                    int ivOffset = (int)(formatVersion >= 2 ? 16 : 6);
                                    Array.Copy(header, ivOffset, iv, 0, 16);

                                    byte[] key = DeriveKey(DocumentStrings.LocalizedStrings.un(), DocumentStrings.LocalizedStrings.uO());
                                    // Seeking past the header makes the CryptoStream start on the
                                    // first ciphertext block rather than on header bytes.
                                    fileStream.Seek(dataOffset, SeekOrigin.Begin);

                                    using (var cipher = new RijndaelManaged())
                                    {
                                        cipher.KeySize = 256;
                                        cipher.BlockSize = 128;
                                        cipher.Mode = CipherMode.CBC;
                                        // This is AES-256 in CBC mode without padding. The
                                        // ciphertext is expected to be whole 16-byte blocks, and
                                        // no padding is stripped. The lengths stored inside the
                                        // plaintext, not the end of the stream, decide how much is
                                        // used.
                                        cipher.Padding = PaddingMode.None;
                                        cipher.Key = key;
                                        cipher.IV = iv;

                                        using (var decrypted = new CryptoStream(fileStream, cipher.CreateDecryptor(), CryptoStreamMode.Read))
                                        {
                                            // Version 2 plaintext holds a 14-byte ASCII signature,
                                            // a 24-byte info block, any extra header bytes, and
                                            // then a GZip payload of the stated size.
                                            if (formatVersion >= 2)
                                            {
                                                byte[] signature = new byte[14];
                                                ReadFully(decrypted, signature, 0, 14);
                                                string signatureText = Encoding.ASCII.GetString(signature);
                                                // A mismatched signature leaves everything unloaded
                                                // and verification unset, and the defaults below
                                                // fill the tables.
                                                if (signatureText == DocumentStrings.LocalizedStrings.uo())
                                                {
                                                    byte[] info = new byte[24];
                                                    ReadFully(decrypted, info, 0, 24);
                                                    // Info fields are little-endian Int32s: the header
                                                    // size at offset 0, the payload size at 4, and the
                                                    // version at 16.
                                                    int headerSize = BitConverter.ToInt32(info, 0);
                                                    int payloadSize = BitConverter.ToInt32(info, 4);
                                                    int reserved1 = BitConverter.ToInt32(info, 8);
                                                    int reserved2 = BitConverter.ToInt32(info, 12);
                                                    long version = BitConverter.ToInt32(info, 16);
                                                    // The header size counts the signature and the info
                                                    // block, 14 + 24 = 38, so only bytes beyond 38 are
                                                    // skipped. A header size of 46 discards 8 bytes
                                                    // before the payload, and 38 or less skips nothing.
                                                    int skipSize = headerSize - 38;
                                                    if (skipSize > 0)
                                                    {
                                                        byte[] skipped = new byte[skipSize];
                                                        ReadFully(decrypted, skipped, 0, skipSize);
                                                    }

                                                    // The payload size comes from the decrypted data,
                                                    // and the whole compressed payload is buffered in
                                                    // memory before decompression. A negative size
                                                    // throws, and the outer catch leaves the defaults to
                                                    // fill the tables.
                                                    byte[] payload = new byte[payloadSize];
                                                    ReadFully(decrypted, payload, 0, payloadSize);

                                                    using (var payloadStream = new MemoryStream(payload))
                                                    using (var unzipStream = new GZipStream(payloadStream, CompressionMode.Decompress))
                                                    using (var reader = new BinaryReader(unzipStream))
                                                    {
                                                        // The first 8 decompressed bytes come before the
                                                        // entry sections and are skipped.
                                                        reader.ReadBytes(8);
                                                        ReadEntries(reader);
                                                    }

                                                    // This point is reached once the signature matched
                                                    // and ReadEntries returned. ReadEntries swallows its
                                                    // own errors, so the flag reflects a matched
                                                    // signature rather than a fully parsed payload.
                                                    isVerified = true;
                                                    dataVersion = version;
                                                }
                                            }
                                            else
                                            {
                                                // Version 1 has no signature outside the
                                                // compression. The whole decrypted stream is copied
                                                // into memory, then decompressed, and the signature
                                                // is checked inside the GZip data.
                                                using (var plainStream = new MemoryStream())
                                                {
                                                    byte[] buffer = new byte[4096];
                                                    int read;
                                                    while ((read = decrypted.Read(buffer, 0, buffer.Length)) > 0)
                                                    {
                                                        plainStream.Write(buffer, 0, read);
                                                    }

                                                    byte[] plain = plainStream.ToArray();
                                                    using (var packedStream = new MemoryStream(plain))
                                                    using (var unzipStream = new GZipStream(packedStream, CompressionMode.Decompress))
                                                    using (var reader = new BinaryReader(unzipStream))
                                                    {
                                                        // A matching 14-byte signature is followed by two
                                                        // Int32s that are read past, then the entry
                                                        // sections. This branch sets neither isVerified nor
                                                        // dataVersion.
                                                        byte[] signature = reader.ReadBytes(14);
                                                        if (Encoding.ASCII.GetString(signature) == DocumentStrings.LocalizedStrings.uP())
                                                        {
                                                            reader.ReadInt32();
                                                            reader.ReadInt32();
                                                            ReadEntries(reader);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Defaults fill Corrections only when nothing was loaded. If the file supplied
                    // even one correction, DefaultCorrections is not merged at all.
                    if (Corrections.Count == 0)
                    {
                        foreach (var pair in DefaultCorrections)
                        {
                            if (!Corrections.ContainsKey(pair.Key))
                            {
                                Corrections[pair.Key] = pair.Value;
                            }
                        }
                    }

                    // Ranks are handled differently from corrections. With an empty map, every
                    // built-in pair gets rank 500000. Otherwise built-in pairs are added only
                    // where the file gave no rank, so file ranks take precedence.
                    if (rankMap.Count == 0)
                    {
                        string[] defaultPairs = new string[] { DocumentStrings.LocalizedStrings.up(), DocumentStrings.LocalizedStrings.uQ(), DocumentStrings.LocalizedStrings.uq(), DocumentStrings.LocalizedStrings.uR(), DocumentStrings.LocalizedStrings.ur(), DocumentStrings.LocalizedStrings.uS(), DocumentStrings.LocalizedStrings.us(), DocumentStrings.LocalizedStrings.uT(), DocumentStrings.LocalizedStrings.ut(), DocumentStrings.LocalizedStrings.uU(), DocumentStrings.LocalizedStrings.uu(), DocumentStrings.LocalizedStrings.uV(), DocumentStrings.LocalizedStrings.uv(), DocumentStrings.LocalizedStrings.uW(), DocumentStrings.LocalizedStrings.uw(), DocumentStrings.LocalizedStrings.uX(), DocumentStrings.LocalizedStrings.ux(), DocumentStrings.LocalizedStrings.uY(), DocumentStrings.LocalizedStrings.uy(), DocumentStrings.LocalizedStrings.uZ(), DocumentStrings.LocalizedStrings.uz(), DocumentStrings.LocalizedStrings.VA(), DocumentStrings.LocalizedStrings.Va(), DocumentStrings.LocalizedStrings.VB(), DocumentStrings.LocalizedStrings.Vb(), DocumentStrings.LocalizedStrings.VC(), DocumentStrings.LocalizedStrings.Vc(), DocumentStrings.LocalizedStrings.VD(), DocumentStrings.LocalizedStrings.Vd(), DocumentStrings.LocalizedStrings.VE(), DocumentStrings.LocalizedStrings.Ve(), DocumentStrings.LocalizedStrings.VF(), DocumentStrings.LocalizedStrings.Vf(), DocumentStrings.LocalizedStrings.VG(), DocumentStrings.LocalizedStrings.Vg(), DocumentStrings.LocalizedStrings.VH(), DocumentStrings.LocalizedStrings.Vh(), DocumentStrings.LocalizedStrings.VI(), DocumentStrings.LocalizedStrings.Vi(), DocumentStrings.LocalizedStrings.VJ(), DocumentStrings.LocalizedStrings.Vj(), DocumentStrings.LocalizedStrings.VK(), DocumentStrings.LocalizedStrings.Vk(), DocumentStrings.LocalizedStrings.VL(), DocumentStrings.LocalizedStrings.Vl(), DocumentStrings.LocalizedStrings.VM(), DocumentStrings.LocalizedStrings.Vm(), DocumentStrings.LocalizedStrings.VN(), DocumentStrings.LocalizedStrings.Vn(), DocumentStrings.LocalizedStrings.VO(), DocumentStrings.LocalizedStrings.Vo(), DocumentStrings.LocalizedStrings.VP(), DocumentStrings.LocalizedStrings.Vp(), DocumentStrings.LocalizedStrings.VQ(), DocumentStrings.LocalizedStrings.Vq(), DocumentStrings.LocalizedStrings.VR(), DocumentStrings.LocalizedStrings.Vr(), DocumentStrings.LocalizedStrings.VS(), DocumentStrings.LocalizedStrings.Vs(), DocumentStrings.LocalizedStrings.VT(), DocumentStrings.LocalizedStrings.Vt(), DocumentStrings.LocalizedStrings.VU(), DocumentStrings.LocalizedStrings.Vu(), DocumentStrings.LocalizedStrings.VV(), DocumentStrings.LocalizedStrings.Vv(), DocumentStrings.LocalizedStrings.VW(), DocumentStrings.LocalizedStrings.Vw(), DocumentStrings.LocalizedStrings.VX(), DocumentStrings.LocalizedStrings.Vx(), DocumentStrings.LocalizedStrings.VY(), DocumentStrings.LocalizedStrings.Vy(), DocumentStrings.LocalizedStrings.VZ(), DocumentStrings.LocalizedStrings.Vz(), DocumentStrings.LocalizedStrings.vA(), DocumentStrings.LocalizedStrings.va(), DocumentStrings.LocalizedStrings.vB(), DocumentStrings.LocalizedStrings.vb(), DocumentStrings.LocalizedStrings.vC(), DocumentStrings.LocalizedStrings.vc(), DocumentStrings.LocalizedStrings.vD(), DocumentStrings.LocalizedStrings.vd(), DocumentStrings.LocalizedStrings.vE(), DocumentStrings.LocalizedStrings.ve(), DocumentStrings.LocalizedStrings.vF(), DocumentStrings.LocalizedStrings.vf(), DocumentStrings.LocalizedStrings.vG(), DocumentStrings.LocalizedStrings.vg(), DocumentStrings.LocalizedStrings.vH(), DocumentStrings.LocalizedStrings.vh(), DocumentStrings.LocalizedStrings.vI(), DocumentStrings.LocalizedStrings.vi(), DocumentStrings.LocalizedStrings.vJ(), DocumentStrings.LocalizedStrings.vj(), DocumentStrings.LocalizedStrings.vK(), DocumentStrings.LocalizedStrings.vk(), DocumentStrings.LocalizedStrings.vL(), DocumentStrings.LocalizedStrings.vl(), DocumentStrings.LocalizedStrings.vM(), DocumentStrings.LocalizedStrings.vm(), DocumentStrings.LocalizedStrings.vN(), DocumentStrings.LocalizedStrings.vn(), DocumentStrings.LocalizedStrings.vO(), DocumentStrings.LocalizedStrings.vo(), DocumentStrings.LocalizedStrings.vP(), DocumentStrings.LocalizedStrings.vp(), DocumentStrings.LocalizedStrings.vQ(), DocumentStrings.LocalizedStrings.vq(), DocumentStrings.LocalizedStrings.vR(), DocumentStrings.LocalizedStrings.vr(), DocumentStrings.LocalizedStrings.vS(), DocumentStrings.LocalizedStrings.vs(), DocumentStrings.LocalizedStrings.vT(), DocumentStrings.LocalizedStrings.vt(), DocumentStrings.LocalizedStrings.vU(), DocumentStrings.LocalizedStrings.vu(), DocumentStrings.LocalizedStrings.vV(), DocumentStrings.LocalizedStrings.vv(), DocumentStrings.LocalizedStrings.vW(), DocumentStrings.LocalizedStrings.vw(), DocumentStrings.LocalizedStrings.vX(), DocumentStrings.LocalizedStrings.vx(), DocumentStrings.LocalizedStrings.vY(), DocumentStrings.LocalizedStrings.vy(), DocumentStrings.LocalizedStrings.vg(), DocumentStrings.LocalizedStrings.vZ(), DocumentStrings.LocalizedStrings.vz(), DocumentStrings.LocalizedStrings.WA(), DocumentStrings.LocalizedStrings.Wa(), DocumentStrings.LocalizedStrings.WB(), DocumentStrings.LocalizedStrings.Wb(), DocumentStrings.LocalizedStrings.WC(), DocumentStrings.LocalizedStrings.Wc(), DocumentStrings.LocalizedStrings.WD(), DocumentStrings.LocalizedStrings.Wd() };
                        foreach (string pairKey in defaultPairs)
                        {
                            rankMap[pairKey] = 500000;
                        }
                    }
                    else
                    {
                        // This list repeats most of the one above but leaves out several entries.
                        // Those pairs get the default rank only when the file supplied no ranks at
                        // all.
                        string[] extraPairs = new string[] { DocumentStrings.LocalizedStrings.up(), DocumentStrings.LocalizedStrings.uQ(), DocumentStrings.LocalizedStrings.uq(), DocumentStrings.LocalizedStrings.uR(), DocumentStrings.LocalizedStrings.ur(), DocumentStrings.LocalizedStrings.uS(), DocumentStrings.LocalizedStrings.us(), DocumentStrings.LocalizedStrings.uT(), DocumentStrings.LocalizedStrings.ut(), DocumentStrings.LocalizedStrings.uU(), DocumentStrings.LocalizedStrings.uu(), DocumentStrings.LocalizedStrings.uV(), DocumentStrings.LocalizedStrings.uv(), DocumentStrings.LocalizedStrings.uW(), DocumentStrings.LocalizedStrings.uw(), DocumentStrings.LocalizedStrings.uX(), DocumentStrings.LocalizedStrings.ux(), DocumentStrings.LocalizedStrings.uY(), DocumentStrings.LocalizedStrings.uy(), DocumentStrings.LocalizedStrings.Va(), DocumentStrings.LocalizedStrings.Vd(), DocumentStrings.LocalizedStrings.VE(), DocumentStrings.LocalizedStrings.VB(), DocumentStrings.LocalizedStrings.VF(), DocumentStrings.LocalizedStrings.Vj(), DocumentStrings.LocalizedStrings.VK(), DocumentStrings.LocalizedStrings.Vk(), DocumentStrings.LocalizedStrings.VL(), DocumentStrings.LocalizedStrings.Vl(), DocumentStrings.LocalizedStrings.VM(), DocumentStrings.LocalizedStrings.Vm(), DocumentStrings.LocalizedStrings.VN(), DocumentStrings.LocalizedStrings.Vn(), DocumentStrings.LocalizedStrings.VO(), DocumentStrings.LocalizedStrings.Vo(), DocumentStrings.LocalizedStrings.VP(), DocumentStrings.LocalizedStrings.Vp(), DocumentStrings.LocalizedStrings.VQ(), DocumentStrings.LocalizedStrings.Vq(), DocumentStrings.LocalizedStrings.VR(), DocumentStrings.LocalizedStrings.Vr(), DocumentStrings.LocalizedStrings.VS(), DocumentStrings.LocalizedStrings.Vs(), DocumentStrings.LocalizedStrings.VT(), DocumentStrings.LocalizedStrings.Vt(), DocumentStrings.LocalizedStrings.VU(), DocumentStrings.LocalizedStrings.Vu(), DocumentStrings.LocalizedStrings.VV(), DocumentStrings.LocalizedStrings.Vv(), DocumentStrings.LocalizedStrings.VW(), DocumentStrings.LocalizedStrings.Vw(), DocumentStrings.LocalizedStrings.VX(), DocumentStrings.LocalizedStrings.Vx(), DocumentStrings.LocalizedStrings.VY(), DocumentStrings.LocalizedStrings.Vy(), DocumentStrings.LocalizedStrings.VZ(), DocumentStrings.LocalizedStrings.Vz(), DocumentStrings.LocalizedStrings.vA(), DocumentStrings.LocalizedStrings.va(), DocumentStrings.LocalizedStrings.vB(), DocumentStrings.LocalizedStrings.vb(), DocumentStrings.LocalizedStrings.vC(), DocumentStrings.LocalizedStrings.vc(), DocumentStrings.LocalizedStrings.vD(), DocumentStrings.LocalizedStrings.vd(), DocumentStrings.LocalizedStrings.vE(), DocumentStrings.LocalizedStrings.ve(), DocumentStrings.LocalizedStrings.vF(), DocumentStrings.LocalizedStrings.vf(), DocumentStrings.LocalizedStrings.vG(), DocumentStrings.LocalizedStrings.vg(), DocumentStrings.LocalizedStrings.vH(), DocumentStrings.LocalizedStrings.vh(), DocumentStrings.LocalizedStrings.vI(), DocumentStrings.LocalizedStrings.vi(), DocumentStrings.LocalizedStrings.vJ(), DocumentStrings.LocalizedStrings.vj(), DocumentStrings.LocalizedStrings.vK(), DocumentStrings.LocalizedStrings.vk(), DocumentStrings.LocalizedStrings.vL(), DocumentStrings.LocalizedStrings.vl(), DocumentStrings.LocalizedStrings.vM(), DocumentStrings.LocalizedStrings.vm(), DocumentStrings.LocalizedStrings.vN(), DocumentStrings.LocalizedStrings.vn(), DocumentStrings.LocalizedStrings.vO(), DocumentStrings.LocalizedStrings.vo(), DocumentStrings.LocalizedStrings.vP(), DocumentStrings.LocalizedStrings.vp(), DocumentStrings.LocalizedStrings.vQ(), DocumentStrings.LocalizedStrings.vq(), DocumentStrings.LocalizedStrings.vR(), DocumentStrings.LocalizedStrings.vr(), DocumentStrings.LocalizedStrings.vS(), DocumentStrings.LocalizedStrings.vs(), DocumentStrings.LocalizedStrings.vT(), DocumentStrings.LocalizedStrings.vt(), DocumentStrings.LocalizedStrings.vU(), DocumentStrings.LocalizedStrings.vu(), DocumentStrings.LocalizedStrings.vV(), DocumentStrings.LocalizedStrings.vv(), DocumentStrings.LocalizedStrings.vW(), DocumentStrings.LocalizedStrings.vw(), DocumentStrings.LocalizedStrings.vX(), DocumentStrings.LocalizedStrings.vx(), DocumentStrings.LocalizedStrings.vY(), DocumentStrings.LocalizedStrings.vy(), DocumentStrings.LocalizedStrings.vg(), DocumentStrings.LocalizedStrings.vZ(), DocumentStrings.LocalizedStrings.vz(), DocumentStrings.LocalizedStrings.WA(), DocumentStrings.LocalizedStrings.Wa(), DocumentStrings.LocalizedStrings.WB(), DocumentStrings.LocalizedStrings.Wb(), DocumentStrings.LocalizedStrings.WC(), DocumentStrings.LocalizedStrings.Wc(), DocumentStrings.LocalizedStrings.WD(), DocumentStrings.LocalizedStrings.Wd() };
                        foreach (string pairKey in extraPairs)
                        {
                            if (!rankMap.ContainsKey(pairKey))
                            {
                                rankMap[pairKey] = 500000;
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Set in finally so that a thrown exception still marks loading as done. Later
                    // calls then return immediately instead of searching again.
                    isLoaded = true;
                }
            }
        }

        /// <summary>
        /// Decides whether a word is left alone by the checker; null or empty returns false. It
        /// returns true for known names and glossary keywords, and for words matching either of two
        /// case-insensitive patterns. It also returns true for several shape rules, each of which
        /// applies only when the WG() pattern does not match.
        /// </summary>
        public static bool IsExcludedWord(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }

            string lower = word.ToLower();
            // KnownNames and GlossaryStore are given the lowercased word, so mixed-case input is
            // matched against them in lowercase.
            if (KnownNames.Contains(lower) || GlossaryStore.IsKeyword(lower))
            {
                return true;
            }

            // Both patterns are applied to the original word with IgnoreCase, so casing does not
            // matter.
            if (Regex.IsMatch(word, DocumentStrings.LocalizedStrings.WE(), RegexOptions.IgnoreCase))
            {
                return true;
            }

            if (Regex.IsMatch(word, DocumentStrings.LocalizedStrings.We(), RegexOptions.IgnoreCase))
            {
                return true;
            }

            // A word ending in either suffix is excluded unless it matches WG(). The lowercased
            // form is used, so the suffix test ignores case.
            if (lower.EndsWith(DocumentStrings.LocalizedStrings.WF()) || lower.EndsWith(DocumentStrings.LocalizedStrings.Wf()))
            {
                if (!Regex.IsMatch(lower, DocumentStrings.LocalizedStrings.WG()))
                {
                    return true;
                }
            }

            // Words of three or more characters with an uppercase first letter, whose remainder
            // matches Wg(), are excluded unless the whole word matches WG(). Substring(1) drops
            // only the first character, so for a five-letter word the pattern sees the last four.
            if (word.Length >= 3 && char.IsUpper(word[0]) && Regex.IsMatch(word.Substring(1), DocumentStrings.LocalizedStrings.Wg()) && !Regex.IsMatch(word, DocumentStrings.LocalizedStrings.WG()))
            {
                return true;
            }

            // Words that still fail WG() are excluded if they contain any of four substrings or
            // end with the suffix from WJ().
            if (!Regex.IsMatch(word, DocumentStrings.LocalizedStrings.WG()))
            {
                if (lower.Contains(DocumentStrings.LocalizedStrings.WH()) || lower.Contains(DocumentStrings.LocalizedStrings.Wh()) || lower.Contains(DocumentStrings.LocalizedStrings.WI()) || lower.Contains(DocumentStrings.LocalizedStrings.Wi()) || lower.EndsWith(DocumentStrings.LocalizedStrings.WJ()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true with a suggestion text, or false with suggestion set to null. Several
        /// filters reject a word first: length of 1 or less, presence in the word list, names,
        /// keywords, excluded words, certain characters or the Wj() pattern, and all-uppercase
        /// words. The checks after the filters are ordered rules, and the first one that fires sets
        /// the suggestion.
        /// </summary>
        public static bool TrySuggestCorrection(string word, out string suggestion)
        {
            suggestion = null;
            // Words of one character or less are never flagged.
            if (string.IsNullOrEmpty(word) || word.Length <= 1)
            {
                return false;
            }
            // Normalizing to form C composes base letters with combining marks, so decomposed and
            // precomposed input are compared in one form.
            word = word.Normalize(NormalizationForm.FormC);

            string lower = word.ToLower();
            // LoadWordList is called directly, so the set is built on first use even if LoadData
            // has not run. Words that ReadEntries adds appear only after LoadData has run.
            if (LoadWordList().Contains(lower))
            {
                return false;
            }

            if (KnownNames.Contains(lower) || GlossaryStore.IsKeyword(lower) || IsExcludedWord(word))
            {
                return false;
            }

            // Words containing the Pw() separator are rejected here; the same separator joins the
            // pair keys in ReadEntries.
            if (word.Contains(DocumentStrings.LocalizedStrings.fD()) || word.Contains(DocumentStrings.LocalizedStrings.Pw()) || word.Contains(DocumentStrings.LocalizedStrings.ef()) || Regex.IsMatch(word, DocumentStrings.LocalizedStrings.Wj()))
            {
                return false;
            }
            // All-uppercase words such as acronyms are skipped. So are words with no cased
            // letters, since "123" equals its own ToUpper. Length 1 was already rejected, so the
            // length test always holds here.
            if (word == word.ToUpper() && word.Length >= 2)
            {
                return false;
            }

            if (word.Length <= 4 && char.IsUpper(word[0]) && KnownNames.Contains(lower))
            {
                return false;
            }

            // A lowercase word matching WordPattern gets the fixed suggestion from WM(). This does
            // not apply if the word contains WK() or equals one of three listed words.
            if (WordPattern.IsMatch(lower) && !lower.Contains(DocumentStrings.LocalizedStrings.WK()) && lower != DocumentStrings.LocalizedStrings.Wk() && lower != DocumentStrings.LocalizedStrings.WL() && lower != DocumentStrings.LocalizedStrings.Wl())
            {
                suggestion = DocumentStrings.LocalizedStrings.WM();
                return true;
            }

            // For words of three or more characters that match WG() and end in a character listed
            // in Wm(), the suggestion is WN() formatted with that last character.
            if (lower.Length >= 3 && DocumentStrings.LocalizedStrings.Wm().IndexOf(lower[lower.Length - 1]) >= 0 && Regex.IsMatch(lower, DocumentStrings.LocalizedStrings.WG()))
            {
                suggestion = string.Format(DocumentStrings.LocalizedStrings.WN(), lower[lower.Length - 1]);
                return true;
            }

            // For other words matching WG(), the last character is checked against Wn(), then
            // against 'h' and 'g', and each of those has suffixes that exempt it. A word whose
            // last character is in Wm() never reaches this point, because the rule above returned
            // first.
            if (lower.Length >= 3 && Regex.IsMatch(lower, DocumentStrings.LocalizedStrings.WG()))
            {
                char last = lower[lower.Length - 1];
                if (DocumentStrings.LocalizedStrings.Wn().IndexOf(last) >= 0)
                {
                    suggestion = string.Format(DocumentStrings.LocalizedStrings.WO(), last);
                    return true;
                }
                if (last == 'h' && !lower.EndsWith(DocumentStrings.LocalizedStrings.Wo()) && !lower.EndsWith(DocumentStrings.LocalizedStrings.WP()))
                {
                    suggestion = DocumentStrings.LocalizedStrings.Wp();
                    return true;
                }
                if (last == 'g' && !lower.EndsWith(DocumentStrings.LocalizedStrings.WQ()))
                {
                    suggestion = DocumentStrings.LocalizedStrings.Wq();
                    return true;
                }
            }

            // For a word starting with WR() and longer than 2, the third character decides the
            // result. The else-if branch runs only when the word does not start with WR(), and it
            // tests the second character against two character lists.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.WR()) && lower.Length > 2)
            {
                char third = lower[2];
                if (DocumentStrings.LocalizedStrings.Wr().IndexOf(third) < 0)
                {
                    suggestion = DocumentStrings.LocalizedStrings.WS();
                    return true;
                }
            }
            else if (lower.StartsWith(DocumentStrings.LocalizedStrings.Ws()) && lower.Length > 1 && DocumentStrings.LocalizedStrings.WT().IndexOf(lower[1]) < 0 && DocumentStrings.LocalizedStrings.Wt().IndexOf(lower[1]) >= 0)
            {
                suggestion = DocumentStrings.LocalizedStrings.WU();
                return true;
            }

            // The Wu() prefix rule is reached when neither rule above returned. It tests the
            // fourth character against the same Wr() list used for the WR() prefix.
            if (lower.StartsWith(DocumentStrings.LocalizedStrings.Wu()) && lower.Length > 3)
            {
                char fourth = lower[3];
                if (DocumentStrings.LocalizedStrings.Wr().IndexOf(fourth) < 0)
                {
                    suggestion = DocumentStrings.LocalizedStrings.WV();
                    return true;
                }
            }

            // No rule fired, so the word gets no suggestion.
            return false;
        }
    }
}
