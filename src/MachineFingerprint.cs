/*
 * Derives machine identifiers from a registry value, the system volume serial and a network
 * adapter address. Each identifier is hashed with SHA-256 and memoised in a static field.
 * GetHardwareId feeds the first available source, in a fixed priority order, into a format string.
 * GetSystemFingerprint mixes the registry value, the system drive's label and size, the machine
 * name and the processor count. GetRegistryHash and GetVolumeHash return the first 16 hex
 * characters of a salted hash of one source each. Every hardware probe swallows its own exceptions
 * and returns a fallback instead.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DocumentFormatting
{
    public static class MachineFingerprint
    {
        /// <summary>
        /// Cache for GetHardwareId; it is recomputed while null or empty.
        /// </summary>
        private static string _hardwareId;
        /// <summary>
        /// Cache for GetSystemFingerprint; it is only set on success.
        /// </summary>
        private static string _systemFingerprint;
        /// <summary>
        /// Cache for GetRegistryHash; any non-null value, fallback included, ends later lookups.
        /// </summary>
        private static string _registryHash;
        private static string _volumeHash;

        /// <summary>
        /// Only the volume serial output is used; callers pass null buffers with zero sizes for the
        /// name strings.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize, out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        /// <summary>
        /// Tries the 64-bit registry view, then the 32-bit view, then the default LocalMachine key,
        /// and returns the first value found, trimmed and lowercased. A value that is empty or
        /// starts with the atp() prefix is skipped so the next view is tried. If no view yields a
        /// value, it returns LocalizedStrings.A().
        /// </summary>
        public static string ReadRegistryIdentifier()
        {
            string[] array = new string[3] { DocumentStrings.LocalizedStrings.atN(), DocumentStrings.LocalizedStrings.atn(), DocumentStrings.LocalizedStrings.atO() };
            foreach (string text in array)
            {
                try
                {
                    RegistryKey registryKey = null;
                    // The array entries are only compared to pick a registry view; they are never
                    // used as paths.
                    if (text == DocumentStrings.LocalizedStrings.atN())
                    {
                        registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    }
                    else if (text == DocumentStrings.LocalizedStrings.atn())
                    {
                        registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    }
                    else
                    {
                        registryKey = Registry.LocalMachine;
                    }
                    using (registryKey)
                    {
                        // The null check sits inside the using block, and continue still exits it
                        // properly.
                        if (registryKey == null)
                        {
                            continue;
                        }
                        using (RegistryKey registryKey2 = registryKey.OpenSubKey(DocumentStrings.LocalizedStrings.ato()))
                        {
                            if (registryKey2 != null)
                            {
                                object value = registryKey2.GetValue(DocumentStrings.LocalizedStrings.atP());
                                if (value != null)
                                {
                                    string text2 = value.ToString().Trim();
                                    if (!string.IsNullOrEmpty(text2) && !text2.StartsWith(DocumentStrings.LocalizedStrings.atp()))
                                    {
                                        return text2.ToLowerInvariant();
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return DocumentStrings.LocalizedStrings.A();
        }

        public static string GetVolumeSerial()
        {
            try
            {
                // Uses the root of the drive holding the system directory, so the serial follows
                // the Windows volume.
                string text = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                if (string.IsNullOrEmpty(text))
                {
                    text = DocumentStrings.LocalizedStrings.atQ();
                }
                // GetVolumeInformation expects a root path with a trailing separator, so one is
                // appended when missing.
                if (!text.EndsWith(DocumentStrings.LocalizedStrings.aAD()))
                {
                    text += DocumentStrings.LocalizedStrings.aAD();
                }
                // A zero serial counts as unavailable and falls through to the fallback return.
                if (GetVolumeInformation(text, null, 0, out var p, out var _, out var _, null, 0) && p != 0)
                {
                    return p.ToString(DocumentStrings.LocalizedStrings.atq());
                }
            }
            catch
            {
            }
            return DocumentStrings.LocalizedStrings.A();
        }

        /// <summary>
        /// Picks the address of a physical, non-virtual adapter. Loopback and tunnel interfaces are
        /// skipped, as are addresses shorter than 12 characters; a 6-byte address prints as 12 hex
        /// digits. Addresses equal to atR() are skipped too. The first address that passes is kept
        /// as a fallback. The result is the first address whose adapter description and name
        /// contain none of the nine markers, or else that fallback, in upper case.
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                string text = DocumentStrings.LocalizedStrings.A();
                NetworkInterface[] array = allNetworkInterfaces;
                foreach (NetworkInterface networkInterface in array)
                {
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }
                    string text2 = networkInterface.GetPhysicalAddress().ToString();
                    if (string.IsNullOrEmpty(text2) || text2.Length < 12 || !(text2 != DocumentStrings.LocalizedStrings.atR()))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(text))
                    {
                        text = text2;
                    }
                    // Description and name are joined and upper-cased so the marker checks match
                    // either field regardless of case.
                    string text3 = ((networkInterface.Description ?? DocumentStrings.LocalizedStrings.A()) + DocumentStrings.LocalizedStrings.B() + (networkInterface.Name ?? DocumentStrings.LocalizedStrings.A())).ToUpperInvariant();
                    if (!text3.Contains(DocumentStrings.LocalizedStrings.atr()) && !text3.Contains(DocumentStrings.LocalizedStrings.atS()) && !text3.Contains(DocumentStrings.LocalizedStrings.ats()) && !text3.Contains(DocumentStrings.LocalizedStrings.atT()) && !text3.Contains(DocumentStrings.LocalizedStrings.att()) && !text3.Contains(DocumentStrings.LocalizedStrings.atU()) && !text3.Contains(DocumentStrings.LocalizedStrings.atu()) && !text3.Contains(DocumentStrings.LocalizedStrings.atV()) && !text3.Contains(DocumentStrings.LocalizedStrings.atv()))
                    {
                        return text2.ToUpperInvariant();
                    }
                }
                return text.ToUpperInvariant();
            }
            catch
            {
            }
            return DocumentStrings.LocalizedStrings.A();
        }

        /// <summary>
        /// Source priority is registry value plus volume serial, then each one alone, then the MAC
        /// address, then machine name plus processor count. Each source uses its own format string,
        /// so the same value from different sources hashes differently.
        /// </summary>
        public static string GetHardwareId()
        {
            if (!string.IsNullOrEmpty(_hardwareId))
            {
                return _hardwareId;
            }
            try
            {
                string text = ReadRegistryIdentifier();
                string text2 = GetVolumeSerial();
                string text3;
                if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
                {
                    text3 = string.Format(DocumentStrings.LocalizedStrings.atW(), text, text2);
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    text3 = string.Format(DocumentStrings.LocalizedStrings.atw(), text);
                }
                else if (!string.IsNullOrEmpty(text2))
                {
                    text3 = string.Format(DocumentStrings.LocalizedStrings.atX(), text2);
                }
                else
                {
                    string text4 = GetMacAddress();
                    if (!string.IsNullOrEmpty(text4))
                    {
                        text3 = string.Format(DocumentStrings.LocalizedStrings.atx(), text4);
                    }
                    else
                    {
                        text3 = string.Format(DocumentStrings.LocalizedStrings.atY(), Environment.MachineName, Environment.ProcessorCount);
                    }
                }
                string text5 = ComputeSha256Hex(text3);
                // Only the first 12 hex characters of the hash are used, as three groups of four.
                // For example, a hash starting "a1b2c3d4e5f6" yields the groups "a1b2", "c3d4" and
                // "e5f6".
                _hardwareId = string.Format(DocumentStrings.LocalizedStrings.aty(), text5.Substring(0, 4), text5.Substring(4, 4), text5.Substring(8, 4));
                return _hardwareId;
            }
            catch
            {
                // The fallback is cached too, so a failure is not retried for the rest of the
                // process.
                _hardwareId = DocumentStrings.LocalizedStrings.atZ();
                return _hardwareId;
            }
        }

        public static string GetSystemFingerprint()
        {
            if (!string.IsNullOrEmpty(_systemFingerprint))
            {
                return _systemFingerprint;
            }
            try
            {
                string text = DocumentStrings.LocalizedStrings.A();
                try
                {
                    // Unlike ReadRegistryIdentifier, this reads only the default registry view and
                    // applies no prefix filter or lowercasing.
                    using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(DocumentStrings.LocalizedStrings.ato()))
                    {
                        if (registryKey != null)
                        {
                            object value = registryKey.GetValue(DocumentStrings.LocalizedStrings.atP());
                            if (value != null)
                            {
                                text = value.ToString().Trim();
                            }
                        }
                    }
                }
                catch
                {
                }
                string text2 = DocumentStrings.LocalizedStrings.A();
                try
                {
                    string pathRoot = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                    if (string.IsNullOrEmpty(pathRoot))
                    {
                        pathRoot = DocumentStrings.LocalizedStrings.atQ();
                    }
                    System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(pathRoot);
                    string text3 = driveInfo.VolumeLabel;
                    string text4 = DocumentStrings.LocalizedStrings.Pw();
                    long totalSize = driveInfo.TotalSize;
                    // The volume label and total size are joined with the Pw() separator. If the
                    // drive cannot be read, this part keeps its initial value.
                    text2 = text3 + text4 + totalSize;
                }
                catch
                {
                }
                string machineName = Environment.MachineName;
                string text5 = Environment.ProcessorCount.ToString();
                string text6 = string.Format(DocumentStrings.LocalizedStrings.atz(), text, text2, machineName, text5);
                string text7 = ComputeSha256Hex(text6);
                _systemFingerprint = string.Format(DocumentStrings.LocalizedStrings.aty(), text7.Substring(0, 4), text7.Substring(4, 4), text7.Substring(8, 4));
                return _systemFingerprint;
            }
            catch
            {
                // Failure is not cached, so the next call tries again.
                return DocumentStrings.LocalizedStrings.A();
            }
        }

        public static string GetRegistryHash()
        {
            if (_registryHash != null)
            {
                return _registryHash;
            }
            string text = ReadRegistryIdentifier();
            if (string.IsNullOrEmpty(text))
            {
                _registryHash = DocumentStrings.LocalizedStrings.A();
                return _registryHash;
            }
            // The aUA() salt is prepended before hashing, and 16 hex characters are kept.
            _registryHash = ComputeSha256Hex(DocumentStrings.LocalizedStrings.aUA() + text).Substring(0, 16);
            return _registryHash;
        }

        public static string GetVolumeHash()
        {
            if (_volumeHash != null)
            {
                return _volumeHash;
            }
            // Same pattern as GetRegistryHash, with the volume serial and its own aUa() salt, so
            // equal inputs still give different hashes.
            string text = GetVolumeSerial();
            if (string.IsNullOrEmpty(text))
            {
                _volumeHash = DocumentStrings.LocalizedStrings.A();
                return _volumeHash;
            }
            _volumeHash = ComputeSha256Hex(DocumentStrings.LocalizedStrings.aUa() + text).Substring(0, 16);
            return _volumeHash;
        }

        private static string ComputeSha256Hex(string input)
        {
            using (SHA256 sHA = SHA256.Create())
            {
                // A null input is hashed as LocalizedStrings.A(), and the text is encoded as
                // UTF-8.
                byte[] array = sHA.ComputeHash(Encoding.UTF8.GetBytes(input ?? DocumentStrings.LocalizedStrings.A()));
                // Capacity allows two characters per byte, 64 for SHA-256's 32 bytes; callers take
                // substrings of up to 16 characters from the result.
                StringBuilder stringBuilder = new StringBuilder(array.Length * 2);
                for (int i = 0; i < array.Length; i++)
                {
                    stringBuilder.Append(array[i].ToString(DocumentStrings.LocalizedStrings.aUB()));
                }
                return stringBuilder.ToString();
            }
        }
    }
}
