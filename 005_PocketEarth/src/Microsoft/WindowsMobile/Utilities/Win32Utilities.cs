namespace Microsoft.WindowsMobile.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Helper class that contains a number of Win32 bindings as well as a number of supporting methods.
    /// </summary>
    public class Win32Utilities
    {
        #region Constructor

        /// <summary>
        /// Private so that only the static members are used.
        /// </summary>
        private Win32Utilities()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a Guid.
        /// </summary>
        /// <returns>A <see cref="Guid"/>.</returns>
        public static Guid CreateGuid()
        {
            // CoCreateGuid's result code is not checked, so on failure the returned Guid holds
            // whatever the native call left in the struct.
            SafeNativeMethods.Guid guid;
            SafeNativeMethods.CoCreateGuid(out guid);
            return new Guid(
                guid.data1,
                guid.data2,
                guid.data3,
                guid.byte0,
                guid.byte1,
                guid.byte2,
                guid.byte3,
                guid.byte4,
                guid.byte5,
                guid.byte6,
                guid.byte7);
        }

        /// <summary>
        /// Creates a value from a byte array.
        /// </summary>
        /// <param name="bytes">Byte array of up to 8 elements.</param>
        /// <returns>A <see cref="long"/>.</returns>
        /// <exception cref="ArgumentException">If the array is null or greater the 8 elements.</exception>
        public static long MakeLong(byte[] bytes)
        {
            // Accepts 0 to 8 bytes; an empty array gives 0.
            if (bytes == null || bytes.Length > 8)
            {
                throw new ArgumentException("bytes array cannot be more than 8 elements");
            }

            long val = 0x0;
            // Bytes are little-endian: bytes[0] ends up as the lowest byte. Example: {0x01, 0x02}
            // gives 0x0201.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                val <<= 8;
                val |= bytes[i];
            }

            return val;
        }

        /// <summary>
        /// Converts a 'local' FILETIME to a 'local' <see cref="DateTime"/>.
        /// </summary>
        /// <param name="time">FILETIME to be converted.</param>
        /// <returns><see cref="DateTime"/> representing being converted to DateTime.</returns>
        /// <exception cref="ArgumentException">If the FILETIME is null.</exception>
        public static DateTime LocalFileTimeToLocalDateTime(byte[] time)
        {
            if (time == null)
            {
                throw new ArgumentException();
            }

            // The bytes must hold a little-endian FILETIME of at most eight bytes, or MakeLong
            // throws.
            return DateTime.SpecifyKind(DateTime.FromFileTimeUtc(MakeLong(time)), DateTimeKind.Local);
        }

        /// <summary>
        /// Converts a 'UTC' FILETIME to a 'local' <see cref="DateTime"/>.
        /// </summary>
        /// <param name="time">FILETIME to be converted.</param>
        /// <returns><see cref="DateTime"/> representing being converted to DateTime.</returns>
        /// <exception cref="ArgumentException">If the FILETIME is null.</exception>
        public static DateTime UtcFileTimeToLocalDateTime(byte[] time)
        {
            if (time == null)
            {
                throw new ArgumentException();
            }

            // Read as UTC first and only then turned into local time.
            return DateTime.FromFileTimeUtc(MakeLong(time)).ToLocalTime();
        }

        /// <summary>
        /// Allocates <paramref name="byteCount"/> bytes on the local heap.
        /// </summary>
        /// <param name="byteCount">Bytes to allocate.</param>
        /// <returns><see cref="IntPtr"/> pointer to memory allocated.</returns>
        /// <exception cref="OutOfMemoryException">If memory could not be allocated for any reason.</exception>
        public static IntPtr LocalAlloc(int byteCount)
        {
            // LMEM_ZEROINIT makes the block start as all zero bytes.
            IntPtr pAllocated = SafeNativeMethods.LocalAlloc(SafeNativeMethods.LMEM_ZEROINIT, byteCount);
            if (pAllocated == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
            else
            {
                return pAllocated;
            }
        }

        /// <summary>
        /// Frees allocated memory on the local heap.
        /// </summary>
        /// <param name="hMem">Handle to allocated memory.</param>
        /// <exception cref="ArgumentException">If hMem is not a valid handle.</exception>
        public static void LocalFree(IntPtr hMem)
        {
            IntPtr result = SafeNativeMethods.LocalFree(hMem);
            // LocalFree hands back the handle on failure and zero on success, so any non-zero
            // result throws.
            if (result != IntPtr.Zero)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Allocates memory on the local heap for Unicode string <see cref="str"/>. The memory must be freed using
        /// the <see cref="LocalFree"/> method.
        /// </summary>
        /// <param name="str">String to allocate.</param>
        /// <returns><see cref="IntPtr"/> representing the string allocated in unmanaged memory.</returns>
        /// <exception cref="OutOfMemoryException">If memory could not be allocated for any reason.</exception>
        public static IntPtr StringToPtr(string str)
        {
            // UTF-16 bytes are copied with no terminating zero added; because the block is
            // allocated at exactly that length, the caller must pass the length along with the
            // pointer.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(str);
            IntPtr pmem = Win32Utilities.LocalAlloc(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                Marshal.WriteByte(pmem, i, bytes[i]);
            }

            return pmem;
        }

        /// <summary>
        /// Gets the full path of the currently running executable.
        /// </summary>
        /// <returns>The full path of the currently running executable.</returns>
        public static string GetCurrentExecutablePath()
        {
            // 260 characters × 2 bytes per UTF-16 character; the allocation is zero-filled, so the
            // string ends even if nothing is written.
            IntPtr buffer = Win32Utilities.LocalAlloc(260 * 2);
            // A null name gives the handle of the running executable.
            IntPtr hmod = SafeNativeMethods.GetModuleHandle(null);
            // nSize counts characters, not bytes, so 260 matches the 520-byte buffer.
            SafeNativeMethods.GetModuleFileName(hmod, buffer, 260);
            string path = Marshal.PtrToStringUni(buffer);
            // Freed right after copying, so the pointer must not be used afterwards.
            Win32Utilities.LocalFree(buffer);
            return path;
        }

        #endregion

        #region Native Win32 Methods

        /// <summary>
        /// Contains entry points that do not directly create <see cref="SecurityPermissions"/> but can be used without
        /// risk anyways.
        /// </summary>
        public sealed class SafeNativeMethods
        {
            /// <summary>
            /// Maximum length of a name within unmanaged memory.
            /// </summary>
            public const int MAX_PATH = 260;

            /// <summary>
            /// Flag to zero the contents allocated from local memory. Used with <see cref="LocalAlloc"/> P/Invoke.
            /// </summary>
            public const int LMEM_ZEROINIT = 0x00000040;

            #region Win32 Structure Bindings

            /// <summary>
            /// WM 5.0 CORE Structure binding to Guid.
            /// </summary>
            public struct Guid
            {
                /// <summary>
                /// First element of GUID.
                /// </summary>
                public int data1;

                /// <summary>
                /// Second element of the GUID.
                /// </summary>
                public short data2;

                /// <summary>
                /// Third element of the GUID.
                /// </summary>
                public short data3;

                /// <summary>
                /// Byte 0 of the GUID.
                /// </summary>
                public byte byte0;

                /// <summary>
                /// Byte 1 of the GUID.
                /// </summary>
                public byte byte1;

                /// <summary>
                /// Byte 2 of the GUID.
                /// </summary>
                public byte byte2;

                /// <summary>
                /// Byte 3 of the GUID.
                /// </summary>
                public byte byte3;

                /// <summary>
                /// Byte 4 of the GUID.
                /// </summary>
                public byte byte4;

                /// <summary>
                /// Byte 5 of the GUID.
                /// </summary>
                public byte byte5;

                /// <summary>
                /// Byte 6 of the GUID.
                /// </summary>
                public byte byte6;

                /// <summary>
                /// Byte 7 of the GUID.
                /// </summary>
                public byte byte7;
            }

            /// <summary>
            /// This is the structure to represent the message from GetMessage( ) API.
            /// </summary>
            public struct WindowMessage
            {
                /// <summary>
                /// The window associated with the message.
                /// </summary>
                public IntPtr hwnd;

                /// <summary>
                /// The message identifier. Applications can only use the low word; the high word is reserved by the system.
                /// </summary>
                public int msg;

                /// <summary>
                /// Additional information about the message. The exact meaning depends on the value of the message member.
                /// </summary>
                public int wparam;

                /// <summary>
                /// Additional information about the message. The exact meaning depends on the value of the message member.
                /// </summary>
                public int lparam;

                /// <summary>
                /// The time at which the message was posted.
                /// </summary>
                public int time;

                /// <summary>
                /// X coordinate of the cursor position in screen coordinates, at the time the message was posted.
                /// </summary>
                public int ptx;

                /// <summary>
                /// Y coordinate of the cursor position in screen coordinates, at the time the message was posted.
                /// </summary>
                public int pty;
            }

            #endregion

            #region Native Messages

            /// <summary>
            /// This method retrieves a message from the calling thread's message queue. The function dispatches
            /// incoming sent messages until a posted message is available for retrieval.
            /// </summary>
            /// <param name="m">Pointer to an MSG structure that receives message information from the thread's message queue.</param>
            /// <param name="hwnd">
            ///     Handle to the window whose messages are to be retrieved. The window must belong to the current thread.
            /// </param>
            /// <param name="min">
            ///     Integer value specifying the lowest message value to be retrieved. Use WM_KEYFIRST (0x0100) 
            ///     to specify the first keyboard message or WM_MOUSEFIRST (0x0200) to specify the first mouse 
            ///     message. Pass 0 in wMsgFilterMin and wMsgFilterMax to retrieve all messages.
            /// </param>
            /// <param name="max">
            ///     Integer value specifying the highest message value to be retrieved. Use WM_KEYLAST to specify 
            ///     the last keyboard message or WM_MOUSELAST to specify the last mouse message.  Pass 0 in 
            ///     wMsgFilterMin and wMsgFilterMax to retrieve all messages. 
            /// </param>
            /// <returns>Nonzero indicates success. Zero indicates the end of the message loop.</returns>
            [DllImport("coredll.dll")]
            [return: MarshalAsAttribute(UnmanagedType.I4)]
            public static extern int GetMessage(out WindowMessage m, IntPtr hwnd, int min, int max);

            /// <summary>
            /// The PeekMessage function dispatches incoming sent messages, checks the thread message queue for a 
            /// posted message, and retrieves the message (if any exist). Note that, unlike GetMessage, PeekMessage 
            /// always returns immediately.
            /// </summary>
            /// <param name="m">
            /// Pointer to an MSG structure that receives message information from the thread's message queue.
            /// </param>
            /// <param name="hwnd">
            /// Handle to the window whose messages are to be examined. The window must belong to the calling thread.
            /// If hWnd is NULL, PeekMessage retrieves messages for any window that belongs to the calling thread, 
            /// and any messages on the current thread's message queue whose hwnd value is NULL (see the MSG 
            /// structure). Therefore if hWnd is NULL, both window messages and thread messages are processed.
            /// If hWnd is -1, PeekMessage retrieves only messages on the current thread's message queue that have 
            /// an hwnd value of NULL, that is, thread messages as posted by PostMessage (when the hwnd parameter 
            /// is NULL) or PostThreadMessage. 
            /// </param>
            /// <param name="min">
            /// Value that specifies the lowest message value to be examined. Use WM_KEYFIRST (0x0100) to specify
            /// the first keyboard message or WM_MOUSEFIRST (0x0200) to specify the first mouse message.  If min and
            /// max are both 0, PeekMessage returns all available messages (that is, no range filtering is 
            /// performed).
            /// </param>
            /// <param name="max">
            /// Value that specifies the highest message value to be examined. Use WM_KEYLAST to specify the last 
            /// keyboard message or WM_MOUSELAST to specify the last mouse message. If min and max are both 0, 
            /// PeekMessage returns all available messages (that is, no range filtering is performed).  
            /// </param>
            /// <param name="removeMsg">
            /// Specifies how messages are handled. The remove flag can be a combination of the values below. 
            /// 
            /// 0x0000 - PM_NOREMOVE - Messages are not removed from the queue after PeekMessage processes them. 
            /// 0x0001 - PM_REMOVE - Messages are removed from the queue after PeekMessage processes them. 
            /// 0x4000 - PM_NOYIELD - Prevents the system from releasing any thread that is waiting for the caller 
            /// to go idle (see WaitForInputIdle). Combine this value with either PM_NOREMOVE or PM_REMOVE.
            /// </param>
            /// <returns>
            /// Nonzero if there is a message; otherwise zero.
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int PeekMessage(
                out WindowMessage m, IntPtr hwnd, int min, int max, int removeMsg);

            /// <summary>
            /// The TranslateMessage function translates virtual-key messages into character messages. The character
            /// messages are posted to the calling thread's message queue, to be read the next time the thread calls
            /// the GetMessage or PeekMessage function.
            /// </summary>
            /// <param name="m">Pointer to an MSG structure that contains message information retrieved from the calling thread's message queue by using the GetMessage or PeekMessage function.</param>
            /// <returns>
            /// Nonzero if the message is translated (that is, a character message is posted to the thread's message queue); otherwise zero.
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int TranslateMessage(ref WindowMessage m);

            /// <summary>
            /// This method dispatches a message to a window procedure. It is typically used to dispatch a message retrieved by the GetMessage function.
            /// </summary>
            /// <param name="m">Pointer to an MSG structure that contains message information.</param>
            /// <returns>
            /// Ignored values are returned based on the windows proc returns.
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int DispatchMessage(ref WindowMessage m);

            /// <summary>
            /// This method changes the text of the specified window's title bar.
            /// </summary>
            /// <param name="hWnd">Handle to the window or control whose text is to be changed.</param>
            /// <param name="lpString">Pointer to a null-terminated string to be used as the new title or control text.</param>
            /// <returns>
            /// True if the function succeeds; if the function fails, the return value is false.
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetWindowText(IntPtr hWnd, string lpString);

            #endregion

            /// <summary>
            /// Allocates <paramref name="byteCount"/> number of bytes in the process's local heap.
            /// </summary>
            /// <param name="flags">Attributes of the memory being allocated.</param>
            /// <param name="byteCount">Bytes to allocate.</param>
            /// <returns><see cref="IntPtr"/> pointer to the first byte allocated.</returns>
            /// <remarks>Use <see cref="LocalFree"/> to free this memory.</remarks>
            [DllImport("coredll.dll", EntryPoint = "#33", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.SysInt)]
            public static extern IntPtr LocalAlloc(
                [MarshalAs(UnmanagedType.I4)]int flags,
                [MarshalAs(UnmanagedType.I4)]int byteCount);

            /// <summary>
            /// Frees memory allocated using <see cref="LocalAlloc"/>.
            /// </summary>
            /// <param name="hMem">Handle of memory to be freed.</param>
            /// <returns><see cref="IntPtr.Zero"/> if the function succeeds, otherwise hMem.</returns>
            [DllImport("coredll.dll", EntryPoint = "#36", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.SysInt)]
            public static extern IntPtr LocalFree([In, MarshalAs(UnmanagedType.SysInt)]IntPtr hMem);
           
            /// <summary>
            /// Retrieves the full path of the module.
            /// </summary>
            /// <param name="hModule">Handle to the loaded module.</param>
            /// <param name="lpFileName">Pointer to buffer to hold path.</param>
            /// <param name="nSize">Size of the buffer pointer to by lpFileName.</param>
            /// <returns>If the function succeeds, the module path otherwise 0.</returns>
            [DllImport("coredll.dll", EntryPoint = "#537")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int GetModuleFileName(
                [In, MarshalAs(UnmanagedType.SysInt)]IntPtr hModule,
                [In, MarshalAs(UnmanagedType.SysInt)]IntPtr lpFileName,
                [In, MarshalAs(UnmanagedType.I4)]int nSize);

            /// <summary>
            /// Retrieves a module handle for the specified module. The module must have been loaded by the calling
            /// process.
            /// </summary>
            /// <param name="moduleName">Null to retrieve the module.</param>
            /// <returns>If the function succeeds, the module path otherwise 0.</returns>
            [DllImport("coredll.dll", EntryPoint = "#1177")]
            [return: MarshalAs(UnmanagedType.SysInt)]
            public static extern IntPtr GetModuleHandle(string moduleName);

            /// <summary>
            /// Private so that only the static members are used.
            /// </summary>
            private SafeNativeMethods()
            {
            }

            /// <summary>
            /// Creates a GUID, a unique 128-bit integer used for CLSIDs and interface identifiers
            /// </summary>
            /// <param name="pGuid">Pointer to a buffer that receives the GUID.</param>
            /// <returns><see cref="IntPtr"/> indicating the outcome of the function.</returns>
            [DllImport("ole32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.SysInt)]
            public static extern IntPtr CoCreateGuid(out Guid pGuid);

            #region Registry Bindings

            /// <summary>
            /// Opens the specified registry key.
            /// </summary>
            /// <param name="hKey">
            /// Handle to an open registry key. The hKey parameter can be a predefined handle REG_HANDLE_LOCAL_MACHINE (&H80000000) 
            /// or REG_HANDLE_CURRENT_USER (&H80000001).
            /// </param>
            /// <param name="lpSubKey">
            /// Pointer to a null-terminated string containing the name of the subkey to open. The predefined root keys in Windows Mobile 
            /// are:
            /// 
            /// HKEY_LOCAL_MACHINE - The configuration for the local machine. 
            /// HKEY_CURRENT_USER - The user profile for the current user. 
            /// HKEY_CLASSES_ROOT - The object store. This value is shown for informative purposes only, because applications should write to HKLM and HKCU instead. 
            /// Note: Applications should use the handle REG_HANDLE_LOCAL_MACHINE (0x80000000) to represent HKEY_LOCAL_MACHINE and
            /// REG_HANDLE_CURRENT_USER (0x80000001) to represent HKEY_CURRENT_USER when calling the RegOpenKeyEx function.
            /// </param>
            /// <param name="ulOptions">
            /// Reserved; must be zero.
            /// </param>
            /// <param name="samDesired">
            /// A mask that specifies the desired access rights to the key. Currently this parameter is ignored, so pass 0 when 
            /// calling the method.
            /// </param>
            /// <param name="phkResult">
            /// Pointer to a variable that receives a handle to the opened key.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code.
            /// 
            /// When the native method is done using phkResult, it should be closed using RegCloseKey.
            ///
            /// Note that in Windows Mobile, unlike desktop versions of Windows, no access checks are made. 
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegOpenKeyEx(
                IntPtr hKey,
                string lpSubKey,
                int ulOptions,
                int samDesired,
                ref IntPtr phkResult);            
           
            /// <summary>
            /// This function releases a handle for an open key.
            /// </summary>
            /// <param name="hKey">
            /// Handle for the open key.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code.
            /// </returns>
            [DllImport("coredll.dll")]
               [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegCloseKey(
                IntPtr hKey);

            /// <summary>
            /// This function deletes a subkey.
            /// </summary>
            /// <param name="hKey">
            /// A key. This key must already be open.
            ///
            /// The predefined root keys in Windows Mobile are:
            /// HKEY_LOCAL_MACHINE - The configuration for the local machine. 
            /// HKEY_CURRENT_USER - The user profile for the current user. 
            /// HKEY_CLASSES_ROOT - The object store. This value is shown for informative purposes only, because applications should 
            /// write to HKLM and HKCU instead.
            ///
            /// Note: Because the managed versions accept a string type for hKey, two enumerations exist to represent 
            /// HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER: LocalMachine and HKEY_CURRENT_USER, respectively.
            /// </param>
            /// <param name="lpSubKey">
            /// A null terminated string, this string represents a subkey of <paramref name="hKey"/> that will be deleted 
            /// (recursively).
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code.
            ///
            /// Note that in all versions of Windows Mobile, the efforts are "best effort", thus an error condition should
            /// not be treated as a fatal error.
            /// </returns>
            /// <remarks>
            /// If subkey has subkeys, the function returns success. It deletes the entire subkey and all of its subkeys recursively,
            /// in a best effort attempt.
            /// </remarks>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegDeleteKey(
                IntPtr hKey,
                string lpSubKey);

            /// <summary>
            /// This function removes a named value from the specified registry key. 
            /// </summary>
            /// <param name="hKey">
            /// Handle to an open registry key. The hKey parameter can be a predefined handle REG_HANDLE_LOCAL_MACHINE (&H80000000) 
            /// or REG_HANDLE_CURRENT_USER (&H80000001).
            /// </param>
            /// <param name="lpValueName">
            /// A null-terminated string that names the value to remove. If this parameter is NULL or an empty string, the name value 
            /// for the key is removed.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code. Returns ERROR_FILE_NOT_FOUND if the 
            /// key does not have the named value. 
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)] 
            public static extern int RegDeleteValue(
                IntPtr hKey,
                string lpValueName);               

            /// <summary>
            /// This function creates the specified key. If the key already exists in the registry, the function opens it.
            /// </summary>
            /// <param name="hKey">
            /// Handle to an open registry key. The hKey parameter can be a predefined handle REG_HANDLE_LOCAL_MACHINE (&H80000000) 
            /// or REG_HANDLE_CURRENT_USER (&H80000001).
            /// </param>
            /// <param name="lpSubKey">
            /// Pointer to a null-terminated string containing the name of a subkey that this function opens or creates. The predefined 
            /// root keys in Windows Mobile are:
            /// 
            /// HKEY_LOCAL_MACHINE - The configuration for the local machine. 
            /// HKEY_CURRENT_USER - The user profile for the current user. 
            /// HKEY_CLASSES_ROOT - The object store. This value is shown for informative purposes only, because applications should write to HKLM and HKCU instead. 
            /// Note: Applications should use the handle REG_HANDLE_LOCAL_MACHINE (0x80000000) to represent HKEY_LOCAL_MACHINE and
            /// REG_HANDLE_CURRENT_USER (0x80000001) to represent HKEY_CURRENT_USER when calling the RegOpenKeyEx function.
            /// </param>
            /// <param name="reserved">
            /// Reserved; must be zero.
            /// </param>
            /// <param name="lpClass">
            /// Ignored by Windows Mobile, should be nullptr.
            /// </param>
            /// <param name="dwOptions">
            /// Ignored by Windows Mobile, should be 0.
            /// </param>
            /// <param name="samDesired">
            /// Ignored by Windows Mobile, however must be 0.
            /// </param>
            /// <param name="lpSecurityAttributes">
            /// Ignored by Windows Mobile, however must be NULL.
            /// </param>
            /// <param name="phkResult">
            /// Pointer to a variable that receives a handle to the opened or created key. If the key is not one of the predefined
            /// registry keys, call the RegCloseKey function after you have finished using the handle.
            /// </param>
            /// <param name="lpdwDisposition">
            /// Pointer to a variable that receives one of the following disposition values:
            /// Ignored in Windows Mobile, however an object is required.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code. 
            /// </returns>  
            /// <remarks>
            /// phkResult must be closed using RegCloseKey or memory will be leaked.
            ///
            /// hKey persists after program has terminated, however phkResult will not.
            ///
            /// In Windows Mobile, lpSecurityAttributes and samDesired are ignored entirely. The menas by which this function performs
            /// is: it searches for lpSubKey in hKey, if it exists, return this key, otherwise create lpSubKey in hKey and return it.
            /// </remarks>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegCreateKeyEx(
                IntPtr hKey, 
                string lpSubKey, 
                int reserved, 
                string lpClass, 
                int dwOptions, 
                int samDesired, 
                IntPtr lpSecurityAttributes, 
                ref IntPtr phkResult, 
                ref IntPtr lpdwDisposition);

            /// <summary>
            /// This function stores data in the value field of an open registry key.
            /// </summary>
            /// <param name="hKey">
            /// Handle to an open registry key. The hKey parameter can be a predefined handle REG_HANDLE_LOCAL_MACHINE (&H80000000) 
            /// or REG_HANDLE_CURRENT_USER (&H80000001).
            /// </param>
            /// <param name="lpValueName">
            /// Pointer to a null-terminated string containing the name of the value to set. If the application specifies a key that 
            /// does not already exist, RegSetValueEx adds it to the registry. 
            /// </param>
            /// <param name="reserved">
            /// Reserved; must be zero. 
            /// </param>
            /// <param name="dwType">
            /// Specifies a flag that indicates the type of data. The following types are supported:
            /// 
            /// 0 - No type 
            ///    
            /// 1 - Null-terminated Unicode string. This data type is commonly used in string resources that are exposed to external systems 
            ///     and is supported in Windows Mobile-based devices.
            ///       
            /// 2 - Null-terminated Unicode string that contains unexpanded references to environment variables, such as %PATH%, that require 
            ///     expansion. On Windows CE-based devices, the application must expand references to environment variables.
            ///    
            /// 3 - Binary data in any form.
            ///    
            /// 4 - 32-bit number, stored in little-endian form.
            /// </param>
            /// <param name="lpData">
            /// Pointer to the buffer that contains the data to be stored with the specified value name. 
            /// </param>
            /// <param name="dbData">
            /// Size, in bytes, of the information pointed to by lpData is stored in this location.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code. 
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegSetValueEx(
                IntPtr hKey,
                string lpValueName,
                [System.Runtime.InteropServices.In, 
                 System.Runtime.InteropServices.MarshalAs(UnmanagedType.I4)]int reserved,
                [System.Runtime.InteropServices.In, 
                 System.Runtime.InteropServices.MarshalAs(UnmanagedType.I4)]int dwType,
                [System.Runtime.InteropServices.In, 
                 System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 5)]byte[] lpData,
                [System.Runtime.InteropServices.In,
                 System.Runtime.InteropServices.MarshalAs(UnmanagedType.I4)]int dbData);

            /// <summary>
            /// This function retrieves the type and data for a specified value name associated with an open registry key.
            /// </summary>
            /// <param name="hKey">
            /// Registry key. All versions of Windows Mobile have four base predefined handle keys that may never change:
            /// REG_HANDLE_CLASSES_ROOT (&H80000000), REG_HANDLE_LOCAL_MACHINE (&H80000001), REG_HANDLE_USERS (&H80000003), and 
            /// REG_HANDLE_CURRENT_USER (&H80000004). 
            /// 
            /// Note: Applications should use the handle REG_HANDLE_LOCAL_MACHINE (0x80000001) to represent HKEY_LOCAL_MACHINE and
            ///       REG_HANDLE_CURRENT_USER (0x80000004) to represent HKEY_CURRENT_USER when calling the RegOpenKeyEx function.
            /// </param>
            /// <param name="lpValueName">
            /// String containing the name of the value to query. 
            /// </param>
            /// <param name="reserved">
            /// Reserved; must be null. Not referenced by Windows Mobile.
            /// </param>
            /// <param name="dwType">
            /// An optional pointer to a variable that receives a code indicating the type of data stored in the specified value.
            /// </param>
            /// <param name="lpData">
            /// An optional buffer that receives the value's data. This parameter can be nullptr if the data is not required.
            /// </param>
            /// <param name="lpcbData">
            /// An optional pointer to a variable that specifies the size of the buffer pointed to by the lpData parameter, in bytes. 
            /// When the function returns, the variable receives the number of bytes stored in the buffer.
            /// </param>
            /// <returns>
            /// Returns ERROR_SUCCESS if successful. Otherwise, the function returns an error code. 
            /// </returns>
            [DllImport("coredll.dll")]
            [return: MarshalAs(UnmanagedType.I4)]
            public static extern int RegQueryValueEx(
                IntPtr hKey,
                string lpValueName,
                int reserved,
                ref int dwType,
                byte[] lpData,
                ref int lpcbData);               

            #endregion
        }

        #endregion
    }
}
