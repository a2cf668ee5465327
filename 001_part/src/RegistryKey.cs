/*
 * Wraps one native registry key handle for reading and writing DWORD values through coredll.dll.
 * Open and OpenCreate return null instead of throwing when the call fails. Read failures leave the
 * caller's value as it was. The handle is closed only by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wrapper class for the registry.
/// </summary>
class RegistryKey {
  public const uint HKEY_CURRENT_USER =	0x80000001;
  public const uint HKEY_LOCAL_MACHINE = 0x80000002;

  protected const int REG_DWORD = 4;

  [DllImport("coredll.dll")]
  protected static extern int RegOpenKeyExW(uint handle, string path, int reserved0, int reserved1, ref uint newHandle);

  [DllImport("coredll.dll")]
  protected static extern int RegCreateKeyExW(uint handle, string path, int reserved0, string class_, int reserved1, int reserved2, int reserved3, ref uint phkResult, ref int  disposition);

  [DllImport("coredll.dll")]
  protected static extern int RegSetValueExW(uint handle, string path, int reserved0, int type, byte[] data, int length);

  [DllImport("coredll.dll")]
  protected static extern int RegQueryValueExW(uint handle, string path, int reserved0, ref int type, byte[] data, ref int length);

  [DllImport("coredll.dll")]
  protected static extern int RegCloseKey(uint handle);

  [DllImport("coredll.dll")]
  protected static extern int RegDeleteKeyW(uint handle, string path);

  /// <summary>
  /// Zero means no key is held, and the finalizer skips closing in that case.
  /// </summary>
  protected uint handle = 0;

  protected RegistryKey(uint handle) {
    this.handle = handle;
  }

  ~RegistryKey() {
    if (handle != 0)
      RegCloseKey(handle);
  }

  public static RegistryKey Open(uint root, string name) {
    uint newHandle = 0;
    // A nonzero result is an error code, so callers must check for null, as DeltaLock does.
    if(RegOpenKeyExW(root, name, 0, 0, ref newHandle) != 0)
      return null;
    return new RegistryKey(newHandle);
  }

  public static RegistryKey OpenCreate(uint root, string name) {
    uint newHandle = 0;
    int disposition = 0;
    if(RegCreateKeyExW(root, name, 0, null, 0, 0, 0, ref newHandle, ref disposition) != 0)
      return null;
    return new RegistryKey(newHandle);
  }

  public static void Delete(uint root, string name) {
    RegDeleteKeyW(root, name);
  }

  public void LoadValue(string name, ref uint value) {
    int type = 0;
    int len = 0;
    byte[] data = null;
    // The first query passes a null buffer to learn the size in len, and the second fills a buffer
    // of exactly that size; any failure or non-DWORD type returns with value unchanged.
    if(RegQueryValueExW(handle, name, 0, ref type, data, ref len) != 0)
      return;
    
    data = new byte[len];
    if(RegQueryValueExW(handle, name, 0, ref type, data, ref len) != 0)
      return;

    if (type != RegistryKey.REG_DWORD)
      return;

    // Reads the first four bytes in the machine's byte order.
    value = (uint)BitConverter.ToInt32(data, 0);
  }

  public void LoadValue(string name, ref byte value) {
    // The current byte serves as the default, so a missing value keeps it; larger stored values
    // keep only the low byte, so 300 becomes 44.
    uint n = value;
    LoadValue(name, ref n);
    value = (byte)n;
  }

  public uint GetValue(string name) {
    // Returns 0 both for a missing value and for a stored 0.
    uint n = 0;
    LoadValue(name, ref n);
    return n;
  }

  public void SetValue(string name, uint value) {
    // Stores four bytes as REG_DWORD and ignores the result code.
    byte[] bytes = BitConverter.GetBytes(value);
    RegSetValueExW(handle, name, 0, RegistryKey.REG_DWORD, bytes, bytes.Length);
  }

}
