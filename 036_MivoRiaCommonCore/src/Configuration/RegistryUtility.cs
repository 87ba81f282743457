/*
 * Opens one registry key by walking a backslash-separated path down from a root hive, creating
 * each missing level, and keeps it either as a managed RegistryKey in _regKey or as a raw advapi32
 * handle in _hKey64 opened in the 64-bit view. SetRegistryKey chooses the mode. Afterwards
 * GetValue, SetValue, DeleteValue and DeleteSubKey test _hKey64 first and use the native calls
 * when it is non-zero, otherwise they use _regKey. The native paths encode and decode value bytes
 * themselves by value kind, and a raw handle stays open until CloseKey releases it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.ComponentModel;

using MivoRia.Common.Core.Utility;

#pragma warning disable /*IDE0022*/ 8625

namespace MivoRia.Common.Core.Configuration
{
    public class RegistryUtility
    {
        /// <summary>
        /// Prefix that SetRegistryKey puts in front of LocalMachine paths that start with neither
        /// SOFTWARE nor SYSTEM.
        /// </summary>
        public const string RegPathmeldaLorRoot = "SOFTWARE\\meldaLor";
        public const string RegPathmeldaLorCommon = "SOFTWARE\\meldaLor\\Common";

        private const UInt32 READ_CONTROL = 0x00020000;
        private const UInt32 SYNCHRONIZE = 0x00100000;
        private const UInt32 STANDARD_RIGHTS_READ = READ_CONTROL;
        private const UInt32 STANDARD_RIGHTS_WRITE = READ_CONTROL;
        private const UInt32 KEY_QUERY_VALUE = 0x0001;
        private const UInt32 KEY_SET_VALUE = 0x0002;
        private const UInt32 KEY_CREATE_SUB_KEY = 0x0004;
        private const UInt32 KEY_ENUMERATE_SUB_KEYS = 0x0008;
        private const UInt32 KEY_NOTIFY = 0x0010;
        /// <summary>
        /// Selects the 64-bit registry view; the native open, create and subkey-delete calls here
        /// all OR it into their access argument.
        /// </summary>
        private const UInt32 KEY_WOW64_64KEY = 0x0100;
        /// <summary>
        /// 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019; none of the parts contains SYNCHRONIZE, so the
        /// final mask leaves the value unchanged.
        /// </summary>
        private const UInt32 KEY_READ = (STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~SYNCHRONIZE);
        /// <summary>
        /// 0x20000 | 0x2 | 0x4 = 0x20006; OR-ed with KEY_READ this gives 0x2001F for
        /// ReadWriteSubTree.
        /// </summary>
        private const UInt32 KEY_WRITE = (STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & (~SYNCHRONIZE);

        /// <summary>
        /// Managed key, used whenever _hKey64 is zero; only a managed-mode SetRegistryKey call
        /// assigns it.
        /// </summary>
        private RegistryKey _regKey = null;
        /// <summary>
        /// Normalized path built by SetRegistryKey from trimmed segments, without the root hive
        /// name.
        /// </summary>
        private string _key = null;
        /// <summary>
        /// Raw native handle; while it is non-zero, value reads, writes and deletes and subkey
        /// deletes go through advapi32 instead of _regKey.
        /// </summary>
        private nuint _hKey64 = UIntPtr.Zero;

        /// <summary>
        /// Every import binds to the Unicode entry points and reports failure only through its
        /// returned Win32 error code, which the callers here treat as success only when it is zero.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegCloseKey(
          nuint hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegCreateKeyEx(
          nuint hKey,
          String lpSubKey,
          UInt32 Reserved,
          nint lpClass,
          UInt32 dwOptions,
          UInt32 samDesired,
          nint lpSecurityAttributes,
          out nuint phkResult,
          nint lpddwDisposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegDeleteKeyEx(
          nuint hKey,
          String lpSubKey,
          UInt32 samDesired,
          UInt32 Reserved);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegDeleteValue(
          nuint hKey,
          String lpValueName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegOpenKeyEx(
          nuint hKey,
          String lpSubKey,
          UInt32 ulOptions,
          UInt32 samDesired,
          out nuint phkResult);

        /// <summary>
        /// GetValue calls this twice: first with a null buffer to learn the size and type, then
        /// with an allocated buffer of that size.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegQueryValueEx(
          nuint hKey,
          String lpValueName,
          nint lpReserved,
          out UInt32 lpType,
          nint lpValue,
          ref Int32 lpcbValue);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        private static extern UInt32 RegSetValueEx(
          nuint hKey,
          String lpValueName,
          UInt32 Reserved,
          UInt32 dwType,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] Byte[] lpData,
          UInt32 cbData);

        // .Net Reg Key Pointers (System)
        private static readonly nuint HKEY_CLASSES_ROOT = new UIntPtr(0x80000000);
        /// <summary>
        /// Predefined Win32 root handles that ManagedSystemKeyToInteropKey returns for the matching
        /// Registry fields.
        /// </summary>
        private static readonly nuint HKEY_CURRENT_USER = new UIntPtr(0x80000001);
        private static readonly nuint HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
        private static readonly nuint HKEY_USERS = new UIntPtr(0x80000003);
        private static readonly nuint HKEY_PERFORMANCE_DATA = new UIntPtr(0x80000004);
        private static readonly nuint HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005);
        private static readonly nuint HKEY_DYN_DATA = new UIntPtr(0x80000006);

        public String Key
        {
            get { return _key; }
            // Assigning reopens the path under LocalMachine in managed mode with read-write
            // access, creating any missing levels, whatever root was used before.
            set { SetRegistryKey(Registry.LocalMachine, value); }
        }
        public RegistryKey RegKey
        {
            get { return _regKey; }
        }

        /// <summary>
        /// Every constructor delegates to SetRegistryKey, so construction creates any missing keys
        /// and throws on a null key.
        /// </summary>
        public RegistryUtility(string key)
        {
            SetRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        public RegistryUtility(RegistryKey regKey, string key)
        {
            SetRegistryKey(regKey, key);
        }
        public RegistryUtility(RegistryKey regKey, string key, bool is64BitKey)
        {
            // Always 32-bit
            is64BitKey = false;
            SetRegistryKey(regKey, key, RegistryKeyPermissionCheck.ReadWriteSubTree, is64BitKey);
        }
        public RegistryUtility(RegistryKey regKey, string key, RegistryKeyPermissionCheck regPerm)
        {
            SetRegistryKey(regKey, key, regPerm);
        }

        /// <summary>
        /// Returns null on any failure. That includes unsupported value types and errors from the
        /// second native query, which GetValue still throws even when throwExceptions is false.
        /// </summary>
        public Object GetValueSafe(String name)
        {
            Object res = null;

            try
            {
                res = GetValue(name, false);
            }
            catch (Exception)
            {
                // Ignore
            }

            return res;
        }

        /// <summary>
        /// In native mode this yields an int, long, byte[], string or string[]; in managed mode it
        /// returns whatever RegistryKey.GetValue gives.
        /// </summary>
        public Object GetValue(String name, bool throwExceptions = true)
        {
            if (_hKey64 != UIntPtr.Zero)
            {
                UInt32 valueType = 0;
                Int32 valueSize = 0;
                Object res = null;
                // The first call passes a null buffer, so only valueType and the needed byte count
                // come back; if it fails and throwExceptions is false, res stays null.
                UInt32 retCode = RegQueryValueEx(_hKey64, name, IntPtr.Zero, out valueType, IntPtr.Zero, ref valueSize);

                if (retCode != 0)
                {
                    if (throwExceptions)
                        throw new Win32Exception((int)retCode, "RegQueryValueEx");
                }
                else
                {
                    // The finally block frees this buffer whichever case runs, including when an
                    // exception is thrown.
                    nint ptr = Marshal.AllocHGlobal(valueSize);

                    try
                    {
                        retCode = RegQueryValueEx(_hKey64, name, IntPtr.Zero, out valueType, ptr, ref valueSize);

                        if (retCode != 0) throw new Win32Exception((int)retCode, "RegQueryValueEx");

                        // Decoding follows the type the registry reports, not the type the caller
                        // expects.
                        switch ((RegistryValueKind)valueType)
                        {
                            case RegistryValueKind.Binary:
                                byte[] arrBinary = new byte[valueSize];
                                Marshal.Copy(ptr, arrBinary, 0, arrBinary.Length);
                                res = arrBinary;
                                break;

                            case RegistryValueKind.DWord:
                                // DWORD values come back as a signed Int32, so a stored 0xFFFFFFFF
                                // reads as -1.
                                Int32 intData = Marshal.ReadInt32(ptr);
                                res = intData;
                                break;

                            case RegistryValueKind.String:
                            case RegistryValueKind.ExpandString:
                                // Drops the last two bytes, which hold the UTF-16 terminator of a
                                // null-terminated string: "ab" stored with its terminator is 6
                                // bytes, and 4 are copied.
                                byte[] arrString = new byte[valueSize - 2];
                                Marshal.Copy(ptr, arrString, 0, arrString.Length);
                                string strData = ConversionUtility.ToString(arrString, 0, arrString.Length);
                                res = strData;
                                break;

                            case RegistryValueKind.MultiString:
                                {
                                    byte[] arrMultiString = new byte[valueSize];
                                    int len = arrMultiString.Length;
                                    // Last valid index, so the inner loop's read of start + 1
                                    // stays inside the array.
                                    int end = len - 1;
                                    Marshal.Copy(ptr, arrMultiString, 0, len);
                                    List<string> multiStringData = new List<string>();
                                    int start = 0;
                                    // Scans UTF-16 pairs: each run up to a 0x0000 pair becomes one
                                    // item, and empty runs are skipped, so the closing double
                                    // terminator and any empty strings add nothing. For bytes 61
                                    // 00 00 00 62 00 00 00 00 00, the runs at 0 and 4 give "a" and
                                    // "b", the run at 8 is empty, and i then reaches 10.
                                    for (int i = 0; i < len; i = start + 2)
                                    {
                                        start = i;
                                        while (start < end && (arrMultiString[start] != 0x0 || arrMultiString[start + 1] != 0x0))
                                        {
                                            start += 2;
                                        }
                                        int count = start - i;
                                        if (0 < count)
                                        {
                                            string multiStringItem = ConversionUtility.ToString(arrMultiString, i, count);
                                            multiStringData.Add(multiStringItem);
                                        }
                                    }
                                    res = multiStringData.ToArray();
                                }
                                break;

                            case RegistryValueKind.QWord:
                                // QWORD values come back as a signed Int64.
                                Int64 int64Data = Marshal.ReadInt64(ptr);
                                res = int64Data;
                                break;

                            case RegistryValueKind.None:
                            case RegistryValueKind.Unknown:
                            default:
                                // None, Unknown and every other kind not handled above end in
                                // ArgumentException.
                                throw new ArgumentException(String.Format("{0} is not a supported registry data type", valueType));
                        }
                    }
                    catch { throw; }
                    finally
                    {
                        Marshal.FreeHGlobal(ptr);
                        ptr = IntPtr.Zero;
                    }
                }

                return res;
            }

            // In managed mode throwExceptions plays no part, and a missing value gives null from
            // RegistryKey.GetValue.
            return _regKey.GetValue(name);
        }

        /// <summary>
        /// Reads through the raw handle when one is open, otherwise through the managed key.
        /// </summary>
        public Object GetValue(String name, Object defaultValue)
        {
            if (_hKey64 != UIntPtr.Zero)
            {
                Object res = GetValue(name, false);
                // A failed first query or a missing value yields null here, which is replaced by
                // defaultValue; an unsupported type still throws.
                return res ?? defaultValue;
            }
            return _regKey.GetValue(name, defaultValue);
        }

        public String[] GetValueNames()
        {
            // Uses only _regKey, whatever _hKey64 holds.
            return _regKey.GetValueNames();
        }

        /// <summary>
        /// Close the current key if this key was opened low-level (is64BitKey == true)
        /// </summary>
        public void CloseKey()
        {
            // Only a native handle is released; _regKey is left open.
            if (_hKey64 != UIntPtr.Zero)
            {
                UInt32 result = RegCloseKey(_hKey64);
                // On failure _hKey64 is kept, so the handle is still treated as open.
                if (result != 0) throw new Win32Exception((int)result, "RegCloseKey");
                // From here on, calls fall back to _regKey, which stays null unless a managed-mode
                // SetRegistryKey call ran earlier.
                _hKey64 = UIntPtr.Zero;
            }
        }
        public void DeleteSubKey(String subKey, bool throwOnMissingKey = true)
        {
            // Dispatch follows the same rule as GetValue: the raw handle first, the managed key
            // otherwise.
            if (_hKey64 != UIntPtr.Zero) DeleteSubKeyEx64(_hKey64, subKey, throwOnMissingKey);
            else _regKey.DeleteSubKey(subKey, throwOnMissingKey);
        }
        public void DeleteValue(String name, bool throwOnMissingValue = true)
        {
            if (_hKey64 != UIntPtr.Zero) DeleteValue64(_hKey64, name, throwOnMissingValue);
            else _regKey.DeleteValue(name, throwOnMissingValue);
        }

        /// <summary>
        /// These overloads default to LocalMachine and/or ReadWriteSubTree, and all of them end in
        /// managed mode.
        /// </summary>
        public void SetRegistryKey(String key)
        {
            SetRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        public void SetRegistryKey(RegistryKey regRoot, String key)
        {
            SetRegistryKey(regRoot, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        public void SetRegistryKey(RegistryKey regRoot, String key, RegistryKeyPermissionCheck regPerm)
        {
            SetRegistryKey(regRoot, key, regPerm, false);
        }

        /// <summary>
        /// key(s) are created if they don't exist
        /// </summary>
        public void SetRegistryKey(RegistryKey regRoot, String key, RegistryKeyPermissionCheck regPerm, bool is64BitKey)
        {
            // Both checks run before any key is opened, so a null argument changes no state.
            if (regRoot == null) throw new ArgumentNullException("regRoot");
            if (key == null) throw new ArgumentNullException("key");

            // If the key is on the LOCAL_MACHINE and the key doesn't resolve to a specific 'SOFTWARE' or 'SYSTEM' root node
            if (regRoot.Equals(Registry.LocalMachine) &&
                key.IndexOf("SOFTWARE", StringComparison.CurrentCultureIgnoreCase) != 0 &&
                key.IndexOf("SYSTEM", StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                // For example, "Common" on LocalMachine becomes "SOFTWARE\meldaLor\Common", while
                // "Software\X" or "SYSTEM\Y" stay as given. The test runs before trimming, so a
                // path with leading spaces is always prefixed.
                key = String.Format(CultureInfo.InvariantCulture, "{0}\\{1}", RegPathmeldaLorRoot, key);
            }

            StringBuilder newKey = new StringBuilder(key.Length/*key = original input*/);
            string subKey = null;
            int delimIdx = -1;
            // regKey and hKey64 both start at the root, and the lambda below moves them down one
            // level per call.
            RegistryKey regKey = regRoot;
            // Only the six predefined hives map to a handle; any other root yields zero, which the
            // native calls then receive as their parent handle.
            nuint hKey64 = ManagedSystemKeyToInteropKey(regRoot);

            // Opens or creates one level below the current position and appends that segment to
            // newKey; each branch advances only its own cursor.
            Action<string> regKeyOperation = (subKey_) =>
            {
                if (!is64BitKey)
                {
                    RegistryKey subRegKey = null;

                    // Opening failures of any kind are swallowed here, and the key is created
                    // instead.
                    try
                    {
                        // Open key (will fail if it doesn't exist)
                        subRegKey = regKey.OpenSubKey(subKey_, regPerm);
                    }
                    catch { }

                    if (subRegKey == null) subRegKey = regKey.CreateSubKey(subKey_, regPerm); // Create key only if it doesn't exist
                    regKey = subRegKey;
                }
                else
                {
                    nuint hSubKey64 = UIntPtr.Zero;

                    try
                    {
                        // Open key (will fail if it doesn't exist)
                        hSubKey64 = OpenSubKeyEx64(hKey64, subKey_, regPerm);
                    }
                    catch { }

                    // A failed create throws Win32Exception out of SetRegistryKey, leaving _key
                    // and the mode fields unchanged.
                    if (hSubKey64 == UIntPtr.Zero) hSubKey64 = CreateSubKeyEx64(hKey64, subKey_, regPerm);
                    // Intermediate handles are closed once the child is open, but the predefined
                    // root handle never is.
                    if (hKey64 != ManagedSystemKeyToInteropKey(regRoot)) RegCloseKey(hKey64);
                    hKey64 = hSubKey64;
                }

                // We've resolved the full path of the registry key so far
                if (0 < newKey.Length) newKey.Append('\\');
                // Uses the outer subKey, which holds the same trimmed segment the lambda received.
                newKey.Append(subKey);
            };

            key = key.Trim();

            // If we still have a path to resolve
            while (0 < key.Length)
            {
                // Segments are taken left to right: "A\ B\C" resolves A, then B, then C, and the
                // final segment ends the loop.
                delimIdx = key.IndexOf('\\');

                subKey = null;

                // A delimiter at index 0, from a leading or doubled backslash, skips both
                // branches, so the Substring below drops that empty segment; a trailing backslash
                // leaves an empty key and ends the loop.
                if (0 < delimIdx)
                {
                    subKey = key.Substring(0, delimIdx).Trim();
                    regKeyOperation(subKey);
                }
                else if (-1 == delimIdx) // there is no delimiter
                {
                    subKey = key;
                    regKeyOperation(subKey);
                    break; // We've resolved the final key
                }

                // Remove subKey from key to lower nesting of key resolution 
                key = key.Substring(delimIdx + 1).Trim();
            }

            // _key is rebuilt from trimmed segments joined by single backslashes, so " X \ Y " on
            // CurrentUser is stored as "X\Y".
            _key = newKey.ToString();

            // Only the field for the chosen mode is written. A managed-mode call leaves an earlier
            // _hKey64 in place, and since the methods test _hKey64 first, that handle keeps
            // serving calls until CloseKey.
            if (!is64BitKey) _regKey = regKey;
            else _hKey64 = hKey64;
        }

        public void SetValue(String name, Object value)
        {
            // A null value throws NullReferenceException here.
            Type tValue = value.GetType();

            // Integers up to 32 bits become DWORD and 64-bit ones become QWORD. Convert.ToUInt32
            // and ToUInt64 throw OverflowException for negative input, so only non-negative
            // numbers pass.
            if ((tValue.Equals(typeof(byte)) || tValue.Equals(typeof(sbyte)) ||
                tValue.Equals(typeof(short)) || tValue.Equals(typeof(ushort)) ||
                tValue.Equals(typeof(int))) || tValue.Equals(typeof(uint)))
            {
                UInt32 uintValue = System.Convert.ToUInt32(value);
                SetValue(name, uintValue, RegistryValueKind.DWord);
            }
            else if (tValue.Equals(typeof(long)) || tValue.Equals(typeof(ulong)))
            {
                UInt64 ulongValue = System.Convert.ToUInt64(value);
                SetValue(name, ulongValue, RegistryValueKind.QWord);
            }
            else if (tValue.Equals(typeof(Byte[])))
            {
                SetValue(name, value, RegistryValueKind.Binary);
            }
            else if (tValue.Equals(typeof(string[])))
            {
                SetValue(name, value, RegistryValueKind.MultiString);
            }
            else
            {
                // Any other type, such as bool, char, double or an enum, is stored as its
                // ToString() text, for example true as "True"; number formatting follows the
                // current culture.
                SetValue(name, value.ToString(), RegistryValueKind.String);
            }
        }
        public void SetValue(String name, Object value, RegistryValueKind regKind)
        {
            // Native mode builds the raw byte payload itself before a single RegSetValueEx call.
            if (_hKey64 != UIntPtr.Zero)
            {
                Byte[] bytes = null;
                UInt32 retCode = 0;

                switch (regKind)
                {
                    case RegistryValueKind.Binary:
                        bytes = (Byte[])value;
                        break;
                    case RegistryValueKind.DWord:
                        // Only these six exact boxed types are accepted; the SetValue(String,
                        // Object) overload always passes a uint here, which gives four bytes.
                        if (value is byte)
                        {
                            Byte byteValue = (Byte)value;
                            bytes = new Byte[] { byteValue };
                        }
                        else if (value is sbyte) bytes = new Byte[] { System.Convert.ToByte(value) };
                        else if (value is short)
                        {
                            Int16 shortValue = (Int16)value;
                            bytes = ConversionUtility.GetBytes(shortValue);
                        }
                        else if (value is ushort)
                        {
                            UInt16 ushortValue = (UInt16)value;
                            bytes = ConversionUtility.GetBytes(ushortValue);
                        }
                        else if (value is int)
                        {
                            Int32 intValue = (Int32)value;
                            bytes = ConversionUtility.GetBytes(intValue);
                        }
                        else if (value is uint)
                        {
                            UInt32 uintValue = (UInt32)value;
                            bytes = ConversionUtility.GetBytes(uintValue);
                        }
                        else throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} cannot be converted to a registry DWORD value", value.GetType().FullName), "value");
                        break;
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        string strData = (String)value;
                        // The appended "\0" puts the terminator into the written byte count.
                        bytes = ConversionUtility.GetBytes(strData + "\0");
                        break;
                    case RegistryValueKind.MultiString:
                        {
                            string[] multiStringDatas = (String[])value;
                            int len = 0;
                            // Each item reserves Length * 2 bytes plus a two-byte zero separator,
                            // and two more bytes close the list: {"a", "bc"} gives 4 + 6 + 2 = 12
                            // bytes.
                            foreach (string multiStringItem in multiStringDatas) len += multiStringItem.Length * 2 + 2;
                            len += 2;
                            bytes = new Byte[len];
                            Array.Clear(bytes, 0, bytes.Length);
                            int idx = 0;
                            foreach (string multiStringItem in multiStringDatas)
                            {
                                Byte[] arr = ConversionUtility.GetBytes(multiStringItem);
                                Array.Copy(arr, 0, bytes, idx, arr.Length);
                                // Skipping two bytes leaves the zeroed separator between items.
                                idx += arr.Length + 2;
                            }
                        }
                        break;
                    case RegistryValueKind.QWord:
                        if (value is long)
                        {
                            Int64 int64Value = (Int64)value;
                            bytes = ConversionUtility.GetBytes(int64Value);
                        }
                        else if (value is ulong)
                        {
                            UInt64 uint64Value = (UInt64)value;
                            bytes = ConversionUtility.GetBytes(uint64Value);
                        }
                        else throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "{0} cannot be converted to a registry QWORD value", value.GetType().FullName), "value");
                        break;
                    case RegistryValueKind.None:
                    case RegistryValueKind.Unknown:
                    default:
                        throw new ArgumentException(String.Format("{0} is not a supported registry data type", regKind));
                }

                // cbData is the full payload length, so the string kinds include their
                // terminators.
                retCode = RegSetValueEx(_hKey64, name, 0, (UInt32)regKind, bytes, (UInt32)bytes.Length);
                if (retCode != 0) throw new Win32Exception((int)retCode, "RegSetValueEx");
            }
            else
            {
                _regKey.SetValue(name, value, regKind);
            }
        }

        private static nuint CreateSubKeyEx64(nuint hKey, String subKey, RegistryKeyPermissionCheck regPerm)
        {
            nuint phkResult = UIntPtr.Zero;
            // RegCreateKeyEx opens the key if it exists and creates it otherwise, always in the
            // 64-bit view and with the access mask derived from regPerm.
            UInt32 retCode = RegCreateKeyEx(hKey, subKey, 0, IntPtr.Zero, 0, ManagedPermissionsToInteropSAM(regPerm) | KEY_WOW64_64KEY, IntPtr.Zero, out phkResult, IntPtr.Zero);
            if (retCode != 0) throw new Win32Exception((int)retCode, "RegCreateKeyEx");
            return phkResult;
        }

        private static void DeleteSubKeyEx64(nuint hKey, String subKey, bool throwOnMissingSubKey)
        {
            if (subKey == null) throw new ArgumentNullException("subKey");

            UInt32 retCode = RegDeleteKeyEx(hKey, subKey, KEY_WOW64_64KEY, 0);
            // When throwOnMissingSubKey is false, every non-zero code is ignored, not only a
            // missing key.
            if (retCode != 0 && throwOnMissingSubKey) throw new Win32Exception((int)retCode, "RegDeleteKeyEx");
        }

        private static void DeleteValue64(nuint hKey, String name, bool throwOnMissingValue)
        {
            if (name == null) throw new ArgumentException("argument is null", "name");

            UInt32 retCode = RegDeleteValue(hKey, name);
            // As with subkey deletion, passing false suppresses every failure code.
            if (retCode != 0 && throwOnMissingValue) throw new Win32Exception((int)retCode, "RegDeleteValue");
        }

        /// <summary>
        /// Default and ReadSubTree give 0x20019 and ReadWriteSubTree gives 0x2001F; any other value
        /// falls through to 0.
        /// </summary>
        private static UInt32 ManagedPermissionsToInteropSAM(RegistryKeyPermissionCheck regPerm)
        {
            switch (regPerm)
            {
                case RegistryKeyPermissionCheck.Default:
                case RegistryKeyPermissionCheck.ReadSubTree:
                    return KEY_READ;

                case RegistryKeyPermissionCheck.ReadWriteSubTree:
                    return KEY_READ | KEY_WRITE;
            }

            return 0;
        }
        /// <summary>
        /// Matches by reference against the static Registry fields, so a separately opened
        /// RegistryKey for a hive returns zero.
        /// </summary>
        private static nuint ManagedSystemKeyToInteropKey(RegistryKey regKey)
        {
            if (regKey == Registry.ClassesRoot) return HKEY_CLASSES_ROOT;
            if (regKey == Registry.CurrentUser) return HKEY_CURRENT_USER;
            if (regKey == Registry.LocalMachine) return HKEY_LOCAL_MACHINE;
            if (regKey == Registry.Users) return HKEY_USERS;
            if (regKey == Registry.PerformanceData) return HKEY_PERFORMANCE_DATA;
            if (regKey == Registry.CurrentConfig) return HKEY_CURRENT_CONFIG;

            return UIntPtr.Zero;
        }

        /// <summary>
        /// Throws Win32Exception when the key cannot be opened; the SetRegistryKey lambda catches
        /// that and falls back to CreateSubKeyEx64.
        /// </summary>
        private static nuint OpenSubKeyEx64(nuint hKey, String subKey, RegistryKeyPermissionCheck regPerm)
        {
            nuint phkResult = UIntPtr.Zero;
            UInt32 retCode = RegOpenKeyEx(hKey, subKey, 0, ManagedPermissionsToInteropSAM(regPerm) | KEY_WOW64_64KEY, out phkResult);
            if (retCode != 0) throw new Win32Exception((int)retCode, "RegOpenKeyEx");
            return phkResult;
        }
    }
}
