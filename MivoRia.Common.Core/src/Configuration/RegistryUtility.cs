/*
 * Gives one registry key a single read, write and delete surface that works either through a
 * managed RegistryKey or through a raw advapi32 handle opened in the 64-bit view. SetRegistryKey,
 * which every constructor and the Key setter call, walks a backslash path segment by segment,
 * opening or creating each one. It stores the result in _regKey, or for a 64-bit open in _hKey64.
 * GetValue, SetValue and the delete methods test _hKey64 first and otherwise use _regKey, while
 * GetValueNames only uses _regKey. On the native path values are converted by hand between
 * RegistryValueKind and raw bytes, and CloseKey releases the handle.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text;

using MivoRia.Common.Core.Utility;

using Microsoft.Win32;

namespace MivoRia.Common.Core.Configuration
{
	public class RegistryUtility
	{
		/// <summary>
		/// Prefix that SetRegistryKey joins onto relative LocalMachine paths; the Common path sits
		/// one level below it.
		/// </summary>
		public const string RegPathmeldaLorRoot = @"SOFTWARE\meldaLor";
		public const string RegPathmeldaLorCommon = @"SOFTWARE\meldaLor\Common";

		/// <summary>
		/// SetRegistryKey writes _regKey only for a managed open and _hKey64 only for a 64-bit
		/// open; the other field keeps whatever it held before.
		/// </summary>
		private RegistryKey _regKey;
		private string _key;

		/// <summary>
		/// Native key handle for the 64-bit view; UIntPtr.Zero means none is open, and the
		/// accessors then use _regKey instead.
		/// </summary>
		private  UIntPtr _hKey64 = UIntPtr.Zero;

		/// <summary>
		/// Each import returns the Win32 error code directly, zero on success, which callers turn
		/// into Win32Exception, so SetLastError is not needed.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = false)]
		static extern uint RegCloseKey(UIntPtr hKey);

		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegCreateKeyEx(UIntPtr hKey, string lpSubKey, uint Reserved, IntPtr lpClass, uint dwOptions, uint samDesired, IntPtr lpSecurityAttributes, out UIntPtr phkResult, IntPtr lpddwDisposition);
		
		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegDeleteKeyEx(UIntPtr hKey, string lpSubKey, uint samDesired, uint Reserved);
		
		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegDeleteValue(UIntPtr hKey, string lpValueName);

		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, uint samDesired, out UIntPtr phkResult);
		
		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, IntPtr lpValue, ref int lpcbValue);

		[DllImport("advapi32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
		static extern uint RegSetValueEx(UIntPtr hKey, string lpValueName, uint Reserved, uint dwType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] byte[] lpData, uint cbData);

		/// <summary>
		/// Standard Win32 access-right bits used to build the samDesired masks for RegOpenKeyEx and
		/// RegCreateKeyEx.
		/// </summary>
		private const uint READ_CONTROL = 0x00020000;
		private const uint SYNCHRONIZE = 0x00100000;
		private const uint STANDARD_RIGHTS_READ = (READ_CONTROL);
		private const uint STANDARD_RIGHTS_WRITE = (READ_CONTROL);
		private const uint KEY_QUERY_VALUE = 0x0001;
		private const uint KEY_SET_VALUE = 0x0002;
		private const uint KEY_CREATE_SUB_KEY = 0x0004;
		private const uint KEY_ENUMERATE_SUB_KEYS = 0x0008;
		private const uint KEY_NOTIFY = 0x0010;
		/// <summary>
		/// OR'd into every native open, create and delete so the 64-bit registry view is used even
		/// from a 32-bit process.
		/// </summary>
		private const uint KEY_WOW64_64KEY = 0x0100;

		/// <summary>
		/// Works out to 0x20000 | 0x1 | 0x8 | 0x10 = 0x20019; masking out SYNCHRONIZE changes
		/// nothing because that bit is not set.
		/// </summary>
		private const uint KEY_READ =
			((STANDARD_RIGHTS_READ |
			  KEY_QUERY_VALUE |
			  KEY_ENUMERATE_SUB_KEYS |
			  KEY_NOTIFY)
			 &
			 (~SYNCHRONIZE));

		/// <summary>
		/// Works out to 0x20000 | 0x2 | 0x4 = 0x20006, so read plus write requests 0x2001F.
		/// </summary>
		private const uint KEY_WRITE =
			((STANDARD_RIGHTS_WRITE |
			  KEY_SET_VALUE |
			  KEY_CREATE_SUB_KEY)
			 &
			 (~SYNCHRONIZE));

		/// <summary>
		/// Predefined Win32 root handles, matched to the managed Registry fields by
		/// ManagedSystemKeyToInteropKey.
		/// </summary>
		private static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000);
		private static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);
		private static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
		private static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003);
		private static readonly UIntPtr HKEY_PERFORMANCE_DATA = new UIntPtr(0x80000004);
		private static readonly UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005);
		private static readonly UIntPtr HKEY_DYN_DATA = new UIntPtr(0x80000006);

		/// <summary>
		/// Holds the path as rebuilt from trimmed segments by SetRegistryKey, including any added
		/// prefix, not the raw string passed in.
		/// </summary>
		public string Key
		{
			get
			{
				return this._key;
			}
			set
			{
				// Setting Key reopens the path under LocalMachine, so a relative name gets the
				// RegPathmeldaLorRoot prefix described in SetRegistryKey.
				this.SetRegistryKey(Registry.LocalMachine, value, RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
		}

		/// <summary>
		/// Updated only by a managed open; a 64-bit open leaves it as it was.
		/// </summary>
		public RegistryKey RegKey
		{
			get
			{
				return this._regKey;
			}
		}

		/// <summary>
		/// Constructing opens, and where needed creates, every segment of the path, with
		/// ReadWriteSubTree unless a permission is passed.
		/// </summary>
		public RegistryUtility(string key)
		{
			this.SetRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public RegistryUtility(RegistryKey regKey, string key)
		{
			this.SetRegistryKey(regKey, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public RegistryUtility(RegistryKey regKey, string key, bool is64BitKey)
		{
			is64BitKey = false;
			this.SetRegistryKey(regKey, key, RegistryKeyPermissionCheck.ReadWriteSubTree, is64BitKey);
		}

		public RegistryUtility(RegistryKey regKey, string key, RegistryKeyPermissionCheck regPerm)
		{
			this.SetRegistryKey(regKey, key, regPerm);
		}

		/// <summary>
		/// Returns null instead of throwing for any failure: a missing value, a failed read or an
		/// unsupported type.
		/// </summary>
		public object GetValueSafe(string name)
		{
			object value = null;
			try {
				value = this.GetValue(name, throwExceptions: false);
			} catch(Exception) {
				;
			}
			return value;
		}

		/// <summary>
		/// On the native handle, reads raw bytes and converts them by registry type; otherwise it
		/// defers to RegistryKey.GetValue, where throwExceptions has no effect.
		/// </summary>
		public object GetValue(string name, bool throwExceptions = true)
		{
			if (this._hKey64 != UIntPtr.Zero) {
				UInt32 uiRegType = 0;
				int iBufferSize = 0;
				object oValue = null;

				// The first call passes no buffer, so it only reports the type and the byte size
				// in iBufferSize; the second call fills a buffer of that size.
				UInt32 result = RegQueryValueEx(this._hKey64, name, IntPtr.Zero, out uiRegType, IntPtr.Zero, ref iBufferSize);
				if (result == 0) {
					// The unmanaged buffer is freed in the finally below, both on success and on
					// every exception.
					IntPtr hValue = Marshal.AllocHGlobal(iBufferSize);
					try {
						result = RegQueryValueEx(this._hKey64, name, IntPtr.Zero, out uiRegType, hValue, ref iBufferSize);
						if (result != 0) {
							throw new Win32Exception((int)result, "RegQueryValueEx");
						}

						// The Win32 type code is cast directly because RegistryValueKind uses the
						// same numbers.
						RegistryValueKind regKind = (RegistryValueKind)uiRegType;
						switch (regKind) {
							// Fixed length values

							case RegistryValueKind.Binary: {
								byte[] bytes = new byte[iBufferSize];
								Marshal.Copy(hValue, bytes, 0, bytes.Length);
								oValue = bytes;
								break;
							}

							case RegistryValueKind.DWord: {
								// A DWord is read in machine byte order as a signed Int32, so a
								// stored 0xFFFFFFFF comes back as -1.
								Int32 i32Value = Marshal.ReadInt32(hValue);
								oValue = i32Value;
								break;
							}

							// Variable length values

							case RegistryValueKind.String: //fall through
							case RegistryValueKind.ExpandString: {
								//setting this to -2 to remove the extra 2 0 bytes (1 extra char).
								byte[] bytes = new byte[iBufferSize - 2];
								Marshal.Copy(hValue, bytes, 0, bytes.Length);
								// For example, "ab" is reported as 6 bytes; the last two zero
								// bytes are dropped and the remaining 4 are converted.
								string str = ConversionUtility.ToString(bytes, 0, bytes.Length);
								oValue = str;
								break;
							}

							case RegistryValueKind.MultiString: {
								//Here, we can't use SysStringAlloc in PInvoke, see the following webpage:
								//http://forums.msdn.microsoft.com/en-US/vblanguage/thread/cab4899e-419d-456b-b37d-48b524790a95/
								//read the array in as a byte array which we'll dissect the string items out of
								byte[] bytes = new byte[iBufferSize];
								int arrayLen = bytes.Length;
								int arrayLast = arrayLen - 1;
								Marshal.Copy(hValue, bytes, 0, arrayLen);
								List<string> strings = new List<string>();
								int j = 0, k = 0;
								// Traces UTF-16 "a\0b\0\0" (61 00 00 00 62 00 00 00 00 00): i=0
								// stops at j=2, giving "a"; i=4 stops at j=6, giving "b"; i=8
								// finds zeros at once (k=0); then i=10 ends the loop, returning
								// ["a","b"].
								for (int i = 0; i < arrayLen; ) {
									//find the next 2 consecutive 0 bytes - the end of the string
									for (j = i; j < arrayLast && (0 != bytes[j] || 0 != bytes[j + 1]); j += 2) {
										;
									}
									//get the bytes for the string - we don't include the 2 trailing 0 bytes
									k = j - i;
									// Zero-length runs, such as the closing terminator or an empty
									// entry, are skipped, so the result never contains an empty
									// string.
									if (0 < k) {
										//construct the string and add it to the list of strings to return
										//note that we are given a UTF-16, therefore chars are wide bytes and the length should be divided by 2
										string val = ConversionUtility.ToString(bytes, i, k);
										strings.Add(val);
									}
									// Skips the two terminator bytes to reach the next entry.
									i = j + 2;
								}
								oValue = strings.ToArray();
								break;
							}

							// The raw value is a 64 bit number that is represented by two 32 bit DWords. 

							case RegistryValueKind.QWord: {
								// Eight bytes are read in machine byte order as a signed Int64.
								Int64 i64Value = Marshal.ReadInt64(hValue);
								oValue = i64Value;
								break;
							}


							case RegistryValueKind.Unknown: //fall through
							default: {
								// A REG_NONE value has type code 0, which casts to Unknown and
								// lands here; the throw is inside the try, so the finally still
								// frees the buffer.
								string err = string.Format("{0} is not a supported registry data type", uiRegType);
								throw new ArgumentException(err);
							}
						}
					} catch { // HRESULT size mismatch
						throw;
					} finally {
						Marshal.FreeHGlobal(hValue);
						hValue = IntPtr.Zero;
					}
				} else if (throwExceptions) {
					throw new Win32Exception((int)result, "RegQueryValueEx");
				}

				return oValue;
			} else {
				// On the managed path a missing value yields null rather than an exception.
				return this._regKey.GetValue(name);
			}
		}

		/// <summary>
		/// Reads through the native handle when one is open, otherwise through _regKey.
		/// </summary>
		public object GetValue(string name, object defaultValue)
		{
			if (this._hKey64 != UIntPtr.Zero) {
				// Only a failed size query produces null and hence defaultValue; an unsupported
				// type or a failed second read still throws.
				return this.GetValue(name, throwExceptions: false) ?? defaultValue;
			}
			return this._regKey.GetValue(name, defaultValue);
		}

		public string[] GetValueNames()
		{
			// Enumerates through _regKey without consulting _hKey64.
			return this._regKey.GetValueNames();
		}

		public void CloseKey()
		{
			// After a successful close the handle is reset to Zero, so later calls use _regKey and
			// a second CloseKey does nothing; a failed close throws and leaves the handle set.
			if (this._hKey64 != UIntPtr.Zero) {
				UInt32 result = RegCloseKey(this._hKey64);
				if (result != 0) {
					throw new Win32Exception((int)result, "RegCloseKey");
				}
				this._hKey64 = UIntPtr.Zero;
			}
		}
		
		/// <summary>
		/// subKey is relative to the key this object has open; the native helper is used while a
		/// 64-bit handle exists.
		/// </summary>
		public void DeleteSubKey(string subKey, bool throwOnMissingKey = true)
		{
			if (this._hKey64 != UIntPtr.Zero) {
				RegistryUtility.DeleteSubKeyEx64(this._hKey64, subKey, throwOnMissingKey);
			} else {
				this._regKey.DeleteSubKey(subKey, throwOnMissingKey);
			}
		}

		/// <summary>
		/// name is a value of the currently open key; the native helper is used while a 64-bit
		/// handle exists.
		/// </summary>
		public void DeleteValue(string name, bool throwOnMissingValue = true)
		{
			if (this._hKey64 != UIntPtr.Zero) {
				RegistryUtility.DeleteValue64(this._hKey64, name, throwOnMissingValue);
			} else {
				this._regKey.DeleteValue(name, throwOnMissingValue);
			}
		}
		
		/// <summary>
		/// These overloads default to LocalMachine, ReadWriteSubTree and the managed path.
		/// </summary>
		public void SetRegistryKey(string key)
		{
			this.SetRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public void SetRegistryKey(RegistryKey regRoot, string key)
		{
			this.SetRegistryKey(regRoot, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public void SetRegistryKey(RegistryKey regRoot, string key, RegistryKeyPermissionCheck regPerm)
		{
			this.SetRegistryKey(regRoot, key, regPerm, is64BitKey: false);
		}

		/// <summary>
		/// NOTE: keep in mind that if the underlying system is 32bit, you won't be able to access the 64bit registry anyway.
		/// </summary>
		/// <param name="regRoot"></param>
		/// <param name="key"></param>
		/// <param name="is64BitKey"></param>
		public void SetRegistryKey(RegistryKey regRoot, string key, RegistryKeyPermissionCheck regPerm, bool is64BitKey)
		{
			if (regRoot == null) {
				throw new ArgumentNullException("regRoot");
			}
			if (key == null) {
				throw new ArgumentNullException("key");
			}

			//if LocalMachine, we want to use SOFTWARE\meldaLor\SpecifiedKey so we need to add to the path.
			//NOTE that adding this path keeps the user from specifying any existing key in the windows\currentversion path.
			if (regRoot.Equals(Registry.LocalMachine) &&
				key.IndexOf("SOFTWARE", StringComparison.InvariantCultureIgnoreCase) != 0 &&
				key.IndexOf("SYSTEM", StringComparison.InvariantCultureIgnoreCase) != 0
			   ) {
				// e.g. "Agent\Settings" becomes "SOFTWARE\meldaLor\Agent\Settings". Only the start
				// of the key is compared, so "SystemData" is left unprefixed.
				key = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}\{1}", RegistryUtility.RegPathmeldaLorRoot, key);
			} 

			// newKey collects the cleaned path that becomes _key, while regKey and hKey64 move
			// down from the root one segment at a time.
			StringBuilder newKey = new StringBuilder(key.Length);
			string subKey = null;
			int i32Ordinal = -1;
			RegistryKey regKey = regRoot;
			// This is Zero for any RegistryKey that is not one of the Registry root fields.
			UIntPtr hKey64 = RegistryUtility.ManagedSystemKeyToInteropKey(regRoot);
			
			// Opens the segment under the current key and creates it if the open throws or returns
			// null, then makes it the current key.
			Action<string> accumKey = (subKey_) => {
				if (!is64BitKey) {
					RegistryKey subKeyObj = null;

					try {
						subKeyObj = regKey.OpenSubKey(subKey_, regPerm);
					} catch { ;	}
					if (subKeyObj == null) {
						subKeyObj = regKey.CreateSubKey(subKey_, regPerm);
					}
					regKey = subKeyObj;
				} else {
					UIntPtr hSubKeyObj64 = UIntPtr.Zero;
					try {
						hSubKeyObj64 = RegistryUtility.OpenSubKeyEx64(hKey64, subKey_, regPerm);
					} catch { ; }
					if (hSubKeyObj64 == UIntPtr.Zero) {
						hSubKeyObj64 = RegistryUtility.CreateSubKeyEx64(hKey64, subKey_, regPerm);
					}
					// Closes the parent handle once the child is open, except the predefined root,
					// so only the deepest handle stays open.
					if (hKey64 != RegistryUtility.ManagedSystemKeyToInteropKey(regRoot)) {
						RegCloseKey(hKey64);
					}
					hKey64 = hSubKeyObj64;
				}
				
				if (0 < newKey.Length) {
					newKey.Append(@"\");
				}
				// Appends the outer subKey, which the loop sets just before each call, so it
				// matches subKey_.
				newKey.Append(subKey);
			};
			
			// For example, "SOFTWARE\ A \\B\" yields segments "SOFTWARE" and "A"; the doubled
			// backslash gives IndexOf 0 and is skipped, then "B" follows, and the trailing
			// backslash leaves an empty key, so _key becomes "SOFTWARE\A\B". An empty key opens
			// nothing and leaves the root current.
			key = key.Trim();
			while (0 < key.Length) {
				//we do not use the Split options here since we want the user to be able to create with the "" key, if they so desire
				i32Ordinal = key.IndexOf('\\');
				subKey = null;
				if (0 < i32Ordinal) {
					subKey = key.Substring(0, i32Ordinal).Trim();
					accumKey(subKey);
				} else if (-1 == i32Ordinal) {
					subKey = key;
					accumKey(subKey);
					break;
				}
				key = key.Substring(i32Ordinal + 1).Trim();
			}
			
			// Only one of the two fields is written; because accessors test _hKey64 first, a
			// handle left open by an earlier 64-bit open takes precedence until CloseKey.
			this._key = newKey.ToString();
			if (!is64BitKey) {
				this._regKey = regKey;
			} else {
				this._hKey64 = hKey64;
			}
		}

		public void SetValue(string name, object value)
		{
			// The registry kind is chosen from the exact runtime type; a null value fails at
			// GetType with NullReferenceException.
			Type t = value.GetType();
			if (t.Equals(typeof(byte)) ||
				t.Equals(typeof(sbyte)) ||
				t.Equals(typeof(short)) ||
				t.Equals(typeof(ushort)) ||
				t.Equals(typeof(int)) ||
				t.Equals(typeof(uint))
			   ) {
				// Convert.ToUInt32 throws OverflowException for negative input, so (int)-1 cannot
				// be stored here while 0xFFFFFFFFu can.
				UInt32 val = Convert.ToUInt32(value);
				this.SetValue(name, val, RegistryValueKind.DWord);
			} else if (t.Equals(typeof(long)) ||
				t.Equals(typeof(ulong))
			   ) {
				// As above, a negative long throws OverflowException in Convert.ToUInt64.
				UInt64 val = Convert.ToUInt64(value);
				this.SetValue(name, val, RegistryValueKind.QWord);
			} else if (t.Equals(typeof(byte[]))) {
				this.SetValue(name, value, RegistryValueKind.Binary);
			} else if (t.Equals(typeof(string[]))) {
				this.SetValue(name, value, RegistryValueKind.MultiString);
			} else {
				//note that we can't use ExpandString here since we need to get the explicit type from the registry
				//in order to interpret it.
				this.SetValue(name, value.ToString(), RegistryValueKind.String);
			}
		}

		public void SetValue(string name, object value, RegistryValueKind regKind)
		{
			// The native path builds the exact byte layout RegSetValueEx expects for regKind; the
			// managed path passes value and kind through unchanged.
			if (this._hKey64 != UIntPtr.Zero) {
				byte[] bytes = null;
				switch (regKind) {
					case RegistryValueKind.Binary: {
						// The cast throws InvalidCastException unless value is a byte[].
						bytes = (byte[])value;
						break;
					}

					case RegistryValueKind.DWord: {
						// Only these exact boxed types are accepted; a boxed long, for instance,
						// throws ArgumentException.
						if (value is byte) {
							byte val = (byte)value;
							bytes = new byte[] { val };
						} else if (value is sbyte) {
							bytes = new byte[] { Convert.ToByte(value) };
						} else if (value is short) {
							short val = (short)value;
							bytes = ConversionUtility.GetBytes(val);
						} else if (value is ushort) {
							ushort val = (ushort)value;
							bytes = ConversionUtility.GetBytes(val);
						} else if (value is int) {
							int val = (int)value;
							bytes = ConversionUtility.GetBytes(val);
						} else if (value is uint) {
							uint val = (uint)value;
							bytes = ConversionUtility.GetBytes(val);
						} else {
							throw new ArgumentException(
								string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} cannot be converted to a registry DWORD value", value.GetType().FullName),
								"value");
						}
						break;
					}

					case RegistryValueKind.String: //fall through
					case RegistryValueKind.ExpandString: {
						// The appended "\0" stores the terminator, which GetValue removes again by
						// dropping the last two bytes.
						bytes = ConversionUtility.GetBytes((string)value + "\0");
						break;
					}

					case RegistryValueKind.MultiString: {
						//string lens are counted as whole and these strings have 0 to denote termination after each string, then another 0 after the last string - total 2 0 chars at the end
						string[] strVals = (string[])value;
						// For ["a","bc"], (2+2)+(4+2)+2 = 12 bytes. The sizing and the offset step
						// below both assume ConversionUtility.GetBytes gives two bytes per char.
						int iBufferChars = 0;
						foreach (string str in strVals) {
							iBufferChars += (str.Length * 2) + 2;
						}
						iBufferChars += 2;
						bytes = new byte[iBufferChars];
						Array.Clear(bytes, 0, bytes.Length);
						int i32Ordinal = 0;
						foreach (string str in strVals) {
							byte[] strBytes = ConversionUtility.GetBytes(str);
							Array.Copy(strBytes, 0, bytes, i32Ordinal, strBytes.Length);
							i32Ordinal += strBytes.Length + 2; //2 is the end of the string bytes, so we need to bypass them
						}
						break;
					}

					case RegistryValueKind.QWord: {
						// QWord takes only a boxed long or ulong, so an int must be widened by the
						// caller.
						if (value is long) {
							long val = (long)value;
							bytes = ConversionUtility.GetBytes(val);
						} else if (value is ulong) {
							ulong val = (ulong)value;
							bytes = ConversionUtility.GetBytes(val);
						} else {
							throw new ArgumentException(
								string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} cannot be converted to a registry QWORD value", value.GetType().FullName),
								"value");
						}
						break;
					}

					default: {
						string err = string.Format("{0} is not a supported registry data type", regKind);
						throw new ArgumentException(err);
					}
				}

				// Any nonzero Win32 code becomes a Win32Exception carrying that code.
				UInt32 result = RegSetValueEx(this._hKey64, name, 0, (uint)regKind, bytes, (uint)bytes.Length);
				if (result != 0) {
					throw new Win32Exception((int)result, "RegSetValueEx");
				}
			} else {
				this._regKey.SetValue(name, value, regKind);
			}
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		private static UIntPtr CreateSubKeyEx64(UIntPtr hKey, string subKey, RegistryKeyPermissionCheck regPerm)
		{
			UIntPtr result = UIntPtr.Zero;
			UInt32 i32Result = RegCreateKeyEx(hKey, subKey, 0, IntPtr.Zero, 0, RegistryUtility.ManagedPermissionsToInteropSAM(regPerm) | KEY_WOW64_64KEY, IntPtr.Zero, out result, IntPtr.Zero);
			if (i32Result != 0) {
				throw new Win32Exception((int)i32Result, "RegCreateKeyEx");
			}
			
			return result;
		}

		private static void DeleteSubKeyEx64(UIntPtr hKey, string subKey, bool throwOnMissingSubKey)
		{
			if (subKey == null) {
				throw new ArgumentNullException("subKey");
			}

			// RegDeleteKeyEx fails for a key that still has subkeys.
			UInt32 result = RegDeleteKeyEx(hKey, subKey, (UInt32)KEY_WOW64_64KEY, 0);
			// Any nonzero result, not only a missing key, throws when the flag is set; otherwise
			// it is ignored.
			if (result != 0 & throwOnMissingSubKey) {
				throw new Win32Exception((int)result, "RegDeleteKeyEx");
			}
		}

		private static void DeleteValue64(UIntPtr hKey, string name, bool throwOnMissingValue)
		{
			if (name == null) {
				throw new ArgumentException("argument is null", "name");
			}

			// As with subkeys, a nonzero code is thrown only when throwOnMissingValue is set.
			UInt32 result = RegDeleteValue(hKey, name);
			if (result != 0 & throwOnMissingValue) {
				throw new Win32Exception((int)result, "RegDeleteValue");
			}
		}

		private static UInt32 ManagedPermissionsToInteropSAM(RegistryKeyPermissionCheck regPerm)
		{
			// Default and ReadSubTree request KEY_READ (0x20019), and ReadWriteSubTree requests
			// 0x2001F; any other value requests no rights (0).
			switch (regPerm) {
				case RegistryKeyPermissionCheck.Default: //fall through
				case RegistryKeyPermissionCheck.ReadSubTree: {
					return KEY_READ;
				}

				case RegistryKeyPermissionCheck.ReadWriteSubTree: {
					return KEY_READ | KEY_WRITE;
				}
			}
			return (UInt32)0;
		}

		private static UIntPtr ManagedSystemKeyToInteropKey(RegistryKey regKey)
		{
			// Comparison is by reference, so only the Registry root fields themselves match; any
			// opened subkey maps to Zero.
			if (object.ReferenceEquals(regKey, Registry.ClassesRoot)) {
				return HKEY_CLASSES_ROOT;
			} else if (object.ReferenceEquals(regKey, Registry.CurrentUser)) {
				return HKEY_CURRENT_USER;
			} else if (object.ReferenceEquals(regKey, Registry.LocalMachine)) {
				return HKEY_LOCAL_MACHINE;
			} else if (object.ReferenceEquals(regKey, Registry.Users)) {
				return HKEY_USERS;
			} else if (object.ReferenceEquals(regKey, Registry.PerformanceData)) {
				return HKEY_PERFORMANCE_DATA;
			} else if (object.ReferenceEquals(regKey, Registry.CurrentConfig)) {
				return HKEY_CURRENT_CONFIG;
			} else if (object.ReferenceEquals(regKey, Registry.DynData)) {
				return HKEY_DYN_DATA;
			} else {
				return UIntPtr.Zero;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		private static UIntPtr OpenSubKeyEx64(UIntPtr hKey, string subKey, RegistryKeyPermissionCheck regPerm)
		{
			UIntPtr result = UIntPtr.Zero;
			// A nonzero result throws, which SetRegistryKey catches so it can fall back to
			// creating the subkey.
			UInt32 i32Result = RegOpenKeyEx(hKey, subKey, 0, RegistryUtility.ManagedPermissionsToInteropSAM(regPerm) | KEY_WOW64_64KEY, out result);
			if (i32Result != 0) {
				throw new Win32Exception((int)i32Result, "RegOpenKeyEx");
			}
			
			return result;
		}
	}
}
