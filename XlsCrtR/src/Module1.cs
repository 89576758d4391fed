/*
 * Forwards spreadsheet, printing, clipboard, crypto, file and C runtime work from managed code to
 * native routines, and carries the startup and shutdown bookkeeping those native parts need inside
 * an application domain. The static state fields, the GCHandle helpers and InvokeNativeModule,
 * OnProcessExit and ReleaseLanguageSupport share activeDomainCount, so native shutdown runs only
 * when the last registered user leaves. Most methods taking a CExcelCtrl pointer forward their
 * arguments unchanged to an XP_ routine keyed by a workbook id, while the XL_ routines act on the
 * single module-wide id ezfcb and return -3 while it is zero. The remaining code is self-contained
 * arithmetic: paper sizes, fractions, column-width and row-height snapping, colour packing, border
 * codes and the adjustment of cell references when rows or columns are removed or moved. Object
 * teardown follows one pattern: a Destroy call, then operator delete only when bit 0 of the flag
 * is set.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

unsafe internal partial class Module1
{
    /// <summary>
    /// Progress state that ResetCurrentState puts back to Uninitialized; FixedAddressValueType
    /// keeps this static at one address for its whole lifetime, so native code can hold a pointer
    /// to it.
    /// </summary>
    [FixedAddressValueType]
    internal static Support.Progress.State CurrentState;

    /// <summary>
    /// Cleared by ClearFieldGu; kept at a fixed address like the other startup fields.
    /// </summary>
    [FixedAddressValueType]
    internal static bool IsInitialized;

    /// <summary>
    /// Reset to Uninitialized by ResetPendingState.
    /// </summary>
    [FixedAddressValueType]
    internal static Support.Progress.State PendingState;

    /// <summary>
    /// Reset to Uninitialized by ResetSavedState.
    /// </summary>
    [FixedAddressValueType]
    internal static Support.Progress.State SavedState;

    /// <summary>
    /// One-shot guard for OnProcessExit: Interlocked.Exchange sets it to 1 and only the caller that
    /// saw 0 goes on, so exit work runs at most once until ClearFieldHd sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitGuard;

    /// <summary>
    /// Gate for OnProcessExit, which does nothing while this is 0; ClearFieldHf returns it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitPending;

    /// <summary>
    /// Reset to Uninitialized by ResetResetState.
    /// </summary>
    [FixedAddressValueType]
    internal static Support.Progress.State resetState;

    /// <summary>
    /// Capacity in entries of the app-domain exit list; _initatexit_app_domain sets it to 32,
    /// matching its 256-byte block of 8-byte entries.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list, stored in _encode_pointer form, so it has to be decoded
    /// before it is dereferenced.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// End of the used part of the app-domain exit list; set equal to the start on init, which
    /// marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Counts init calls of both atexit initialisers; reset to 0 only when the lock object is first
    /// created.
    /// </summary>
    [FixedAddressValueType]
    internal static int atexitDepth;

    /// <summary>
    /// Set to null when the atexit lock is first created by either initialiser.
    /// </summary>
    [FixedAddressValueType]
    internal static void* atexitCookie;

    /// <summary>
    /// Encodes a pointer so that it must go back through _decode_pointer before it can be used;
    /// both atexit initialisers store their list pointers this way.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_encode_pointer", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encode_pointer(void* p0);

    /// <summary>
    /// Counterpart of _encode_pointer that turns a stored value back into the usable pointer.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_decode_pointer", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _decode_pointer(void* p0);

    /// <summary>
    /// Returns the encoded form of null, for comparing against stored encoded pointers.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encoded_null();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _amsg_exit(int p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// Never returns normally: wraps the message and the causing exception in an
    /// InvalidOperationException and throws it; InvokeNativeModule relies on this to end its catch
    /// blocks.
    /// </summary>
    public static void ReportFailure(string p0, Exception p1) { throw new InvalidOperationException(p0, p1); }

    /// <summary>
    /// Throws an InvalidOperationException carrying only the message.
    /// </summary>
    public static void ReportMessage(string p0) { throw new InvalidOperationException(p0); }

    public static void ResetErrorState() {  }

    /// <summary>
    /// Keeps the first failure's message (null when p0 is null) and makes the second failure the
    /// inner exception; like the other Report methods it always throws.
    /// </summary>
    public static void ReportNestedFailure(Exception p0, Exception p1) { throw new InvalidOperationException(p0 != null ? p0.Message : null, p1); }

    /// <summary>
    /// Subscribes the handler to the current AppDomain's DomainUnload event, so it runs when that
    /// domain unloads.
    /// </summary>
    public static void RegisterExitHandler(EventHandler p0) { AppDomain.CurrentDomain.DomainUnload += p0; }

    /// <summary>
    /// C runtime cleanup that runs exit-time processing without ending the process; RunNativeExit
    /// calls it only when nativeStartupOwned is set.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _cexit();

    [DllImport("MSVCR80.dll", EntryPoint = "?terminate@@YAXXZ", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void terminate();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// wcstok keeps its position internally between calls: the first call passes the string, later
    /// calls pass null to continue on the same one.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* wcstok(char* p0, char* p1);

    /// <summary>
    /// Upper-cases the wide string in place and returns the pointer it was given.
    /// </summary>
    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* CharUpperW(char* p0);

    /// <summary>
    /// _wtoi bound under a descriptive name; it yields 0 when the text starts with no digits.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_wtoi", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WideToInt(char* p0);

    /// <summary>
    /// wcsstr bound under a descriptive name: returns a pointer to the first occurrence of p1
    /// inside p0, or null when there is none; WideSubstring forwards to it.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "wcsstr", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* WideFindString(char* p0, char* p1);

    /// <summary>
    /// Writes formatted wide text into p0 from the format p1 and the argument list p2; no
    /// destination size is passed, so the caller sizes the buffer.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _vswprintf(char* p0, char* p1, sbyte* p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern sbyte* lstrcpyA(sbyte* p0, sbyte* p1);

    /// <summary>
    /// C runtime malloc bound under a descriptive name; returns null when it cannot allocate.
    /// AllocateCopyArea and ConvertAnsiToWide take their memory from it.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "malloc", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* AllocateMemory(ulong p0);

    /// <summary>
    /// Global operator delete, used by the Free* and Delete* helpers to release an object's memory
    /// after its Destroy call when bit 0 of their flag is set.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "??3@YAXPEAX@Z", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void delete(void* p0);

    /// <summary>
    /// The leading @ lets the C# keyword serve as the method name for global operator new.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "??2@YAPEAX_K@Z", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* @new(ulong p0);

    /// <summary>
    /// wcscpy bound under a descriptive name; it copies up to and including the terminator with no
    /// size check, so the destination must hold the whole source.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "wcscpy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* CopyWideString(char* p0, char* p1);

    /// <summary>
    /// Counts characters up to the terminator without counting it; the wide WriteRecord overload
    /// adds 1 for the terminator before doubling to bytes.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern ulong wcslen(char* p0);

    /// <summary>
    /// C runtime free; FreeUnmanaged further down binds the same export, so memory from either name
    /// can be released by the other.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void FreeBlock(void* p0);

    /// <summary>
    /// Releases the OS resources of a critical section; DeleteComCriticalSection passes the ATL
    /// wrapper's memory straight to it.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// Returns the BSTR length in bytes rather than characters, which lets ComBstrToBstr copy the
    /// exact byte count.
    /// </summary>
    [DllImport("oleaut32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint SysStringByteLen(char* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Allocates a BSTR of exactly p1 bytes copied from p0; ComBstrToBstr uses it to duplicate an
    /// existing BSTR byte for byte.
    /// </summary>
    [DllImport("oleaut32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* SysAllocStringByteLen(sbyte* p0, uint p1);

    /// <summary>
    /// Releases a BSTR; FreeComBstr hands it the pointer stored in a ComBstr.
    /// </summary>
    [DllImport("oleaut32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void SysFreeString(char* p0);

    /// <summary>
    /// Allocates a BSTR copy of a null-terminated wide string; CreateComBstr treats a null result
    /// as an allocation failure.
    /// </summary>
    [DllImport("oleaut32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* SysAllocString(char* p0);

    /// <summary>
    /// Character classification and case imports take and return UTF-16 units as ushort.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern ushort towupper(ushort p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int iswalpha(ushort p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ReleaseDC(HWND__* p0, HDC__* p1);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HFONT__* CreateFontIndirectA(tagLOGFONTA* p0);

    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HDC__* GetDC(HWND__* p0);

    /// <summary>
    /// Queries one capability p2 of the printer device named p0 on port p1; p3 receives the result
    /// array and p4 can supply device settings.
    /// </summary>
    [DllImport("winspool.drv", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DeviceCapabilitiesA(sbyte* p0, sbyte* p1, ushort p2, sbyte* p3, _devicemodeA* p4);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int GlobalUnlock(void* p0);

    /// <summary>
    /// GlobalLock turns a movable global memory handle into a pointer; every lock is balanced by
    /// GlobalUnlock before the handle is freed or handed over.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* GlobalLock(void* p0);

    /// <summary>
    /// Allocates global memory with the flags in p0 and size p1; the handle is released with
    /// GlobalFree unless ownership passes elsewhere, such as to SetClipboardData.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* GlobalAlloc(uint p0, ulong p1);

    [DllImport("winspool.drv", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ClosePrinter(void* p0);

    /// <summary>
    /// Reads or changes printer settings for the printer handle p1 obtained from OpenPrinterA; p5
    /// selects input and output modes.
    /// </summary>
    [DllImport("winspool.drv", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DocumentPropertiesA(HWND__* p0, void* p1, sbyte* p2, _devicemodeA* p3, _devicemodeA* p4, uint p5);

    /// <summary>
    /// Opens the named printer and writes its handle through p1; ClosePrinter releases it.
    /// </summary>
    [DllImport("winspool.drv", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int OpenPrinterA(sbyte* p0, void** p1, _PRINTER_DEFAULTSA* p2);

    /// <summary>
    /// Draws the enhanced metafile p1 into the device context p0, scaled to the rectangle p2.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int PlayEnhMetaFile(HDC__* p0, HENHMETAFILE__* p1, tagRECT* p2);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ExtSelectClipRgn(HDC__* p0, HRGN__* p1, int p2);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HRGN__* CreateRectRgnIndirect(tagRECT* p0);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int SetViewportOrgEx(HDC__* p0, int p1, int p2, tagPOINT* p3);

    /// <summary>
    /// Builds an enhanced metafile handle from p0 bytes at p1; DeleteEnhMetaFile releases it.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HENHMETAFILE__* SetEnhMetaFileBits(uint p0, byte* p1);

    /// <summary>
    /// With a null buffer this returns the size needed, so a caller can size the buffer first and
    /// call again to fill it.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetEnhMetaFileBits(HENHMETAFILE__* p0, uint p1, byte* p2);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetEnhMetaFileHeader(HENHMETAFILE__* p0, uint p1, tagENHMETAHEADER* p2);

    /// <summary>
    /// Creates an OLE data cache object and returns the requested interface through p3.
    /// </summary>
    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CreateDataCache(IUnknown* p0, _GUID* p1, _GUID* p2, void** p3);

    /// <summary>
    /// Clipboard calls follow a fixed order: OpenClipboard, EmptyClipboard, SetClipboardData, then
    /// CloseClipboard; after a successful SetClipboardData the system owns the passed memory
    /// handle.
    /// </summary>
    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CloseClipboard();

    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* SetClipboardData(uint p0, void* p1);

    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int EmptyClipboard();

    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int OpenClipboard(HWND__* p0);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HENHMETAFILE__* CloseEnhMetaFile(HDC__* p0);

    /// <summary>
    /// Starts recording an enhanced metafile into the returned device context; CloseEnhMetaFile
    /// ends recording and returns the metafile handle.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HDC__* CreateEnhMetaFileA(HDC__* p0, sbyte* p1, tagRECT* p2, sbyte* p3);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int GetTextExtentPoint32W(HDC__* p0, char* p1, int p2, tagSIZE* p3);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DeleteObject(void* p0);

    /// <summary>
    /// Measures the pixel width and height of p2 ANSI characters from p1 in the font selected into
    /// p0.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int GetTextExtentPoint32A(HDC__* p0, sbyte* p1, int p2, tagSIZE* p3);

    /// <summary>
    /// Selects p1 into the context and returns the previously selected object, which goes back in
    /// before the new one is deleted with DeleteObject.
    /// </summary>
    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* SelectObject(HDC__* p0, void* p1);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern HFONT__* CreateFontIndirectW(tagLOGFONTW* p0);

    /// <summary>
    /// Computes p0 * p1 / p2 with a 64-bit intermediate and rounding; it returns -1 when p2 is zero
    /// or the result does not fit in 32 bits.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int MulDiv(int p0, int p1, int p2);

    /// <summary>
    /// memcpy bound under a descriptive name; source and destination must not overlap, and memmove
    /// or memmove_s is used when they might.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* CopyMemory(void* p0, void* p1, ulong p2);

    [DllImport("MSVCR80.dll", EntryPoint = "wcscmp", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CompareWideStrings(char* p0, char* p1);

    /// <summary>
    /// Converts UTF-16 text to a multibyte code page; passing 0 for p5 returns the byte count
    /// needed instead of converting.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DeleteEnhMetaFile(HENHMETAFILE__* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxDetectRethrow(void* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetCurrentProcessId();

    /// <summary>
    /// Fills p2 bytes at p0 with the low byte of p1.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* memset(void* p0, int p1, ulong p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void GetLocalTime(_SYSTEMTIME* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int memcmp(void* p0, void* p1, ulong p2);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* wcscat(char* p0, char* p1);

    /// <summary>
    /// _wcsicmp bound under a descriptive name: compares wide strings ignoring case and returns
    /// negative, zero or positive.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_wcsicmp", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CompareWideIgnoreCase(char* p0, char* p1);

    [DllImport("MSVCR80.dll", EntryPoint = "_wtol", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WideToLong(char* p0);

    [DllImport("MSVCR80.dll", EntryPoint = "atol", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int AnsiToLong(sbyte* p0);

    [DllImport("MSVCR80.dll", EntryPoint = "atof", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern double AnsiToDouble(sbyte* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int lstrlenA(sbyte* p0);

    /// <summary>
    /// _gcvt bound under a descriptive name: writes p0 as text with p1 significant digits into the
    /// buffer p2 and returns p2.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_gcvt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern sbyte* FormatDoubleString(double p0, int p1, sbyte* p2);

    /// <summary>
    /// labs bound under a descriptive name; the int overload of abs goes through it.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "labs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int AbsLong(int p0);

    /// <summary>
    /// modf bound under a descriptive name: returns the fractional part of p0 and stores the
    /// integer part through p1, both with p0's sign.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "modf", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern double SplitDouble(double p0, double* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern double floor(double p0);

    [DllImport("MSVCR80.dll", EntryPoint = "fabs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern double AbsDouble(double p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern sbyte* strcpy(sbyte* p0, sbyte* p1);

    /// <summary>
    /// rand bound under a descriptive name; srand sets its seed, and without a seed the sequence
    /// repeats on every run.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "rand", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int RandomNumber();

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void srand(uint p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern ulong strlen(sbyte* p0);

    /// <summary>
    /// Crypto handles are passed as ulong; p5 holds the data length on entry and the encrypted
    /// length on return, and p6 is the buffer's capacity.
    /// </summary>
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptEncrypt(ulong p0, ulong p1, int p2, uint p3, byte* p4, uint* p5, uint p6);

    /// <summary>
    /// Decrypts p4 in place; p5 is the input length on entry and the plaintext length on return.
    /// </summary>
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptDecrypt(ulong p0, ulong p1, int p2, uint p3, byte* p4, uint* p5);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptGetKeyParam(ulong p0, uint p1, byte* p2, uint* p3, uint p4);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptSetKeyParam(ulong p0, uint p1, byte* p2, uint p3);

    /// <summary>
    /// Derives a session key from the hash p2 using algorithm p1 and writes the key handle through
    /// p4; CryptDestroyKey releases it.
    /// </summary>
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptDeriveKey(ulong p0, uint p1, ulong p2, uint p3, ulong* p4);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetLastError();

    /// <summary>
    /// Acquires a provider handle through p0; it is paired with CryptReleaseContext once the keys
    /// and hashes made from it are destroyed.
    /// </summary>
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptAcquireContextA(ulong* p0, sbyte* p1, sbyte* p2, uint p3, uint p4);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptGetHashParam(ulong p0, uint p1, byte* p2, uint* p3, uint p4);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptHashData(ulong p0, byte* p1, uint p2, uint p3);

    /// <summary>
    /// Creates a hash object through p4 on provider p0; data is added with CryptHashData, read back
    /// with CryptGetHashParam and released with CryptDestroyHash.
    /// </summary>
    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptCreateHash(ulong p0, uint p1, ulong p2, uint p3, ulong* p4);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptReleaseContext(ulong p0, uint p1);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptDestroyKey(ulong p0);

    [DllImport("advapi32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CryptDestroyHash(ulong p0);

    /// <summary>
    /// Returns the current time as 64-bit seconds and also stores it through p0 when p0 is not
    /// null.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern long _time64(long* p0);

    /// <summary>
    /// Writes the class identifier p1 into the storage p0.
    /// </summary>
    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WriteClassStg(IStorage* p0, _GUID* p1);

    /// <summary>
    /// Parses a class identifier string into the GUID at p1 and returns an HRESULT.
    /// </summary>
    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CLSIDFromString(char* p0, _GUID* p1);

    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void CoTaskMemFree(void* p0);

    /// <summary>
    /// Opens an existing compound file by name with mode flags p2 and returns the root storage
    /// through p5.
    /// </summary>
    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int StgOpenStorage(char* p0, IStorage* p1, uint p2, char** p3, uint p4, IStorage** p5);

    /// <summary>
    /// Binds the same C runtime free as FreeBlock under a second name.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "free", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void FreeUnmanaged(void* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int SetFileAttributesW(char* p0, uint p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int SetFileAttributesA(sbyte* p0, uint p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DeleteFileW(char* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DeleteFileA(sbyte* p0);

    /// <summary>
    /// Compares at most p2 bytes of two ANSI strings ignoring case.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _strnicmp(sbyte* p0, sbyte* p1, ulong p2);

    /// <summary>
    /// _ismbbtrail and _ismbblead test one byte against the current multibyte code page, for
    /// walking double-byte text without splitting a character.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _ismbbtrail(uint p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _ismbblead(uint p0);

    /// <summary>
    /// Returns the colour of the system element numbered p0; ResolveColor reads two such elements.
    /// </summary>
    [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetSysColor(int p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* GlobalFree(void* p0);

    /// <summary>
    /// Converts multibyte text to UTF-16; with p3 set to -1 the terminator is converted too, and a
    /// null p4 with p5 at 0 returns the number of characters needed.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    /// <summary>
    /// Shows the printer dialog described by the structure and fills it in with the user's choice.
    /// </summary>
    [DllImport("comdlg32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int PrintDlgA(tagPDA* p0);

    /// <summary>
    /// wcsncpy bound under a descriptive name: copies at most p2 characters and leaves no
    /// terminator when the source is that long or longer.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "wcsncpy", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern char* CopyWideN(char* p0, char* p1, ulong p2);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _memicmp(void* p0, void* p1, ulong p2);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int fclose(_iobuf* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// Opens a file by wide name with a wide mode string; fclose releases the returned stream.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern _iobuf* _wfopen(char* p0, char* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _wrename(char* p0, char* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int rename(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _wremove(char* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int @remove(sbyte* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _stricmp(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _strcmpi(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _wunlink(char* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _unlink(sbyte* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CopyFileW(char* p0, char* p1, int p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CopyFileA(sbyte* p0, sbyte* p1, int p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetTempFileNameW(char* p0, char* p1, uint p2, char* p3);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetTempPathW(uint p0, char* p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int GetVersionExA(_OSVERSIONINFOA* p0);

    /// <summary>
    /// Writes p2 bytes and reports the count written through p3; p4 is only for overlapped handles.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

    /// <summary>
    /// Moves the file pointer; p2, when not null, carries the high 32 bits of the distance in and
    /// of the new position out.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint SetFilePointer(void* p0, int p1, int* p2, uint p3);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CloseHandle(void* p0);

    /// <summary>
    /// Opens or creates a file by wide name; on failure it returns the invalid-handle value rather
    /// than null, and a valid handle is released with CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void SetLastError(uint p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetTickCount();

    /// <summary>
    /// Returns the low 32 bits of the file size and writes the high 32 bits through p1 when p1 is
    /// not null.
    /// </summary>
    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetFileSize(void* p0, uint* p1);

    /// <summary>
    /// Allocates p0 elements of p1 bytes each, zero-filled.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* calloc(ulong p0, ulong p1);

    /// <summary>
    /// Bounds-checked memmove that returns an error code instead of overrunning; CopyMemorySafe
    /// passes that code to CheckMemoryResult.
    /// </summary>
    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int memmove_s(void* p0, ulong p1, void* p2, ulong p3);

    /// <summary>
    /// Creates a compound file by wide name with mode p1 and returns the root storage through p3.
    /// </summary>
    [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int StgCreateDocfile(char* p0, uint p1, uint p2, IStorage** p3);

    [DllImport("MSVCR80.dll", EntryPoint = "_wtof", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern double WideToDouble(char* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _free_locale(localeinfo_struct* p0);

    /// <summary>
    /// Case-insensitive wide comparison under the locale p2 created by _create_locale and released
    /// by _free_locale.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "_wcsicmp_l", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CompareWideLocale(char* p0, char* p1, localeinfo_struct* p2);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern localeinfo_struct* _create_locale(int p0, sbyte* p1);

    [DllImport("MSVCR80.dll", EntryPoint = "strcmp", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int CompareAnsi(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern sbyte* strcat(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", EntryPoint = "atoi", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int AnsiToInt(sbyte* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _ismbslead(byte* p0, byte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetTempFileNameA(sbyte* p0, sbyte* p1, uint p2, sbyte* p3);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint GetTempPathA(uint p0, sbyte* p1);

    /// <summary>
    /// The zlib imports declare neither SetLastError nor the Unmanaged MethodImpl, so
    /// Marshal.GetLastWin32Error is not updated after them.
    /// </summary>
    [DllImport("zlib1.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int gzread(void* p0, void* p1, uint p2);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("zlib1.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int gzclose(void* p0);

    [DllImport("zlib1.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int gzwrite(void* p0, void* p1, uint p2);

    /// <summary>
    /// Opens a gzip stream by ANSI path and mode string; gzread and gzwrite use the returned handle
    /// and gzclose releases it.
    /// </summary>
    [DllImport("zlib1.dll", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* gzopen(sbyte* p0, sbyte* p1);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int fgetpos(_iobuf* p0, long* p1);

    /// <summary>
    /// fseek bound under a descriptive name: moves the stream p0 by p1 bytes from the origin p2 and
    /// returns 0 on success.
    /// </summary>
    [DllImport("MSVCR80.dll", EntryPoint = "fseek", CallingConvention = CallingConvention.Cdecl, ExactSpelling = false, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int SeekFile(_iobuf* p0, int p1, int p2);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupPending()
    {
        // False only when the vcclrit reason is still uint.MaxValue and the dllmain reason is 0 or
        // 1; any other combination reports startup as pending.
        return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1 && __native_dllmain_reason != 0);
    }

    /// <summary>
    /// Ignores the cookie and returns 0.
    /// </summary>
    internal unsafe static int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ShouldRunNativeShutdown()
    {
        // True when the default domain is ready but not yet initialised, or when native code is
        // ready, not initialised and its startup state is still uninitialised.
        return (IsDefaultDomainReady() && !defaultDomainInitialized) || (IsNativeReady() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    internal static void ClearFieldHf()
    {
        // Reopens the exit gate by setting exitPending to 0; the reset methods below each put one
        // shared field back to its start value.
        exitPending = 0;
    }

    internal static void ClearFieldHd()
    {
        exitGuard = 0;
    }

    internal static void ClearFieldGu()
    {
        IsInitialized = false;
    }

    internal static void ResetCurrentState()
    {
        // Returns CurrentState to Uninitialized so a later startup sees a fresh state.
        CurrentState = Support.Progress.State.Uninitialized;
    }

    internal static void ResetSavedState()
    {
        SavedState = Support.Progress.State.Uninitialized;
    }

    internal static void ResetResetState()
    {
        resetState = Support.Progress.State.Uninitialized;
    }

    internal static void ResetPendingState()
    {
        PendingState = Support.Progress.State.Uninitialized;
    }

    internal static void RunAppExitCallback()
    {
        // Runs the app-domain exit callback directly, with no counting or shutdown decision;
        // ReleaseLanguageSupport calls this before deciding on shutdown.
        _app_exit_callback();
    }

    internal unsafe static int RunNativeExit(void* cookie)
    {
        // Runs the exit callback first, while the initialised flags still say native code is live,
        // and clears them afterwards.
        _exit_callback();
        defaultDomainInitialized = false;
        // Only the party that owns native startup runs C runtime cleanup and resets the startup
        // state, so a non-owner leaves the runtime running.
        if (nativeStartupOwned)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeStartupOwned = false;
        }
        nativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Constrained-region attributes mark this handler as not corrupting state and prepare it ahead
    /// of time, so it can run during shutdown without JIT work.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnProcessExit(object source, EventArgs arguments)
    {
        // Runs only while exitPending is set, and the Exchange lets just the first caller through,
        // so repeated exit notifications do nothing.
        if (exitPending != 0 && Interlocked.Exchange(ref exitGuard, 1) == 0)
        {
            // The decrement is taken before the callback, so this domain is counted out even if
            // the callback throws; native shutdown runs only when the count reaches zero.
            bool flag = Interlocked.Decrement(ref activeDomainCount) == 0;
            _app_exit_callback();
            if (flag)
            {
                ShutdownNative();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void ReleaseLanguageSupport(Support.LanguageSupport* a, Exception innerException)
    {
        // Undoes the activeDomainCount increment made by InvokeNativeModule: decrement, run the
        // app exit callback, and shut native code down when this was the last user.
        try
        {
            bool num = Interlocked.Decrement(ref activeDomainCount) == 0;
            RunAppExitCallback();
            if (num)
            {
                ShutdownNative();
            }
        }
        catch (Exception ex)
        {
            // A failure during cleanup is thrown on with the failure that led here, keeping that
            // failure's message and this one as the inner exception.
            ReportNestedFailure(innerException, ex);
        }
        catch
        {
            ReportNestedFailure(innerException, null);
        }
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void InvokeNativeModule(Support.LanguageSupport* a)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The failure message is stored in the handle before anything can fail, so the catch
            // blocks can read the same text back with GetManagedHandleTarget.
            SetManagedHandleTarget((MarkerBlock*)a, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and flag sit in the finally of an empty try inside a constrained
            // region, so a thread abort cannot land between counting this domain and recording
            // that it was counted.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref activeDomainCount);
                flag = true;
            }
            // Runs with activeDomainCount already raised, so any exception here takes the release
            // path in the catch blocks.
            InitializeLanguageSupport(a);
        }
        catch (Exception ex)
        {
            // Releases only when the increment happened; otherwise a failure before counting would
            // decrement a count this call never raised.
            if (flag)
            {
                ReleaseLanguageSupport(a, ex);
            }
            // ReportFailure throws, so the catch ends here with the stored message and the
            // original exception as the inner exception.
            ReportFailure(GetManagedHandleTarget((MarkerBlock*)a), ex);
        }
        catch
        {
            if (flag)
            {
                ReleaseLanguageSupport(a, null);
            }
            ReportFailure(GetManagedHandleTarget((MarkerBlock*)a), null);
        }
    }

    internal unsafe static void FreeManagedHandle(Support.LanguageSupport* a)
    {
        // The first 8 bytes of the structure hold a GCHandle's IntPtr value; it is rebuilt, freed,
        // and the slot zeroed so the stale handle value does not stay behind.
        IntPtr intPtr = new IntPtr(*(long*)a);
        GCHandle val = (GCHandle)intPtr;
        val.Free();
        *(long*)a = 0L;
    }

    [DebuggerStepThrough]
    internal unsafe static MarkerBlock* SetManagedHandleTarget(MarkerBlock* a, string t)
    {
        // Reads the GCHandle stored in the first 8 bytes of the block and points it at the string
        // t; the block itself is returned for chaining.
        IntPtr intPtr = new IntPtr(*(long*)a);
        GCHandle val = (GCHandle)intPtr;
        val.Target = t;
        return a;
    }

    internal unsafe static string GetManagedHandleTarget(MarkerBlock* a)
    {
        // Reads the target of the GCHandle in the block's first 8 bytes as a string; it is null if
        // no target was set.
        IntPtr intPtr = new IntPtr(*(long*)a);
        GCHandle val = (GCHandle)intPtr;
        return (string)val.Target;
    }

    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        // The lock object is made on the first call only; later calls keep the existing lock and
        // depth count.
        if (GetAtexitLock() == null)
        {
            object obj = new object();
            atexitCookie = null;
            SetAtexitLock(obj);
            atexitDepth = 0;
        }
        // Counts every init call, including the first one that just set the depth to 0.
        atexitDepth++;
        if (GetAtexitLock() != null)
        {
            // 256 bytes hold 32 pointer-sized entries, which is why the list size is set to 32;
            // AllocHGlobal throws rather than returning null when memory runs out.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            // The start is kept in encoded form and the end is set equal to it, which marks an
            // empty list.
            atexitBegin = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            atexitEnd = atexitBegin;
            atexitListSize = 32uL;
            // Reports 1 only when a lock exists; with no lock the list is not allocated and 0
            // comes back.
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        if (GetAtexitLock() == null)
        {
            object obj = new object();
            atexitCookie = null;
            SetAtexitLock(obj);
            atexitDepth = 0;
        }
        atexitDepth++;
        if (GetAtexitLock() != null)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        // Returns 1 even when no lock exists and no list was allocated, unlike _initatexit_m.
        return 1;
    }

    internal unsafe static int GetCellName(CExcelCtrl* a, ulong dwID, int SheetNo, char* Name, tagRECT* pRect)
    {
        // The wrappers that take CExcelCtrl* a and forward to an XP_ routine don't read a; the
        // workbook is chosen only by dwID and the XP_ result comes back unchanged.
        return XP_GetCellNameW(dwID, SheetNo, Name, pRect);
    }

    internal unsafe static void* DeleteFileIo(CFileIO* a, uint b)
    {
        // Teardown pattern shared by the Free* and Delete* helpers: destroy the contents, then
        // release the memory only when bit 0 of b is set, and return the original pointer either
        // way.
        DestroyFileIo(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static void GetPaperDimensions(CExcelCtrl* a, int lPaperType, short* pPaperWidth, short* pPaperLength)
    {
        // Width and length pairs are looked up by paper type; several types share values (1, 2 and
        // 18; 3 and 17; 9 and 10; 14 and 41).
        switch (lPaperType)
        {
            case 1:
                *pPaperWidth = 2159;
                *pPaperLength = 2794;
                break;
            case 2:
                *pPaperWidth = 2159;
                *pPaperLength = 2794;
                break;
            case 3:
                *pPaperWidth = 2794;
                *pPaperLength = 4318;
                break;
            // Some entries, such as types 4, 35, 39 and 46, have a width greater than the length,
            // so callers can't assume the first value is the shorter side.
            case 4:
                *pPaperWidth = 4318;
                *pPaperLength = 2794;
                break;
            case 5:
                *pPaperWidth = 2159;
                *pPaperLength = 3556;
                break;
            case 6:
                *pPaperWidth = 1397;
                *pPaperLength = 2159;
                break;
            case 7:
                *pPaperWidth = 1841;
                *pPaperLength = 2667;
                break;
            case 8:
                *pPaperWidth = 2970;
                *pPaperLength = 4200;
                break;
            case 9:
                *pPaperWidth = 2100;
                *pPaperLength = 2970;
                break;
            case 10:
                *pPaperWidth = 2100;
                *pPaperLength = 2970;
                break;
            case 11:
                *pPaperWidth = 1480;
                *pPaperLength = 2100;
                break;
            case 12:
                *pPaperWidth = 2500;
                *pPaperLength = 3540;
                break;
            case 13:
                *pPaperWidth = 1820;
                *pPaperLength = 2570;
                break;
            case 14:
                *pPaperWidth = 2159;
                *pPaperLength = 3302;
                break;
            case 15:
                *pPaperWidth = 2150;
                *pPaperLength = 2750;
                break;
            case 16:
                *pPaperWidth = 2540;
                *pPaperLength = 3556;
                break;
            case 17:
                *pPaperWidth = 2794;
                *pPaperLength = 4318;
                break;
            case 18:
                *pPaperWidth = 2159;
                *pPaperLength = 2794;
                break;
            case 19:
                *pPaperWidth = 984;
                *pPaperLength = 2254;
                break;
            case 20:
                *pPaperWidth = 1047;
                *pPaperLength = 2413;
                break;
            case 21:
                *pPaperWidth = 1143;
                *pPaperLength = 2635;
                break;
            case 22:
                *pPaperWidth = 1206;
                *pPaperLength = 2794;
                break;
            case 23:
                *pPaperWidth = 1270;
                *pPaperLength = 2921;
                break;
            case 24:
                *pPaperWidth = 4318;
                *pPaperLength = 5588;
                break;
            case 25:
                *pPaperWidth = 5588;
                *pPaperLength = 8636;
                break;
            case 26:
                *pPaperWidth = 8636;
                *pPaperLength = 11176;
                break;
            case 27:
                *pPaperWidth = 1100;
                *pPaperLength = 2200;
                break;
            case 28:
                *pPaperWidth = 1620;
                *pPaperLength = 2290;
                break;
            case 29:
                *pPaperWidth = 3240;
                *pPaperLength = 4580;
                break;
            case 30:
                *pPaperWidth = 2290;
                *pPaperLength = 3240;
                break;
            case 31:
                *pPaperWidth = 1140;
                *pPaperLength = 1620;
                break;
            case 32:
                *pPaperWidth = 1140;
                *pPaperLength = 2290;
                break;
            case 33:
                *pPaperWidth = 2500;
                *pPaperLength = 3530;
                break;
            case 34:
                *pPaperWidth = 1760;
                *pPaperLength = 2500;
                break;
            case 35:
                *pPaperWidth = 1760;
                *pPaperLength = 1250;
                break;
            case 36:
                *pPaperWidth = 1100;
                *pPaperLength = 2300;
                break;
            case 37:
                *pPaperWidth = 984;
                *pPaperLength = 1905;
                break;
            case 38:
                *pPaperWidth = 921;
                *pPaperLength = 1651;
                break;
            case 39:
                *pPaperWidth = 3778;
                *pPaperLength = 2794;
                break;
            case 40:
                *pPaperWidth = 2159;
                *pPaperLength = 3048;
                break;
            case 41:
                *pPaperWidth = 2159;
                *pPaperLength = 3302;
                break;
            case 43:
                *pPaperWidth = 1000;
                *pPaperLength = 1480;
                break;
            case 45:
                *pPaperWidth = 2540;
                *pPaperLength = 2794;
                break;
            case 46:
                *pPaperWidth = 3810;
                *pPaperLength = 2794;
                break;
            // Types not listed, including 0, 42, 44 and anything above 46, get the same pair as
            // type 9.
            default:
                *pPaperWidth = 2100;
                *pPaperLength = 2970;
                break;
        }
    }

    internal unsafe static int RectanglesOverlap(CExcelCtrl* a, int sx1, int sy1, int ex1, int ey1, int sx2, int sy2, int ex2, int ey2)
    {
        // Edges are inclusive, so rectangles that only touch still count: (0,0,2,2) and (2,2,5,5)
        // give 1, while (0,0,1,1) and (2,2,5,5) give 0.
        return (sx1 <= ex2 && sx2 <= ex1 && sy1 <= ey2 && sy2 <= ey1) ? 1 : 0;
    }

    internal unsafe static char* WideSubstring(char* _Str, char* _SubStr)
    {
        // Forwards to the wcsstr import; a null result means the substring was not found.
        return WideFindString(_Str, _SubStr);
    }

    internal unsafe static ATL.CAtlException* SetAtlExceptionHResult(ATL.CAtlException* a, int hr)
    {
        *(int*)a = hr;
        return a;
    }

    internal unsafe static int DeleteComCriticalSection(ATL.CComCriticalSection* a)
    {
        // Returns 0 whatever the release does.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    [SpecialName]
    internal unsafe static ATL.ComBstr* CopyComBstr(ATL.ComBstr* a, ATL.ComBstr* src)
    {
        *(char**)a = ComBstrToBstr(src);
        if (!IsComBstrEmpty(src) && IsComBstrEmpty(a))
        {
            ThrowAtlException(-2147024882);
        }
        return a;
    }

    internal unsafe static char* ComBstrToBstr(ATL.ComBstr* a)
    {
        // Returns null for an empty source; otherwise copies the exact byte length reported by
        // SysStringByteLen, so contents after an embedded zero are copied too.
        return IsComBstrEmpty(a) ? null : SysAllocStringByteLen((sbyte*)*(char**)a, SysStringByteLen(*(char**)a));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsComBstrEmpty(ATL.ComBstr* a)
    {
        // Empty means the whole pointer-sized first field is zero.
        return *(long*)a == 0;
    }

    internal unsafe static ATL.CAtlReleaseManagedClassFactories* ReturnAtlFactories(ATL.CAtlReleaseManagedClassFactories* a)
    {
        // Returns its argument unchanged.
        return a;
    }

    internal unsafe static int CreateWorkbookWide(CExcelCtrl* a, char* szFileName, int SheetMax, int nVersion, ulong* pID)
    {
        // Passes through XP_CreateVW, which picks a default sheet count when SheetMax is below 1.
        return XP_CreateVW(szFileName, SheetMax, nVersion, pID);
    }

    internal unsafe static int OpenReadWide(CExcelCtrl* a, char* szFileName, ulong* pID)
    {
        // Reaches XP_Open2W through XP_ReadOpenW; the new workbook id comes back through pID.
        return XP_ReadOpenW(szFileName, pID);
    }

    internal unsafe static int OpenWorkbookWide(CExcelCtrl* a, char* szFileName, char* szTFileName, ulong* pID, char* pszPassword, char* pszTempPath)
    {
        return XP_OpenW(szFileName, szTFileName, pID, pszPassword, pszTempPath);
    }

    internal unsafe static int SelectSheetNo(CExcelCtrl* a, ulong dwID, int SheetNo)
    {
        return XP_SelSheetNo(dwID, SheetNo);
    }

    internal unsafe static int SetSheetNameWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szSheetName)
    {
        return XP_SheetNameW(dwID, SheetNo, szSheetName);
    }

    internal unsafe static int SetColumnWidthEx(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int ex, int wid)
    {
        // Width goes through unchanged; XP_SetColWidth further down takes whole units and
        // multiplies them by 100 before calling the same routine.
        return XP_SetColWidthEx(dwID, SheetNo, sx, ex, wid);
    }

    internal unsafe static int SetRowHeight(CExcelCtrl* a, ulong dwID, int SheetNo, int y, double PointHigt)
    {
        return XP_SetRowHeight(dwID, SheetNo, y, PointHigt);
    }

    internal unsafe static int CloseWorkbook(CExcelCtrl* a, ulong dwID)
    {
        // Close, ReadClose, OpenClose and Cancel each forward to a different XP_ routine; the mode
        // flag is passed only by CloseWorkbookMode.
        return XP_Close(dwID);
    }

    internal unsafe static int CloseReadWorkbook(CExcelCtrl* a, ulong dwID)
    {
        return XP_ReadClose(dwID);
    }

    internal unsafe static int CloseWorkbookMode(CExcelCtrl* a, ulong dwID, int Flg)
    {
        return XP_OpenClose(dwID, Flg);
    }

    internal unsafe static int CancelWorkbook(CExcelCtrl* a, ulong dwID)
    {
        return XP_Cancel(dwID);
    }

    internal unsafe static int AddSheets(CExcelCtrl* a, ulong dwID, int nSheetCnt)
    {
        return XP_SetAddSheet(dwID, nSheetCnt);
    }

    internal unsafe static int DeleteSheets(CExcelCtrl* a, ulong dwID, int nSheetNo, int nSheetCnt)
    {
        return XP_SetDelSheet(dwID, nSheetNo, nSheetCnt);
    }

    internal unsafe static int InitCellAttr(CExcelCtrl* a, CELLATTR_t* pCell)
    {
        // Takes no workbook id; it goes to XM_InitAttr rather than an XP_ routine.
        return XM_InitAttr(pCell);
    }

    internal unsafe static int CreateFontWide(CExcelCtrl* a, ulong dwID, char* szFontName, double Point, int col, int styl, int UnderLine)
    {
        return XP_FontNoW(dwID, szFontName, Point, col, styl, UnderLine);
    }

    internal unsafe static int CreateFormatWide(CExcelCtrl* a, ulong dwID, char* szFmt)
    {
        return XP_FmtNoW(dwID, szFmt);
    }

    internal unsafe static int SetCellAttrExt(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int xfno)
    {
        return XP_SetAttrExt(dwID, SheetNo, sx, sy, ex, ey, xfno);
    }

    internal unsafe static int SetCellAttr(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, CELLATTR_t* pCell)
    {
        // Reaches SetCellAttrInternal through XP_SetAttr2, which adds a final flag of 1.
        return XP_SetAttr2(dwID, SheetNo, x, y, pCell);
    }

    internal unsafe static int SetCellAttrRangeEx(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, CELLATTR_t* pCell)
    {
        // Reaches SetCellAttrRangeInternal through XP_SetAttrExt2 with the same final flag of 1.
        return XP_SetAttrExt2(dwID, SheetNo, sx, sy, ex, ey, pCell);
    }

    internal unsafe static int SetReferenceSheetsWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szSheets)
    {
        return XP_SetRefSheetW(dwID, SheetNo, szSheets);
    }

    internal unsafe static int SetGridMode(CExcelCtrl* a, ulong dwID, int SheetNo, int fGridMode)
    {
        return XP_SetGridMode(dwID, SheetNo, fGridMode);
    }

    internal unsafe static int SetDefaultFontWide(CExcelCtrl* a, ulong dwID, char* szNewFontName, double dNewPoint)
    {
        return XP_SetDefFontW(dwID, szNewFontName, dNewPoint);
    }

    internal unsafe static int SetMargins(CExcelCtrl* a, ulong dwID, int SheetNo, short nLeft, short nRight, short nTop, short nBottom)
    {
        return XP_SetMargin(dwID, SheetNo, nLeft, nRight, nTop, nBottom);
    }

    internal unsafe static int SetPageMode(CExcelCtrl* a, ulong dwID, int SheetNo, int nPsize, int nScale, int nOpt, double fHdrSp, double fFtrSp)
    {
        return XP_SetPageMode(dwID, SheetNo, nPsize, nScale, nOpt, fHdrSp, fFtrSp);
    }

    internal unsafe static int WriteStringWide(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, char* str)
    {
        // XP_WriteStrW supplies 15 as the format number, so this is WriteStringWithFormatWide with
        // xfno 15.
        return XP_WriteStrW(dwID, SheetNo, x, y, str);
    }

    internal unsafe static int WriteStringWithFormatWide(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, char* str, int xfno)
    {
        return XP_WriteStr2W(dwID, SheetNo, x, y, str, xfno);
    }

    internal unsafe static int WriteInteger(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, int dt)
    {
        // XP_WriteInt fills in format number 15, as the string and double writers do.
        return XP_WriteInt(dwID, SheetNo, x, y, dt);
    }

    internal unsafe static int WriteIntegerWithFormat(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, int dt, int xfno)
    {
        return XP_WriteInt2(dwID, SheetNo, x, y, dt, xfno);
    }

    internal unsafe static int WriteDouble(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, double dt)
    {
        return XP_WriteDouble(dwID, SheetNo, x, y, dt);
    }

    internal unsafe static int WriteDoubleWithFormat(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, double dt, int xfno)
    {
        return XP_WriteDouble2(dwID, SheetNo, x, y, dt, xfno);
    }

    internal unsafe static int WriteFormulaWide(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, char* str)
    {
        // Passes through XP_WriteFuncW and XP_WriteFunc2W, which add format number 15 and a null
        // result pointer before XP_WriteFunc3W.
        return XP_WriteFuncW(dwID, SheetNo, x, y, str);
    }

    internal unsafe static int WriteFormulaWithResultWide(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        // The only formula writer here that passes a result structure; the other paths hand
        // XP_WriteFunc3W a null one.
        return XP_WriteFunc3W(dwID, SheetNo, x, y, str, xfno, pAns);
    }

    internal unsafe static int DrawBoxLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        // Forwards to XP_BoxLine, not to XP_BoxLine97 further down.
        return XP_BoxLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int DrawLtcLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return XP_LtcLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int DrawUnderLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return XP_UnderLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int DrawOverLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return XP_OverLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int DrawLeftLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return XP_LeftLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int DrawRightLine(CExcelCtrl* a, ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl)
    {
        return XP_RightLine(dwID, SheetNo, sx, sy, ex, ey, LStyl);
    }

    internal unsafe static int WriteNamedStringWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        // The named writers pass szVarName ahead of the coordinates and otherwise mirror the
        // unnamed ones.
        return XP_WriteStrhW(dwID, SheetNo, szVarName, x, y, str);
    }

    internal unsafe static int WriteNamedInteger(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt)
    {
        return XP_WriteInthW(dwID, SheetNo, szVarName, x, y, dt);
    }

    internal unsafe static int WriteNamedDouble(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt)
    {
        return XP_WriteDoublehW(dwID, SheetNo, szVarName, x, y, dt);
    }

    internal unsafe static int WriteNamedStringWithFormat(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno)
    {
        return XP_WriteStr2hW(dwID, SheetNo, szVarName, x, y, str, xfno);
    }

    internal unsafe static int WriteNamedIntegerWithFormat(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, int dt, int xfno)
    {
        return XP_WriteInt2hW(dwID, SheetNo, szVarName, x, y, dt, xfno);
    }

    internal unsafe static int WriteNamedDoubleWithFormat(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, double dt, int xfno)
    {
        return XP_WriteDouble2hW(dwID, SheetNo, szVarName, x, y, dt, xfno);
    }

    internal unsafe static int WriteNamedFormulaWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str)
    {
        return XP_WriteFunchW(dwID, SheetNo, szVarName, x, y, str);
    }

    internal unsafe static int WriteNamedFormulaWithResultWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int x, int y, char* str, int xfno, FUNCANSERW_t* pAns)
    {
        return XP_WriteFunc3hW(dwID, SheetNo, szVarName, x, y, str, xfno, pAns);
    }

    internal unsafe static int GetSheetNameWide(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszSheetName)
    {
        return XP_GetSheetNameW(dwID, nSheetNo, pszSheetName);
    }

    internal unsafe static int GetColumnWidth(CExcelCtrl* a, ulong dwID, int sno, int col)
    {
        return XP_GetColWidth(dwID, sno, col);
    }

    internal unsafe static double GetRowHeight(CExcelCtrl* a, ulong dwID, int sno, int row)
    {
        return XP_GetRowHeight(dwID, sno, row);
    }

    internal unsafe static int GetCellAttr(CExcelCtrl* a, ulong dwID, int xfno, CELLATTR_t* pCell)
    {
        return XP_GetAttr(dwID, xfno, pCell);
    }

    internal unsafe static int GetFormatWide(CExcelCtrl* a, ulong dwID, int FmtNo, char* pstr, int strsize)
    {
        return XP_GetFmtW(dwID, FmtNo, pstr, strsize);
    }

    internal unsafe static int GetFontWide(CExcelCtrl* a, ulong dwID, int FontNo, char* pstr, int strlen, double* ppoint, int* col, int* styl, int* uls)
    {
        // The parameter named strlen hides the strlen import inside this method; it is the buffer
        // size for the font name.
        return XP_GetFontW(dwID, FontNo, pstr, strlen, ppoint, col, styl, uls);
    }

    internal unsafe static int GetReadBinaryWide(CExcelCtrl* a, ulong dwID, int sno, int* px, int* py, int* pxfno, char* pstr, int strsize, int* ptype, double* pdbl, int* plong, int poffset)
    {
        // Reads cell records one at a time; poffset selects the position and the out pointers
        // receive coordinates, format number, type and value.
        return XP_GetReadBinW(dwID, sno, px, py, pxfno, pstr, strsize, ptype, pdbl, plong, poffset);
    }

    internal unsafe static int GetAttributeCounts(CExcelCtrl* a, ulong dwID, int* xfCnt, int* FmtCnt, int* FontCnt)
    {
        return XP_GetAttrCnt(dwID, xfCnt, FmtCnt, FontCnt);
    }

    internal unsafe static int GetVersion(CExcelCtrl* a, ulong dwID)
    {
        return XP_GetVersion(dwID);
    }

    internal unsafe static int GetVersionEx(CExcelCtrl* a, ulong dwID)
    {
        return XP_GetVersionEx(dwID);
    }

    internal unsafe static int SetPageBreak(CExcelCtrl* a, ulong dwID, int SheetNo, int Mode, int x, int y, int SetFlg)
    {
        return XP_Break(dwID, SheetNo, Mode, x, y, SetFlg);
    }

    internal unsafe static int ResetAllPageBreaks(CExcelCtrl* a, ulong dwID, int SheetNo)
    {
        return XP_ResetAllPageBreaks(dwID, SheetNo);
    }

    internal unsafe static int SetMargins2(CExcelCtrl* a, ulong dwID, int SheetNo, short Left, short Right, short Top, short Bottom, short Header, short Footer)
    {
        return XP_SetMargin2(dwID, SheetNo, Left, Right, Top, Bottom, Header, Footer);
    }

    internal unsafe static int SetPageMode2(CExcelCtrl* a, ulong dwID, int SheetNo, int Orientation, int nScale, int nFitWidth, int nFitHeight, int nPSize, int nRes, int nPStart)
    {
        return XP_SetPageMode2(dwID, SheetNo, Orientation, nScale, nFitWidth, nFitHeight, nPSize, nRes, nPStart);
    }

    internal unsafe static int SetSheetMode(CExcelCtrl* a, ulong dwID, int SheetNo, int GridLine, int BlackWhite, int Draft, int HeadNo, int Comment, int Order)
    {
        return XP_SetSheetMode(dwID, SheetNo, GridLine, BlackWhite, Draft, HeadNo, Comment, Order);
    }

    internal unsafe static int SetPrintCenter(CExcelCtrl* a, ulong dwID, int SheetNo, short Center)
    {
        return XP_PrintCenter(dwID, SheetNo, Center);
    }

    internal unsafe static int GetMergedCellCount(CExcelCtrl* a, ulong dwID, int SheetNo)
    {
        return XP_GetfMCellCnt(dwID, SheetNo);
    }

    internal unsafe static int GetMergedCellScope(CExcelCtrl* a, ulong dwID, int SheetNo, tagRECT* pRect, int fMCellCnt)
    {
        // fMCellCnt selects the merged area; the counting call above gives how many there are.
        return XP_GetfMCellScope(dwID, SheetNo, pRect, fMCellCnt);
    }

    internal unsafe static int GetBreakCount(CExcelCtrl* a, ulong dwID, int SheetNo, int* VCnt, int* HCnt)
    {
        // The counts returned here size the arrays passed to GetVerticalBreaks and
        // GetHorizontalBreaks.
        return XP_GetBreakCnt(dwID, SheetNo, VCnt, HCnt);
    }

    internal unsafe static int GetVerticalBreaks(CExcelCtrl* a, ulong dwID, int SheetNo, int* VBreak, int VCnt)
    {
        return XP_GetVBreak(dwID, SheetNo, VBreak, VCnt);
    }

    internal unsafe static int GetHorizontalBreaks(CExcelCtrl* a, ulong dwID, int SheetNo, int* HBreak, int HCnt)
    {
        return XP_GetHBreak(dwID, SheetNo, HBreak, HCnt);
    }

    internal unsafe static int GetMargins(CExcelCtrl* a, ulong dwID, int SheetNo, tagRECT* pRect, short* Header, short* Footer)
    {
        return XP_GetMargin(dwID, SheetNo, pRect, Header, Footer);
    }

    internal unsafe static int GetPageMode2(CExcelCtrl* a, ulong dwID, int SheetNo, int* Orientation, int* nScale, int* nFitWidth, int* nFitHeight, int* nPSize, int* nRes, int* nPStart, int* nFit)
    {
        return XP_GetPageMode2(dwID, SheetNo, Orientation, nScale, nFitWidth, nFitHeight, nPSize, nRes, nPStart, nFit);
    }

    internal unsafe static int GetSheetMode(CExcelCtrl* a, ulong dwID, int SheetNo, int* GridLine, int* BlackWhite, int* Draft, int* HeadNo, int* Comment, int* Order, int* Center)
    {
        return XP_GetSheetMode(dwID, SheetNo, GridLine, BlackWhite, Draft, HeadNo, Comment, Order, Center);
    }

    internal unsafe static int GetHeaderFooterWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szHeader, char* szFooter)
    {
        return XP_GetHeadFootW(dwID, SheetNo, szHeader, szFooter);
    }

    internal unsafe static int GetShapeCount(CExcelCtrl* a, ulong dwID, int SheetNo, int* SCnt)
    {
        return XP_GetShapeCnt(dwID, SheetNo, SCnt);
    }

    internal unsafe static int GetShapeType(CExcelCtrl* a, ulong dwID, int SheetNo, int* nType, int lOffset)
    {
        return XP_GetShapeType(dwID, SheetNo, nType, lOffset);
    }

    internal unsafe static int GetShapeData(CExcelCtrl* a, ulong dwID, int SheetNo, int lOffset, SHAPEDATA_t* pShape, SHAPEPOS_t* pSpPos)
    {
        return XP_GetShapeData(dwID, SheetNo, lOffset, pShape, pSpPos);
    }

    internal unsafe static int GetTextBox(CExcelCtrl* a, ulong dwID, int SheetNo, int lOffset, int lNextPos, TEXTBOX_t* pTxtBox)
    {
        return XP_GetTextBox(dwID, SheetNo, lOffset, lNextPos, pTxtBox);
    }

    internal unsafe static int GetTextData(CExcelCtrl* a, ulong dwID, int SheetNo, int lOffset, TEXTDATA_t* pTxtData)
    {
        return XP_GetTextData(dwID, SheetNo, lOffset, pTxtData);
    }

    internal unsafe static int GetObjectData(CExcelCtrl* a, ulong dwID, int SheetNo, int lOffset, IStorage** lpStorage, int nObjFlg)
    {
        // The storage is returned through lpStorage, with nObjFlg passed through.
        return XP_GetObjectData(dwID, SheetNo, lOffset, lpStorage, nObjFlg);
    }

    internal unsafe static int GetVariablePositionWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint)
    {
        return XP_GetHensuPosW(dwID, SheetNo, szVarName, pPoint);
    }

    internal unsafe static int VariableToStringWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, char* szMoji)
    {
        return XP_HensuToStrW(dwID, SheetNo, szVarName, szMoji);
    }

    internal unsafe static int CheckVariableTextBoxWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName)
    {
        return XP_CheckHensuTextBoxW(dwID, SheetNo, szVarName);
    }

    internal unsafe static int PutHeaderFooterWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* Left, char* Center, char* Right, int nMode)
    {
        return XP_PutHeadFooterW(dwID, SheetNo, Left, Center, Right, nMode);
    }

    internal unsafe static int GetPaperSizeEx(CExcelCtrl* a, ulong dwID, int SheetNo, ushort* PaperLen, ushort* PaperWid, sbyte* lpszPaperName, ushort* PaperQuality)
    {
        return XP_GetPaperSize(dwID, SheetNo, PaperLen, PaperWid, lpszPaperName, PaperQuality);
    }

    internal unsafe static int GetColumnXfNo(CExcelCtrl* a, ulong dwID, int sno, int col)
    {
        return XP_GetColXfNo(dwID, sno, col);
    }

    internal unsafe static int SetPaperSize(CExcelCtrl* a, ulong dwID, int SheetNo, ushort Len, ushort Width, sbyte* lpszPaperName, sbyte* lpszPrinterName)
    {
        // Paper and printer names are ANSI strings, unlike most of the wide-string wrappers.
        return XP_SetPaperSize(dwID, SheetNo, Len, Width, lpszPaperName, lpszPrinterName);
    }

    internal unsafe static int GetFontItemWide(CExcelCtrl* a, ulong dwID, int SheetNo, int CellX, int CellY, char* szFontName, int NameLen, double* pPoint, int* pColor, int* pStyl, int* pUls, int* pFntNo)
    {
        return XP_GetFontItemW(dwID, SheetNo, CellX, CellY, szFontName, NameLen, pPoint, pColor, pStyl, pUls, pFntNo);
    }

    internal unsafe static int GetVariablePosition2Wide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, tagPOINT* pPoint, int* nPos, int* nFlg)
    {
        return XP_GetHensuPos2W(dwID, SheetNo, szVarName, pPoint, nPos, nFlg);
    }

    internal unsafe static int GetSheetCount(CExcelCtrl* a, ulong dwID)
    {
        return XP_GetSheetCount(dwID);
    }

    internal unsafe static int CopySheetWide(CExcelCtrl* a, ulong dwID, int nSheetNo, int nInsertPos, char* pszSheetName)
    {
        return XP_CopySheetW(dwID, nSheetNo, nInsertPos, pszSheetName);
    }

    internal unsafe static int GetActiveSheet(CExcelCtrl* a, ulong dwID)
    {
        return XP_GetActiveSheet(dwID);
    }

    internal unsafe static int SetActiveSheet(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_SetActiveSheet(dwID, nSheetNo);
    }

    internal unsafe static int GetTabSelected(CExcelCtrl* a, ulong dwID, int* tabSelected)
    {
        return XP_GetTabSelected(dwID, tabSelected);
    }

    internal unsafe static int SetTabSelected(CExcelCtrl* a, ulong dwID, int tabSelected)
    {
        return XP_SetTabSelected(dwID, tabSelected);
    }

    internal unsafe static int GetLastPosition(CExcelCtrl* a, ulong dwID, int* x, int* y, int bDataOnly)
    {
        // XP_GetLastPos reaches GetLastPositionInternal with mode 0 and both out pointers;
        // GetLastX passes mode 1 and no y pointer.
        return XP_GetLastPos(dwID, x, y, bDataOnly);
    }

    internal unsafe static int GetLastX(CExcelCtrl* a, ulong dwID, int* x, int bDataOnly)
    {
        return XP_GetLastX(dwID, x, bDataOnly);
    }

    internal unsafe static int IgnoreChangeNameAddress(CExcelCtrl* a, ulong dwID, int flag)
    {
        return XP_IgnoreChangeNameAddress(dwID, flag);
    }

    internal unsafe static int DeleteRows(CExcelCtrl* a, ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return XP_RowDelete(dwID, nSheetNo, sy, dycnt);
    }

    internal unsafe static int ClearRows(CExcelCtrl* a, ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return XP_RowClear(dwID, nSheetNo, sy, dycnt);
    }

    internal unsafe static int InsertRows(CExcelCtrl* a, ulong dwID, int nSheetNo, int sy, int dycnt)
    {
        return XP_RowInsert(dwID, nSheetNo, sy, dycnt);
    }

    internal unsafe static int CopyRows(CExcelCtrl* a, ulong dwID, int nSheetNo, int sy, int dy)
    {
        // The row and column copy wrappers take a destination; the XP_*Clip routines further down
        // call the same copy routines with -1 as the destination.
        return XP_RowCopy(dwID, nSheetNo, sy, dy);
    }

    internal unsafe static int CopyRowsEx(CExcelCtrl* a, ulong dwID, int nSheetNo, int sy, int dycnt, int DstSheetNo, int dy)
    {
        return XP_RowCopyEx(dwID, nSheetNo, sy, dycnt, DstSheetNo, dy);
    }

    internal unsafe static int PasteRows(CExcelCtrl* a, ulong dwID, int nSheetNo, int dy)
    {
        return XP_RowPaste(dwID, nSheetNo, dy);
    }

    internal unsafe static int ClearBlock(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        return XP_BlockClear(dwID, nSheetNo, sx, sy, dxcnt, dycnt);
    }

    internal unsafe static int CopyBlock(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt, int dx, int dy)
    {
        return XP_BlockCopy(dwID, nSheetNo, sx, sy, dxcnt, dycnt, dx, dy);
    }

    internal unsafe static int PasteBlock(CExcelCtrl* a, ulong dwID, int nSheetNo, int dx, int dy)
    {
        return XP_BlockPaste(dwID, nSheetNo, dx, dy);
    }

    internal unsafe static int DeleteColumns(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return XP_ColumnDelete(dwID, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int ClearColumns(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return XP_ColumnClear(dwID, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int InsertColumns(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int dxcnt)
    {
        return XP_ColumnInsert(dwID, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int CopyColumns(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int dx)
    {
        return XP_ColumnCopy(dwID, nSheetNo, sx, dx);
    }

    internal unsafe static int PasteColumns(CExcelCtrl* a, ulong dwID, int nSheetNo, int dx)
    {
        return XP_ColumnPaste(dwID, nSheetNo, dx);
    }

    internal unsafe static int GetCellAttrNo(CExcelCtrl* a, ulong dwID, int x, int y, int* xfno)
    {
        return XP_GetCellAttr(dwID, x, y, xfno);
    }

    internal unsafe static int GetCellDataWide(CExcelCtrl* a, ulong dwID, int SheetNo, int x, int y, int* lng, double* dbl, char* strbuff, int strbuffsize, short* xfno)
    {
        // Returns number, double and string through the out pointers; strbuffsize bounds the
        // string.
        return XP_GetCellDataW(dwID, SheetNo, x, y, lng, dbl, strbuff, strbuffsize, xfno);
    }

    internal unsafe static int SetZoom(CExcelCtrl* a, ulong dwID, int nSheetNo, int ZoomPercent)
    {
        return XP_SetZoom(dwID, nSheetNo, ZoomPercent);
    }

    internal unsafe static int SetVarInsertMode(CExcelCtrl* a, int nInsertMode)
    {
        // Stores the mode in module-wide state and returns the stored value, so it affects every
        // workbook.
        return XM_SetVarInsertMode(nInsertMode);
    }

    internal unsafe static int SetNameWide(CExcelCtrl* a, ulong dwID, int nSheetNo, int sx, int sy, int ex, int ey, int SpecialOption, char* szName)
    {
        // Fills four trailing XP_SetNameW arguments with -1; only the first rectangle reaches the
        // call.
        return XP_SetNameW(dwID, nSheetNo, sx, sy, ex, ey, SpecialOption, szName, -1, -1, -1, -1);
    }

    internal unsafe static void SetCulture(CExcelCtrl* a, int nCulture)
    {
        // Sets the module-wide g_nCulture, so it affects every workbook and returns nothing.
        XP_SetCulture(nCulture);
    }

    internal unsafe static int GetVarNameInfoWide(CExcelCtrl* a, ulong dwID, int SheetNo, char* szVarName, int* wx, int* wy, int* wxfno, int* pix)
    {
        return XP_GetVarNameInfoW(dwID, SheetNo, szVarName, wx, wy, wxfno, pix);
    }

    internal unsafe static int DrawImageFile(CExcelCtrl* a, ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, sbyte* szImageFileName)
    {
        return XP_DrawImageFile(dwID, nSheetNo, ImageNo, prop, szImageFileName);
    }

    internal unsafe static int DrawImage(CExcelCtrl* a, ulong dwID, int nSheetNo, int ImageNo, tagIMGPROP* prop, byte* ImgBuff, uint dwImgLength)
    {
        return XP_DrawImage(dwID, nSheetNo, ImageNo, prop, ImgBuff, dwImgLength);
    }

    internal unsafe static int DrawShape(CExcelCtrl* a, ulong dwID, int nSheetNo, int ShapeID, tagIMGPROP* prop)
    {
        return XP_DrawShape(dwID, nSheetNo, ShapeID, prop);
    }

    internal unsafe static int GetImageBinary(CExcelCtrl* a, ulong dwID, int nSheetNo, int nIndex, byte* pImage, int* iType, char* wszOutputFileName)
    {
        return XP_GetImageBinary(dwID, nSheetNo, nIndex, pImage, iType, wszOutputFileName);
    }

    internal unsafe static int ReleaseShapeInfo(CExcelCtrl* a, ulong dwID)
    {
        return XP_ReleaseShapeInfo(dwID);
    }

    internal unsafe static int CheckProtectedSheet(CExcelCtrl* a, ulong dwID)
    {
        return XP_CheckProtectedSheet(dwID);
    }

    internal unsafe static int IsProtectedSheet(CExcelCtrl* a, ulong dwID, int SheetNo, int* isProtected)
    {
        return XP_IsProtectedSheet(dwID, SheetNo, isProtected);
    }

    internal unsafe static int GetAttrDetails(CExcelCtrl* a, ulong dwID, int xfno, int attr, int* val)
    {
        return XP_GetAttrDetails(dwID, xfno, attr, val);
    }

    internal unsafe static int GetNameCount(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetNameCount(dwID, nSheetNo);
    }

    internal unsafe static int GetAllNames(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName, int nLength)
    {
        return XP_GetAllNames(dwID, nSheetNo, pszName, nLength);
    }

    internal unsafe static int GetAreaAddress(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName, tagRECT* pRect)
    {
        return XP_GetAreaAddress(dwID, nSheetNo, pszName, pRect);
    }

    internal unsafe static int SetAreaAddress(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName, tagRECT rcOld, tagRECT rcNew)
    {
        // Both rectangles are passed by value; rcOld identifies the area to replace.
        return XP_SetAreaAddress(dwID, nSheetNo, pszName, rcOld, rcNew);
    }

    internal unsafe static int DeleteAreaAddress(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName, tagRECT rc)
    {
        return XP_DeleteAreaAddress(dwID, nSheetNo, pszName, rc);
    }

    internal unsafe static int GetPrintAreaAddress(CExcelCtrl* a, ulong dwID, int nSheetNo, tagRECT* pRect)
    {
        return XP_GetPrintAreaAddress(dwID, nSheetNo, pRect);
    }

    internal unsafe static int DeleteName(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName)
    {
        return XP_DeleteName(dwID, nSheetNo, pszName);
    }

    internal unsafe static int GetVarNameCount(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetVarNameCount(dwID, nSheetNo);
    }

    internal unsafe static int GetAllVarNames(CExcelCtrl* a, ulong dwID, int nSheetNo, char* pszName, int nLength, int* px, int* py)
    {
        return XP_GetAllVarNames(dwID, nSheetNo, pszName, nLength, px, py);
    }

    internal unsafe static int GetPalette(CExcelCtrl* a, ulong dwID, uint* pPalette)
    {
        return XP_GetPalette(dwID, pPalette);
    }

    internal unsafe static int GetSheetState(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetSheetState(dwID, nSheetNo);
    }

    internal unsafe static int GetDisplayZeros(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetDspZeros(dwID, nSheetNo);
    }

    internal unsafe static int GetSharedStringCount(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetSharedStringCount(dwID, nSheetNo);
    }

    internal unsafe static int GetSharedStringData(CExcelCtrl* a, ulong dwID, int nSheetNo, int nIndex, char* pszData, int DataSize)
    {
        return XP_GetSharedStringData(dwID, nSheetNo, nIndex, pszData, DataSize);
    }

    internal unsafe static int GetDataValidationCount(CExcelCtrl* a, ulong dwID, int nSheetNo)
    {
        return XP_GetDataValidationCount(dwID, nSheetNo);
    }

    internal unsafe static int GetDataValidation(CExcelCtrl* a, ulong dwID, int nSheetNo, int index, tagDATAVALIDATION* pDataValidation)
    {
        return XP_GetDataValidation(dwID, nSheetNo, index, pDataValidation);
    }

    internal unsafe static void* DeleteExcelCtrl(CExcelCtrl* a, uint b)
    {
        // Same destroy-then-maybe-free pattern as DeleteFileIo.
        DestroyExcelCtrl(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static char* ComBstrValue(ATL.ComBstr* a)
    {
        // Returns the raw BSTR pointer stored in the wrapper without copying it.
        return *(char**)a;
    }

    internal unsafe static void FreeComBstr(ATL.ComBstr* a)
    {
        // Frees the BSTR but leaves the stale pointer in place; ClearComBstr can zero it.
        SysFreeString(*(char**)a);
    }

    internal unsafe static ATL.ComBstr* CreateComBstr(ATL.ComBstr* a, char* pSrc)
    {
        // A null source gives an empty wrapper and no allocation.
        if (pSrc == null)
        {
            *(long*)a = 0L;
        }
        else
        {
            *(char**)a = SysAllocString(pSrc);
            // A null from SysAllocString with a non-null source means allocation failed, so an ATL
            // exception with an error code is thrown.
            if (IsComBstrEmpty(a))
            {
                ThrowAtlException(-2147024882);
            }
        }
        return a;
    }

    internal static int abs(int _X)
    {
        // Integer absolute value through the C runtime labs import.
        return AbsLong(_X);
    }

    internal static double abs(double _X)
    {
        // Double absolute value through the C runtime fabs import.
        return AbsDouble(_X);
    }

    internal static double pow(double _X, int _Y)
    {
        // Integer-exponent power, computed by PowInt.
        return PowInt(_X, _Y);
    }

    internal unsafe static sbyte* BstrToAnsi(_bstr* a)
    {
        // Converts the BSTR pointer stored in the wrapper's first field.
        return ConvertBstr(a, *(char**)a);
    }

    internal static int GreatestCommonDivisor(int a, int b)
    {
        int result;
        // Either argument zero makes the result 0, and RealToFraction relies on that to detect a
        // zero numerator.
        if (a == 0 || b == 0)
        {
            result = 0;
        }
        else
        {
            // Repeated subtraction with a divisibility test: for (12, 18) it takes 18 - 12 = 6,
            // then sees 12 % 6 == 0 and returns 6.
            while (true)
            {
                if (a > b)
                {
                    if (a % b == 0)
                    {
                        result = b;
                        break;
                    }
                    a -= b;
                }
                else if (b > a)
                {
                    if (b % a == 0)
                    {
                        result = a;
                        break;
                    }
                    b -= a;
                }
                else if (a == b)
                {
                    result = a;
                    break;
                }
            }
        }
        return result;
    }

    internal unsafe static int RealToFraction(double dbl, int digit, int* pden, int* pnum)
    {
        // maxDenominator is 10 to the power digit, so digit 1 tries denominators 2 through 9.
        int maxDenominator = (int)pow(10, digit);
        // scale is maxDenominator for one digit and maxDenominator to the power digit otherwise;
        // values are then scaled by scale * 100 into integers.
        int scale = (digit == 1) ? maxDenominator : ((int)pow(maxDenominator, digit));
        // Starts larger than any remainder, so the first candidate with a nonzero quotient is
        // recorded.
        int minRemainder = scale * 100;
        int denominator = 0;
        int numerator = 0;
        int unit = 0;
        int candidate = 2;
        // The value is truncated after scaling; for digit 1, 0.75 becomes 750.
        int scaledValue = (int)(dbl * (scale * 100));
        // Zero and negative values skip the search and give 0/0.
        if (scaledValue > 0)
        {
            while (candidate < maxDenominator)
            {
                // unit is one step of 1/candidate in the same scale; for digit 1 and candidate 3
                // that is 333.
                unit = (int)(1.0 / candidate * (scale * 100));
                int quotient = scaledValue / unit;
                int remainder = scaledValue % unit;
                // An exact multiple ends the search: 0.75 at candidate 4 has unit 250, quotient 3,
                // remainder 0, giving 3/4.
                if (remainder == 0 && quotient != 0)
                {
                    numerator = quotient;
                    denominator = candidate;
                    break;
                }
                // Otherwise the closest fit is kept, and ties go to the later candidate since the
                // test is <=. For 0.75, candidate 2 leaves 250 and candidate 3 leaves 84 before 4
                // matches exactly.
                if (remainder <= minRemainder && quotient != 0)
                {
                    numerator = quotient;
                    denominator = candidate;
                    minRemainder = remainder;
                }
                candidate++;
            }
        }
        else
        {
            // Both stay 0 here, and the divisor below is then 0.
            denominator = 0;
            numerator = denominator;
        }
        // Reduces the pair by its greatest common divisor; whole parts stay in the numerator, so
        // 1.5 comes out as 3/2. The method returns 0 in every case.
        int divisor = GreatestCommonDivisor(numerator, denominator);
        *pden = (divisor != 0) ? (denominator / divisor) : denominator;
        *pnum = (divisor != 0) ? (numerator / divisor) : numerator;
        return 0;
    }

    internal unsafe static CAfcDateTime* CreateDateTime(CAfcDateTime* a, double* pDate)
    {
        // Initialises the date object and then sets it from the stored double.
        InitDateTime(a);
        SetDateTime(a, pDate);
        return a;
    }

    internal unsafe static CAfcDateTime* CreateDateTime(CAfcDateTime* a, ushort wYear, ushort wMonth, ushort wDay, ushort wHour, ushort wMinute, ushort wSecond)
    {
        // Initialises the date object and then sets it from the separate date and time parts.
        InitDateTime(a);
        SetDateTime(a, wYear, wMonth, wDay, wHour, wMinute, wSecond);
        return a;
    }

    internal static double PowInt(double _X, int _Y)
    {
        // Works on the magnitude of the exponent; a negative exponent takes the reciprocal at the
        // end.
        uint exponent = ((_Y >= 0) ? ((uint)_Y) : ((uint)(-_Y)));
        double result = 1.0;
        while (true)
        {
            // Square-and-multiply: for 3^5 (binary 101) result goes 3, then stays while _X squares
            // to 9 and 81, then becomes 243.
            if ((exponent & 1) != 0)
            {
                result *= _X;
            }
            exponent >>= 1;
            if (exponent == 0)
            {
                break;
            }
            _X *= _X;
        }
        // A zero exponent gives 1.0, since the loop multiplies nothing in before it stops.
        return (_Y < 0) ? (1.0 / result) : result;
    }

    internal unsafe static int Base64EncodedLength(CBase64* a, int nLen)
    {
        // Standard Base64 length with padding, rounded up to a multiple of 4: 5 bytes give (22 / 3
        // + 3) / 4 * 4 = 8, and 3 bytes give 4.
        return ((nLen * 4 + 2) / 3 + 3) / 4 * 4;
    }

    internal unsafe static long GetTime64Value(long* _Time)
    {
        // Forwards to _time64; GetTime64Alt further down does the same.
        return _time64(_Time);
    }

    internal unsafe static void TRACEDump(void* dmsg, void* ddt, int siz)
    {
    }

    internal static int Base64DecodeChar(int c)
    {
        int result;
        // Maps the standard Base64 alphabet: 'A'-'Z' to 0-25, 'a'-'z' to 26-51, '0'-'9' to 52-61,
        // '+' to 62 and '/' to 63.
        if (65 <= c && c <= 90)
        {
            result = c - 65;
        }
        else if (97 <= c && c <= 122)
        {
            result = c - 97 + 26;
        }
        else if (48 <= c && c <= 57)
        {
            result = c - 48 + 52;
        }
        else if (c == 43)
        {
            result = 62;
        }
        else if (c == 47)
        {
            result = 63;
        }
        else if (c == 61)
        {
            // The padding character '=' gives -1, so a decoder can tell padding apart from a bad
            // character.
            result = -1;
        }
        else
        {
            // Any other character gives -2.
            result = -2;
        }
        return result;
    }

    internal unsafe static void FreeCtrlBase(CCtrlBase* a)
    {
        // The control block's first field holds its data pointer; that block is freed, but the
        // field is not cleared.
        FreeBlock(*(void**)a);
    }

    internal unsafe static void* AllocateCopyArea(CCtrlBaseEx* a, int AreaSize, void* srcArea)
    {
        // Allocates AreaSize bytes, then either copies AreaSize bytes from srcArea or zero-fills,
        // so the new area is never left with leftover contents.
        void* result = AllocateMemory((ulong)AreaSize);
        if (srcArea != null)
        {
            CopyMemory(result, srcArea, (ulong)AreaSize);
        }
        else
        {
            memset(result, 0, (ulong)AreaSize);
        }
        return result;
    }

    internal unsafe static char* GetWideBuffer(CBuffer* a, int siz, int bZeroMemory)
    {
        // siz counts characters and is doubled into bytes, since each wide character is 2 bytes.
        return (char*)AllocateBuffer(a, siz * 2, bZeroMemory);
    }

    internal unsafe static int SetBufferData(CBuffer* a, void* src, int siz)
    {
        // The buffer is resized to siz first and then filled with siz bytes; the byte count is
        // returned.
        AllocateBuffer(a, siz, 0);
        CopyMemory(*(void**)a, src, (ulong)siz);
        return siz;
    }

    internal unsafe static CBuffer* CopyBuffer(CBuffer* a, CBuffer* src)
    {
        // Copies the source buffer's contents and size into a.
        SetBufferData(a, (void*)GetBufferData(src), GetBufferSize(src));
        return a;
    }

    internal unsafe static void FreeBitTable(CBitTable* a)
    {
        FreeBlock(*(void**)a);
    }

    internal unsafe static void ClearBuffer(CBuffer* a)
    {
        // Clearing sizes the buffer to 0 through ResetBuffer.
        ResetBuffer(a);
    }

    internal unsafe static void ResetBuffer(CBuffer* a)
    {
        // A size of 0 with no zero-fill request leaves the buffer empty.
        AllocateBuffer(a, 0, 0);
    }

    internal unsafe static void* FreeStrBlock(StrBlock* a, uint b)
    {
        DestroyStrBlock(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static CBiffString* CreateBiffString(CBiffString* a)
    {
        // The string object starts as a CBuffer, so buffer initialisation is applied to the same
        // memory.
        InitBuffer((CBuffer*)a);
        return a;
    }

    internal unsafe static void FreeBiffString(CBiffString* a)
    {
        // Releases the string's contents through the buffer clear path.
        ClearBuffer((CBuffer*)a);
    }

    internal unsafe static sbyte* GetAnsiBufferPtr(CBuffer* a)
    {
        // These accessors reinterpret the buffer's first field, its data pointer, as ANSI, wide,
        // untyped or byte data without copying.
        return *(sbyte**)a;
    }

    internal unsafe static char* GetWideBufferPtr(CBuffer* a)
    {
        return *(char**)a;
    }

    internal unsafe static void* GetBufferPtr(CBuffer* a)
    {
        return *(void**)a;
    }

    internal unsafe static byte* GetBytePtr(CBuffer* a)
    {
        return *(byte**)a;
    }

    internal unsafe static ushort* GetPageBreakItem(CPageBreak* a, uint ix)
    {
        // Indexing is in 2-byte elements, so item 3 sits 6 bytes after the start of the array.
        return *(ushort**)a + ix;
    }

    internal static void NoOpAppend(int bAppend)
    {
    }

    internal static void NoOp()
    {
    }

    internal unsafe static int XL_ReadOpen(sbyte* szFileName)
    {
        // Passes through XM_ReadOpen to XL_Open2; the wide path runs XL_ReadOpenW, XM_ReadOpenW,
        // XL_Open2W.
        return XM_ReadOpen(szFileName);
    }

    internal unsafe static int XL_ReadOpenW(char* szFileName)
    {
        return XM_ReadOpenW(szFileName);
    }

    internal unsafe static int XM_ReadOpen(sbyte* szFileName)
    {
        return XL_Open2(szFileName);
    }

    internal unsafe static int XM_ReadOpenW(char* szFileName)
    {
        return XL_Open2W(szFileName);
    }

    internal unsafe static int XP_ReadOpenW(char* szFileName, ulong* pID)
    {
        // Opens the file through XP_Open2W and returns the id through pID.
        return XP_Open2W(szFileName, pID);
    }

    internal unsafe static int XL_SelSheetNo(int SheetNo)
    {
        // The XL_ routines work on the module's current workbook id ezfcb and return -3 while none
        // is set.
        return (ezfcb == 0) ? (-3) : XP_SelSheetNo(ezfcb, SheetNo);
    }

    internal static int XL_SetAttrMode(int fAttrMode)
    {
        // Stores the mode as 1 for any nonzero input and 0 otherwise.
        attrMode = ((fAttrMode != 0) ? 1 : 0);
        return 0;
    }

    internal unsafe static int XL_GetAttrNo(int Kei, int Keip, int alc, int FntNo, int FmtNo)
    {
        return (ezfcb == 0) ? (-3) : XP_GetAttrNo(ezfcb, Kei, Keip, alc, FntNo, FmtNo);
    }

    internal unsafe static int XL_GetAttrNo2(CELLATTR_t* pCell)
    {
        return (ezfcb == 0) ? (-3) : XP_GetAttrNo2(ezfcb, pCell);
    }

    internal unsafe static int XL_Close()
    {
        int result;
        if (ezfcb == 0)
        {
            result = -3;
        }
        else
        {
            // The current id is cleared before XM_Close runs, so the module no longer points at
            // this workbook whatever the close returns; XM_Close gets 0 rather than the old id.
            ezfcb = 0;
            result = XM_Close(0);
        }
        return result;
    }

    internal static int XL_OpenClose(int hXLFile)
    {
        // Passes the handle with mode 1 to XM_OpenClose and does not check or change ezfcb.
        return XM_OpenClose(hXLFile, 1);
    }

    internal unsafe static int XL_ReadClose()
    {
        int result;
        if (ezfcb == 0)
        {
            result = -3;
        }
        else
        {
            // Clears ezfcb before the read-side close, as XL_Close does.
            ezfcb = 0;
            result = XM_ReadClose(0);
        }
        return result;
    }

    internal unsafe static int XL_Cancel()
    {
        int result;
        if (ezfcb == 0)
        {
            result = -3;
        }
        else
        {
            // Cancel also clears ezfcb first, so later XL_ calls return -3 until another workbook
            // is set.
            ezfcb = 0;
            result = XM_Cancel(0);
        }
        return result;
    }

    internal unsafe static int XL_FontNo(sbyte* szFontName, double Point, int col, int styl, int UnderLine)
    {
        return (ezfcb == 0) ? (-3) : XP_FontNo(ezfcb, szFontName, Point, col, styl, UnderLine);
    }

    internal unsafe static int FmtNo(sbyte* szFmt)
    {
        // Same -3 guard as the XL_ routines, despite the different name.
        return (ezfcb == 0) ? (-3) : XP_FmtNo(ezfcb, szFmt);
    }

    internal unsafe static int XL_StartSheet(int SheetNo)
    {
        return (ezfcb == 0) ? (-3) : XP_StartSheet(ezfcb, SheetNo);
    }

    internal unsafe static int XL_StartSheetName(sbyte* szSheetName)
    {
        return (ezfcb == 0) ? (-3) : XP_StartSheetName(ezfcb, szSheetName);
    }

    internal static int BorderKeiNo(int Top, int Bottom, int Left, int Right)
    {
        // Packs four line styles into one int, one byte each: top in bits 24-31, bottom 16-23,
        // left 8-15, right 0-7. A side given as -1 becomes 0xFF.
        return ((Top & 255) << 24) | ((Bottom & 255) << 16) | ((Left & 255) << 8) | (Right & 255);
    }

    internal static int BorderKeiPNo(int pTop, int pBtm, int pLft, int pRit)
    {
        return ((pTop & 255) << 24) | ((pBtm & 255) << 16) | ((pLft & 255) << 8) | (pRit & 255);
    }

    internal static int BoxBorderNo(int LStl)
    {
        // All four sides get the same style.
        return BorderKeiNo(LStl, LStl, LStl, LStl);
    }

    internal static int TopBorderNo(int LStl)
    {
        // Only the top byte carries the style and the others become 0xFF: TopBorderNo(2) gives
        // 0x02FFFFFF.
        return BorderKeiNo(LStl, -1, -1, -1);
    }

    internal static int BottomBorderNo(int LStl)
    {
        return BorderKeiNo(-1, LStl, -1, -1);
    }

    internal static int LeftBorderNo(int LStl)
    {
        return BorderKeiNo(-1, -1, LStl, -1);
    }

    internal static int RightBorderNo(int LStl)
    {
        return BorderKeiNo(-1, -1, -1, LStl);
    }

    internal static int BoxBorderPNo(int LStl)
    {
        // The P variants pack with the same layout through BorderKeiPNo.
        return BorderKeiPNo(LStl, LStl, LStl, LStl);
    }

    internal static int XL_KTopPNo(int LStl)
    {
        // Packs the style into the top byte, like TopBorderNo.
        return BorderKeiPNo(LStl, -1, -1, -1);
    }

    internal static int BottomBorderPNo(int LStl)
    {
        return BorderKeiPNo(-1, LStl, -1, -1);
    }

    internal static int LeftBorderPNo(int LStl)
    {
        return BorderKeiPNo(-1, -1, LStl, -1);
    }

    internal static int RightBorderPNo(int LStl)
    {
        return BorderKeiPNo(-1, -1, -1, LStl);
    }

    internal unsafe static void* FreeBookFcb(TBookFcb* a, uint b)
    {
        // Same destroy-then-maybe-free pattern as DeleteFileIo.
        DestroyBookFcb(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static int XM_Create(sbyte* szFileName, int SheetMax)
    {
        // A SheetMax below 1 means 16 sheets, with version flag 0 passed on.
        return XM_Create9597(szFileName, (SheetMax < 1) ? 16 : SheetMax, 0);
    }

    internal unsafe static int XM_CreateW(char* szFileName, int SheetMax)
    {
        return XM_Create9597W(szFileName, (SheetMax < 1) ? 16 : SheetMax, 0);
    }

    internal unsafe static int XM_Create97(sbyte* szFileName, int SheetMax)
    {
        // The 97 form defaults to 3 sheets and passes version flag 1.
        return XM_Create9597(szFileName, (SheetMax < 1) ? 3 : SheetMax, 1);
    }

    internal unsafe static int XM_Create97W(char* szFileName, int SheetMax)
    {
        return XM_Create9597W(szFileName, (SheetMax < 1) ? 3 : SheetMax, 1);
    }

    internal unsafe static int XM_CreateV(sbyte* szFileName, int SheetMax, int nVersion)
    {
        // The default depends on the version: nVersion 97 or above gives 3 sheets, anything lower
        // gives 16, and a SheetMax of 1 or more is used as given.
        return XM_Create9597(szFileName, (SheetMax >= 1) ? SheetMax : ((nVersion >= 97) ? 3 : 16), nVersion);
    }

    internal unsafe static int XM_CreateVW(char* szFileName, int SheetMax, int nVersion)
    {
        return XM_Create9597W(szFileName, (SheetMax >= 1) ? SheetMax : ((nVersion >= 97) ? 3 : 16), nVersion);
    }

    internal unsafe static int XP_CreateVW(char* szFileName, int SheetMax, int nVersion, ulong* pID)
    {
        // Same default rule as XM_CreateV, with the new id returned through pID.
        return XP_Create9597W(szFileName, (SheetMax >= 1) ? SheetMax : ((nVersion >= 97) ? 3 : 16), nVersion, pID);
    }

    internal unsafe static void* FreeList(List* a, uint b)
    {
        // Releases the list's contents, then frees the object when bit 0 of b is set.
        ReleaseList(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal static int ColReVal(int wid)
    {
        int result = 0;
        // wid is split into a whole part and a hundredths part: 1240 gives 12 and 40.
        short integer = (short)(wid / 100);
        short fraction = (short)(wid % 100);
        // Below one whole unit, the fraction snaps to a finer scale of 0, 8, 15, 23 and so on up
        // to 92.
        if (integer == 0)
        {
            if (0 <= fraction && fraction <= 3)
            {
                fraction = 0;
            }
            if (4 <= fraction && fraction <= 11)
            {
                fraction = 8;
            }
            if (12 <= fraction && fraction <= 19)
            {
                fraction = 15;
            }
            if (20 <= fraction && fraction <= 26)
            {
                fraction = 23;
            }
            if (27 <= fraction && fraction <= 34)
            {
                fraction = 31;
            }
            if (35 <= fraction && fraction <= 42)
            {
                fraction = 38;
            }
            if (43 <= fraction && fraction <= 49)
            {
                fraction = 46;
            }
            if (50 <= fraction && fraction <= 57)
            {
                fraction = 54;
            }
            if (58 <= fraction && fraction <= 65)
            {
                fraction = 62;
            }
            if (66 <= fraction && fraction <= 73)
            {
                fraction = 69;
            }
            if (74 <= fraction && fraction <= 80)
            {
                fraction = 77;
            }
            if (81 <= fraction && fraction <= 88)
            {
                fraction = 85;
            }
            if (89 <= fraction && fraction <= 96)
            {
                fraction = 92;
            }
            // A fraction of 97 or more rolls over to the next whole unit: 97 becomes 100.
            if (fraction >= 97)
            {
                integer += 1;
                fraction = 0;
            }
        }
        else
        {
            // From one unit up, the fraction snaps to steps of about one eighth: 0, 13, 25, 38,
            // 50, 63, 75 or 88.
            if (0 <= fraction && fraction <= 6)
            {
                fraction = 0;
            }
            if (7 <= fraction && fraction <= 18)
            {
                fraction = 13;
            }
            if (19 <= fraction && fraction <= 31)
            {
                fraction = 25;
            }
            if (32 <= fraction && fraction <= 43)
            {
                fraction = 38;
            }
            if (44 <= fraction && fraction <= 56)
            {
                fraction = 50;
            }
            if (57 <= fraction && fraction <= 68)
            {
                fraction = 63;
            }
            if (69 <= fraction && fraction <= 81)
            {
                fraction = 75;
            }
            if (82 <= fraction && fraction <= 93)
            {
                fraction = 88;
            }
            // 94 or more rolls over to the next whole unit: 198 becomes 200.
            if (fraction >= 94)
            {
                integer += 1;
                fraction = 0;
            }
        }
        // Recombines the parts: 1240 snaps its 40 to 38 and returns 1238, and 35 snaps to 38.
        result = integer * 100 + fraction;
        return result;
    }

    internal static int XP_SetColWidth(ulong dwID, int SheetNo, int sx, int ex, int wid)
    {
        // Takes whole units and multiplies them by 100 for the Ex routine: 12 becomes 1200.
        return XP_SetColWidthEx(dwID, SheetNo, sx, ex, wid * 100);
    }

    internal static double RowReVal(double dbVal)
    {
        // The multiply and divide cancel, so this is the value truncated to a whole number.
        short integer = (short)(int)(dbVal * 100.0 / 100.0);
        // The hundredths are truncated too: 14.125 gives 1412.5, then 1412, then 12.
        short fraction = (short)((int)(dbVal * 100.0) % 100);
        // The snapping bands depend on the whole part modulo 3, and every band lands on a multiple
        // of 0.25 or rolls over.
        switch (integer % 3)
        {
            case 0:
                if (0 <= fraction && fraction <= 7)
                {
                    fraction = 0;
                }
                if (8 <= fraction && fraction <= 27)
                {
                    fraction = 25;
                }
                if (28 <= fraction && fraction <= 67)
                {
                    fraction = 50;
                }
                if (68 <= fraction && fraction <= 82)
                {
                    fraction = 75;
                }
                // With remainder 0 the fraction rolls over from 83; remainder 1 rolls from 78 and
                // remainder 2 from 93.
                if (83 <= fraction)
                {
                    integer += 1;
                    fraction = 0;
                }
                break;
            case 1:
                if (0 <= fraction && fraction <= 2)
                {
                    fraction = 0;
                }
                if (3 <= fraction && fraction <= 42)
                {
                    fraction = 25;
                }
                if (43 <= fraction && fraction <= 57)
                {
                    fraction = 50;
                }
                if (58 <= fraction && fraction <= 77)
                {
                    fraction = 75;
                }
                if (78 <= fraction)
                {
                    integer += 1;
                    fraction = 0;
                }
                break;
            case 2:
                if (0 <= fraction && fraction <= 17)
                {
                    fraction = 0;
                }
                if (18 <= fraction && fraction <= 32)
                {
                    fraction = 25;
                }
                if (33 <= fraction && fraction <= 52)
                {
                    fraction = 50;
                }
                if (53 <= fraction && fraction <= 92)
                {
                    fraction = 75;
                }
                if (93 <= fraction)
                {
                    integer += 1;
                    fraction = 0;
                }
                break;
        }
        // Back to a double: 15.5 stays 15.5, 16.25 stays 16.25, and 14.125 (remainder 2, fraction
        // 12) becomes 14.0.
        return (integer * 100 + fraction) / 100.0;
    }

    internal unsafe static void* FreeCfcb(CFCB* a, uint b)
    {
        // Same destroy-then-maybe-free pattern as DeleteFileIo.
        DestroyFcb(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static int XP_WriteStr(ulong dwID, int SheetNo, int x, int y, sbyte* str)
    {
        // The plain writers fill in format number 15; the *2 forms take it explicitly.
        return XP_WriteStr2(dwID, SheetNo, x, y, str, 15);
    }

    internal unsafe static int XP_WriteStrW(ulong dwID, int SheetNo, int x, int y, char* str)
    {
        return XP_WriteStr2W(dwID, SheetNo, x, y, str, 15);
    }

    internal static int XP_WriteInt(ulong dwID, int SheetNo, int x, int y, int dt)
    {
        return XP_WriteInt2(dwID, SheetNo, x, y, dt, 15);
    }

    internal static int XP_WriteDouble(ulong dwID, int SheetNo, int x, int y, double dt)
    {
        return XP_WriteDouble2(dwID, SheetNo, x, y, dt, 15);
    }

    internal unsafe static int XP_WriteFunc(ulong dwID, int SheetNo, int x, int y, sbyte* str)
    {
        return XP_WriteFunc2(dwID, SheetNo, x, y, str, 15);
    }

    internal unsafe static int XP_WriteFuncW(ulong dwID, int SheetNo, int x, int y, char* str)
    {
        return XP_WriteFunc2W(dwID, SheetNo, x, y, str, 15);
    }

    internal unsafe static int XP_SetAttr2(ulong dwID, int SheetNo, int x, int y, CELLATTR_t* pCell)
    {
        // The final argument 1 sets the attribute for a single cell through the shared internal
        // routine.
        return SetCellAttrInternal(dwID, SheetNo, x, y, pCell, 1);
    }

    internal unsafe static int XP_SetAttrExt2(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, CELLATTR_t* pCell)
    {
        return SetCellAttrRangeInternal(dwID, SheetNo, sx, sy, ex, ey, pCell, 1);
    }

    internal unsafe static int XP_WriteFunc2(ulong dwID, int SheetNo, int x, int y, sbyte* str, int xfno)
    {
        // A null result pointer means no formula result is returned.
        return XP_WriteFunc3(dwID, SheetNo, x, y, str, xfno, null);
    }

    internal unsafe static int XP_WriteFunc2W(ulong dwID, int SheetNo, int x, int y, char* str, int xfno)
    {
        return XP_WriteFunc3W(dwID, SheetNo, x, y, str, xfno, null);
    }

    internal unsafe static int XL_SetAddSheet(int nSheetCnt)
    {
        // Adds nSheetCnt sheets to the current workbook; -3 when none is set.
        return (ezfcb == 0) ? (-3) : XP_SetAddSheet(ezfcb, nSheetCnt);
    }

    internal unsafe static int XL_SetDelSheet(int nSheetNo, int nSheetCnt)
    {
        return (ezfcb == 0) ? (-3) : XP_SetDelSheet(ezfcb, nSheetNo, nSheetCnt);
    }

    internal static int XP_BoxLine97(ulong dwID, int SheetNo, int sx, int sy, int ex, int ey, int LStyl, int Diag)
    {
        // Columns must lie in 0-255 and rows in 0-65535; otherwise -32 is returned before anything
        // is drawn.
        if (sx < 0 || sx >= 256 || ex < 0 || ex >= 256)
        {
            return -32;
        }
        if (sy < 0 || sy >= 65536 || ey < 0 || ey >= 65536)
        {
            return -32;
        }
        // Draws the four sides in turn, top along row sy, left along column sx, right along column
        // ex, bottom along row ey, and returns the first nonzero result, leaving later sides
        // undrawn.
        int result = XP_OverLine(dwID, SheetNo, sx, sy, ex, sy, LStyl);
        if (result != 0)
        {
            return result;
        }
        result = XP_LeftLine(dwID, SheetNo, sx, sy, sx, ey, LStyl);
        if (result != 0)
        {
            return result;
        }
        result = XP_RightLine(dwID, SheetNo, ex, sy, ex, ey, LStyl);
        if (result != 0)
        {
            return result;
        }
        result = XP_UnderLine(dwID, SheetNo, sx, ey, ex, ey, LStyl);
        if (result != 0)
        {
            return result;
        }
        // A positive Diag also draws a diagonal in every cell of the box, row by row; the first
        // failing cell stops the loop with its result.
        if (Diag > 0)
        {
            for (int y = sy; y < ey + 1; y++)
            {
                for (int x = sx; x < ex + 1; x++)
                {
                    result = XP_DiagLine(dwID, SheetNo, x, y, LStyl, Diag);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
        }
        return 0;
    }

    internal unsafe static void GetDefaultAdjustValues(ushort wID, uint* pValue1, uint* pValue2)
    {
        // Sets default adjust values for some shape ids; ids not listed leave both outputs
        // untouched, and most listed ids set only the first value.
        switch (wID)
        {
            case 114:
            case 130:
            case 146:
            case 178:
            case 258:
            case 354:
            case 370:
            case 2930:
                *pValue1 = 5400;
                break;
            case 34:
            case 338:
            case 2962:
                *pValue1 = 3600;
                break;
            case 162:
                *pValue1 = 6326;
                break;
            case 82:
            case 2946:
                *pValue1 = 10800;
                break;
            case 1042:
                *pValue1 = 18900;
                break;
            case 1538:
                *pValue1 = 17520;
                break;
            case 914:
            case 1346:
                *pValue1 = 2700;
                break;
            case 1362:
            case 1378:
            case 2978:
                *pValue1 = 1800;
                break;
            // These ids, and 210, 1058, 1090 and 1074 below, set both values.
            case 1394:
            case 1410:
                *pValue1 = 1800;
                *pValue2 = 10800;
                break;
            case 210:
                *pValue1 = 16200;
                *pValue2 = 5400;
                break;
            case 1058:
            case 1090:
                *pValue1 = 5400;
                *pValue2 = 5400;
                break;
            case 1074:
                *pValue1 = 18495;
                *pValue2 = 5400;
                break;
        }
    }

    internal static uint ResolveColor(uint dwIndex)
    {
        // The two special indices have bit 28 set, so they must be caught here before the bit-28
        // test below sends them to the grey path.
        if (268435457u == dwIndex || 268435473u == dwIndex)
        {
            // Bits 0 and 4 both set pick system colour 5; the other special index, with only bit 0
            // set, gets system colour 8.
            if ((dwIndex & 0x11) == 17)
            {
                return GetSysColor(5);
            }
            return GetSysColor(8);
        }
        // Any other index with bit 28 set goes to the grey computation.
        if (((dwIndex >> 28) & 1) == 1)
        {
            return ResolveGrayColor(dwIndex);
        }
        // With bit 27 set, the low 16 bits are kept and bit 24 is added.
        if (((dwIndex >> 27) & 1) != 0)
        {
            return (dwIndex & 0xFFFFu) | 0x1000000u;
        }
        // The bytes are repacked in the same order, so the result equals the low 24 bits of
        // dwIndex: 0x00123456 stays 0x00123456.
        byte red = (byte)(dwIndex & 0xFF);
        byte green = (byte)((dwIndex >> 8) & 0xFF);
        byte blue = (byte)((dwIndex >> 16) & 0xFF);
        return red | ((uint)green << 8) | ((uint)blue << 16);
    }

    internal static uint ResolveGrayColor(uint dwIndex)
    {
        // amount comes from bits 16-23 of the index and modifier from bits 8-15.
        ushort amount = (ushort)(dwIndex >> 16);
        byte modifier = (byte)((dwIndex >> 8) & 0xFF);
        amount &= 255;
        // Modifier 2 maps amount to 510 - amount, moving it into the upper half of the 0-510
        // range.
        if (2 == modifier)
        {
            amount = (ushort)(255 - amount + 255);
        }
        // The result is a value from 0 to 1000: amount 255 with modifier 0 gives 500, and amount 0
        // with modifier 2 gives 1000.
        double ratio = amount / 510.0;
        return (uint)(ratio * 1000.0);
    }

    internal unsafe static int GetCellAttrValue(CFCB* pfcb, int xfno)
    {
        // Reads the first 2 bytes of the attribute record for format xfno and widens them to int.
        return *(short*)GetCellAttrPtr(pfcb, xfno);
    }

    internal unsafe static int XL_GetSheetCount()
    {
        // Counts sheets of the current workbook; -3 when none is set.
        return (ezfcb == 0) ? (-3) : XP_GetSheetCount(ezfcb);
    }

    internal unsafe static int XL_CopySheet(int nSheetNo, int nInsertPos, sbyte* pszSheetName)
    {
        return (ezfcb == 0) ? (-3) : XP_CopySheet(ezfcb, nSheetNo, nInsertPos, pszSheetName);
    }

    internal unsafe static int XL_GetActiveSheet()
    {
        return (ezfcb == 0) ? (-3) : XP_GetActiveSheet(ezfcb);
    }

    internal unsafe static int XL_SetActiveSheet(int nSheetNo)
    {
        return (ezfcb == 0) ? (-3) : XP_SetActiveSheet(ezfcb, nSheetNo);
    }

    internal unsafe static int XL_GetLastX(int* x, int bDataOnly)
    {
        return (ezfcb == 0) ? (-3) : XP_GetLastX(ezfcb, x, bDataOnly);
    }

    internal unsafe static int XL_GetLastPos(int* x, int* y, int bDataOnly)
    {
        return (ezfcb == 0) ? (-3) : XP_GetLastPos(ezfcb, x, y, bDataOnly);
    }

    internal unsafe static int XL_GetCellAttr(int x, int y, int* xfno)
    {
        return (ezfcb == 0) ? (-3) : XP_GetCellAttr(ezfcb, x, y, xfno);
    }

    internal unsafe static int XL_RowDelete(int nSheetNo, int y, int dycnt)
    {
        return (ezfcb == 0) ? (-3) : XP_RowDelete(ezfcb, nSheetNo, y, dycnt);
    }

    internal unsafe static int XL_RowClear(int nSheetNo, int y, int dycnt)
    {
        return (ezfcb == 0) ? (-3) : XP_RowClear(ezfcb, nSheetNo, y, dycnt);
    }

    internal unsafe static int XL_RowInsert(int nSheetNo, int y, int dycnt)
    {
        return (ezfcb == 0) ? (-3) : XP_RowInsert(ezfcb, nSheetNo, y, dycnt);
    }

    internal unsafe static int XL_RowCopy(int nSheetNo, int sy, int dy)
    {
        return (ezfcb == 0) ? (-3) : XP_RowCopy(ezfcb, nSheetNo, sy, dy);
    }

    internal unsafe static int XL_RowClip(int nSheetNo, int sy)
    {
        // The clip forms copy to the module's clip area with no destination; a later paste call
        // places it.
        return (ezfcb == 0) ? (-3) : XP_RowClip(ezfcb, nSheetNo, sy);
    }

    internal unsafe static int XL_RowPaste(int nSheetNo, int dy)
    {
        return (ezfcb == 0) ? (-3) : XP_RowPaste(ezfcb, nSheetNo, dy);
    }

    internal unsafe static int XL_BlockClear(int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        return (ezfcb == 0) ? (-3) : XP_BlockClear(ezfcb, nSheetNo, sx, sy, dxcnt, dycnt);
    }

    internal unsafe static int XL_BlockCopy(int nSheetNo, int sx, int sy, int dxcnt, int dycnt, int tx, int ty)
    {
        return (ezfcb == 0) ? (-3) : XP_BlockCopy(ezfcb, nSheetNo, sx, sy, dxcnt, dycnt, tx, ty);
    }

    internal unsafe static int XL_BlockClip(int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        return (ezfcb == 0) ? (-3) : XP_BlockClip(ezfcb, nSheetNo, sx, sy, dxcnt, dycnt);
    }

    internal unsafe static int XL_BlockPaste(int nSheetNo, int dx, int dy)
    {
        return (ezfcb == 0) ? (-3) : XP_BlockPaste(ezfcb, nSheetNo, dx, dy);
    }

    internal unsafe static int XL_ColumnClear(int nSheetNo, int sx, int dxcnt)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnClear(ezfcb, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int XL_ColumnDelete(int nSheetNo, int sx, int dxcnt)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnDelete(ezfcb, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int XL_ColumnInsert(int nSheetNo, int sx, int dxcnt)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnInsert(ezfcb, nSheetNo, sx, dxcnt);
    }

    internal unsafe static int XL_ColumnCopy(int nSheetNo, int sx, int dx)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnCopy(ezfcb, nSheetNo, sx, dx);
    }

    internal unsafe static int XL_ColumnClip(int nSheetNo, int sx)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnClip(ezfcb, nSheetNo, sx);
    }

    internal unsafe static int XL_ColumnPaste(int nSheetNo, int dx)
    {
        return (ezfcb == 0) ? (-3) : XP_ColumnPaste(ezfcb, nSheetNo, dx);
    }

    internal unsafe static int XM_SetKeyWordW(char* pszKeyWord)
    {
        // Stores the key word and returns 0 in every case.
        SetKeyWord(pszKeyWord);
        return 0;
    }

    internal unsafe static int XM_IsKeyWordW(char* pszVarName)
    {
        // Returns whatever IsKeyWord reports for the name.
        return IsKeyWord(pszVarName);
    }

    internal unsafe static int XP_GetLastX(ulong dwID, int* x, int bDataOnly)
    {
        // Mode 1 with a null y pointer asks only for the last column.
        return GetLastPositionInternal(dwID, x, null, bDataOnly, 1);
    }

    internal unsafe static int XP_GetLastPos(ulong dwID, int* x, int* y, int bDataOnly)
    {
        // Mode 0 asks for both the last column and the last row.
        return GetLastPositionInternal(dwID, x, y, bDataOnly, 0);
    }

    internal static int XP_RowClip(ulong dwID, int nSheetNo, int sy)
    {
        // Copies with -1 as the destination row; XP_BlockClip and XP_ColumnClip pass -1 the same
        // way.
        return XP_RowCopy(dwID, nSheetNo, sy, -1);
    }

    internal static int XP_BlockClip(ulong dwID, int nSheetNo, int sx, int sy, int dxcnt, int dycnt)
    {
        return XP_BlockCopy(dwID, nSheetNo, sx, sy, dxcnt, dycnt, -1, -1);
    }

    internal static int XP_ColumnClip(ulong dwID, int nSheetNo, int sx)
    {
        return XP_ColumnCopy(dwID, nSheetNo, sx, -1);
    }

    internal static int XM_SetVarInsertMode(int nInsertMode)
    {
        // The mode is module-wide and affects every workbook.
        varInsertMode = nInsertMode;
        return varInsertMode;
    }

    internal static void XP_SetCulture(int nCulture)
    {
        // Module-wide culture setting, used by every workbook.
        g_nCulture = nCulture;
    }

    internal unsafe static void* FreeNameArea(CNameArea* a, uint b)
    {
        // Same destroy-then-maybe-free pattern as DeleteFileIo.
        DestroyNameArea(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static void ReleaseOneAreas(COneArea** pElements, ulong nElements)
    {
        for (ulong num = 0uL; num < nElements; num++)
        {
        }
    }

    internal unsafe static char* CopyWideMemory(char* _S1, char* _S2, ulong _N)
    {
        // _N counts wide characters; it is doubled into a byte count for memcpy.
        return (char*)CopyMemory(_S1, _S2, _N * 2);
    }

    internal unsafe static ATL.ComBstr* ClearComBstr(ATL.ComBstr* a)
    {
        *(long*)a = 0L;
        return a;
    }

    internal unsafe static CFileIO* CreateFileIo(CFileIO* a, sbyte* lpFileName, uint dwCreate, uint dwAccess)
    {
        // Opens only when a name is given; with null the object is initialised but no file is
        // opened.
        InitFileIo(a);
        if (lpFileName != null)
        {
            OpenFileIo(a, lpFileName, dwCreate, dwAccess);
        }
        return a;
    }

    internal unsafe static CFileIO* CreateFileIo(CFileIO* a, char* lpFileName, uint dwCreate, uint dwAccess)
    {
        InitFileIo(a);
        if (lpFileName != null)
        {
            OpenFileIo(a, lpFileName, dwCreate, dwAccess);
        }
        return a;
    }

    internal unsafe static uint GetFileModeFlags(CFileIO* a, uint mod)
    {
        // Modes 0, 1 and 2 pass through unchanged, and any other value becomes 0.
        switch (mod)
        {
            case 0:
                return 0u;
            case 1:
                return 1u;
            case 2:
                return 2u;
            default:
                return 0u;
        }
    }

    internal unsafe static void* FreeKeySub(CKeySub* a, uint b)
    {
        DestroyKeySub(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static void FreeDd(RawHeader* a)
    {
        // Frees the block held in the header's first field.
        FreeBlock(*(void**)a);
    }

    internal unsafe static tagFINDDATA* GetFindDataAt(RawHeader* a, int idx)
    {
        // Entries are 24 bytes apart, so index 2 starts 48 bytes past the base.
        return (tagFINDDATA*)(*(byte**)a + idx * 24L);
    }

    internal unsafe static void ReleaseList(List* a)
    {
        DestroyList(a);
    }

    internal unsafe static int RemoveListItem(List* a, short id)
    {
        // Removes by id with the remaining arguments set to 0 and null.
        return RemoveListItem(a, id, 0, null);
    }

    internal unsafe static void FreeListChain(List* a, ListChain_t* frep)
    {
        // The chain node is released with C runtime free.
        FreeBlock(frep);
    }

    internal unsafe static int InsertListChain(List* a, ListChain_t* prvp, ListChain_t* redp, ListChain_t* newp)
    {
        *(ListChain_t**)newp = redp;
        return LinkListChain(a, prvp, newp);
    }

    internal unsafe static CCtrlBaseEx* ResetCtrlBaseEx(CCtrlBaseEx* a)
    {
        // The extended control is reset through the base initialiser on the same memory.
        InitCtrlBase((CCtrlBase*)a);
        return a;
    }

    internal static void NoOpVoid()
    {
    }

    internal static void NoOpFlag(int bAppend)
    {
    }

    internal static void NoOpAction()
    {
    }

    internal unsafe static void NoOpListEx(ListEx* a)
    {
    }

    internal unsafe static void NoOpListExFree(ListEx* a)
    {
    }

    internal unsafe static void* FreeMxTable(CMXTbl* a, uint b)
    {
        DestroyMxTable(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static int ClearBlockEx(ListEx* a, int sx, int sy, int dxcnt, int dycnt, int dx, int dy)
    {
        int result;
        // Clips the block first and stops on failure; dx or dy of -1 means clip only, otherwise
        // the block is pasted at (dx, dy).
        int clipResult = ClipBlockEx(a, sx, sy, dxcnt, dycnt);
        if (clipResult != 0)
        {
            result = clipResult;
        }
        else if (dx == -1 || dy == -1)
        {
            result = clipResult;
        }
        else
        {
            result = PasteBlockEx(a, dx, dy, null);
        }
        return result;
    }

    internal unsafe static int ClearRowEx(ListEx* a, int sy)
    {
        // Clears columns 0-255 of one row, the full column range that XP_BoxLine97 accepts.
        return ClearAreaEx(a, 0, sy, 256, 1);
    }

    internal unsafe static int ShiftRowEx(ListEx* a, int sy)
    {
        // Calls InsertRowEx with a final 0, where the one-argument InsertRowEx passes 1.
        return InsertRowEx(a, sy, 0);
    }

    internal unsafe static int CopyRowEx(ListEx* a, int sy, int dy)
    {
        int result;
        // The row is clipped first; no paste happens when dy is -1 or equal to sy.
        int clipResult = ClipRowEx(a, sy);
        if (clipResult != 0)
        {
            result = clipResult;
        }
        else if (dy == -1 || sy == dy)
        {
            result = clipResult;
        }
        else
        {
            result = PasteRowEx(a, dy);
        }
        return result;
    }

    internal unsafe static int InsertRowEx(ListEx* a, int sy)
    {
        return InsertRowEx(a, sy, 1);
    }

    internal unsafe static int ClearColumnEx(ListEx* a, int sx)
    {
        // Clears one column over all 65536 rows.
        return ClearAreaEx(a, sx, 0, 1, 65536);
    }

    internal unsafe static int DeleteColumnEx(ListEx* a, int sx, int dxcnt)
    {
        // Deletes dxcnt whole columns, covering all 65536 rows.
        return DeleteAreaEx(a, sx, 0, dxcnt, 65536);
    }

    internal unsafe static int CopyColumnEx(ListEx* a, int sx, int dx)
    {
        int result;
        // Same clip-then-paste rule as CopyRowEx, skipped when dx is -1 or equal to sx.
        int clipResult = ClipColumnEx(a, sx);
        if (clipResult != 0)
        {
            result = clipResult;
        }
        else if (dx == -1 || dx == sx)
        {
            result = clipResult;
        }
        else
        {
            result = PasteColumnEx(a, dx);
        }
        return result;
    }

    internal unsafe static int InsertColumnEx(ListEx* a, int sx, int dxcnt)
    {
        // Passes 1 as the final InsertColumnEx argument.
        return InsertColumnEx(a, sx, dxcnt, 1);
    }

    internal unsafe static int AdjustColumnRef(int sx, int dxcnt, int rx, byte* px, int bCheckOnly, int bEndArea)
    {
        // Returns 2 when the column lies inside the removed range [sx, sx + dxcnt), 1 when it was
        // shifted, 0 when untouched; bCheckOnly 0 also rewrites it.
        if (*px >= sx && *px < sx + dxcnt)
        {
            if (bCheckOnly == 0)
            {
                int newX = *px;
                // Moves back by the distance into the range plus one, capped at dxcnt: with sx 3,
                // dxcnt 2 and x 4 the move is 2, giving 2.
                int shift = *px - sx + 1;
                if (shift > dxcnt)
                {
                    shift = dxcnt;
                }
                newX -= shift;
                // Start references are clamped to sx, so 2 becomes 3; end references (bEndArea
                // set) keep 2 and end before the gap.
                if (bEndArea == 0 && newX < sx)
                {
                    newX = sx;
                }
                *(sbyte*)px = (sbyte)newX;
            }
            return 2;
        }
        // Having failed the first test, x is at or past sx + dxcnt here, so it moves back by
        // dxcnt: x 7 with sx 3 and dxcnt 2 becomes 5.
        if (dxcnt > 0 && *px > sx)
        {
            if (bCheckOnly == 0)
            {
                *(sbyte*)px = (sbyte)(*px - dxcnt);
            }
            return 1;
        }
        // With no removed columns, only the offset rx applies to references at or after sx, e.g.
        // for moves or insertions.
        if (*px >= sx && rx != 0)
        {
            int movedX = *px + rx;
            // A move outside 0-255 reports 2 and leaves the value unchanged.
            if (movedX < 0 || movedX >= 256)
            {
                return 2;
            }
            if (bCheckOnly == 0)
            {
                *(sbyte*)px = (sbyte)movedX;
            }
            return 1;
        }
        return 0;
    }

    internal unsafe static int AdjustRowRef(int sy, int dycnt, int ry, ushort* py, int bCheckOnly, int bEndArea)
    {
        // Same codes as AdjustColumnRef, but a row inside the range moves back by the full dycnt:
        // sy 5, dycnt 4 and y 6 give 2, clamped to 5 for start references.
        if (*py >= sy && *py < sy + dycnt)
        {
            if (bCheckOnly == 0)
            {
                int newY = *py;
                newY -= dycnt;
                if (bEndArea == 0 && newY < sy)
                {
                    newY = sy;
                }
                *py = (ushort)newY;
            }
            return 2;
        }
        // Rows past the range move back by dycnt; the extra y > 0 test keeps row 0 unchanged.
        if (dycnt > 0 && *py >= sy && *py > 0)
        {
            if (bCheckOnly == 0)
            {
                *py = (ushort)(*py - dycnt);
            }
            return 1;
        }
        // The offset path keeps rows within 0-65535 and reports 2 otherwise.
        if (*py >= sy && ry != 0)
        {
            int movedY = *py + ry;
            if (movedY < 0 || movedY >= 65536)
            {
                return 2;
            }
            if (bCheckOnly == 0)
            {
                *py = (ushort)movedY;
            }
            return 1;
        }
        return 0;
    }

    internal unsafe static int AdjustRangeRef(ListEx* a, int sx, int sy, int dxcnt, int dycnt, int rx, int ry, short typ, short* x1, short* y1, short* x2, short* y2)
    {
        int result = 0;
        // Always 0 here, so this routine rewrites the references as well as classifying them.
        int bCheckOnly = 0;
        switch (typ)
        {
            // Type 58 carries one point, so a hit on either coordinate reports 2.
            case 58:
            {
                int colResult = AdjustColumnRef(sx, dxcnt, rx, (byte*)x1, bCheckOnly, 0);
                if (colResult != 0)
                {
                    result = 1;
                }
                int rowResult = AdjustRowRef(sy, dycnt, ry, (ushort*)y1, bCheckOnly, 0);
                if (rowResult != 0)
                {
                    result = 1;
                }
                if (2 == colResult || 2 == rowResult)
                {
                    return 2;
                }
                if (colResult != 0 || rowResult != 0)
                {
                    return 1;
                }
                return result;
            }
            // Type 59 carries two corners; start corners are clamped, end corners are not.
            case 59:
            {
                int x1Result = AdjustColumnRef(sx, dxcnt, rx, (byte*)x1, bCheckOnly, 0);
                if (x1Result != 0)
                {
                    result = 1;
                }
                int y1Result = AdjustRowRef(sy, dycnt, ry, (ushort*)y1, bCheckOnly, 0);
                if (y1Result != 0)
                {
                    result = 1;
                }
                int x2Result = AdjustColumnRef(sx, dxcnt, rx, (byte*)x2, bCheckOnly, 1);
                if (x2Result != 0)
                {
                    result = 1;
                }
                int y2Result;
                // An end row strictly inside the removed rows is moved back by its distance from
                // sy plus one: sy 5, dycnt 4 and y2 7 give 4, just before the gap.
                if (*y2 > sy && *y2 < sy + dycnt)
                {
                    y2Result = AdjustRowRef(sy, *y2 - sy + 1, ry, (ushort*)y2, bCheckOnly, 1);
                    if (y2Result != 0)
                    {
                        result = 1;
                    }
                }
                else
                {
                    y2Result = AdjustRowRef(sy, dycnt, ry, (ushort*)y2, bCheckOnly, 1);
                    if (y2Result != 0)
                    {
                        result = 1;
                    }
                }
                // An area is reported as 2 only when both columns or both rows fell inside the
                // removed range.
                if (2 == x1Result && 2 == x2Result || 2 == y1Result && 2 == y2Result)
                {
                    return 2;
                }
                if (x1Result != 0 || y1Result != 0 || x2Result != 0 || y2Result != 0)
                {
                    return 1;
                }
                break;
            }
        }
        // Types other than 58 and 59 return 0 and are left untouched.
        return result;
    }

    internal unsafe static long GetTime64Alt(long* _Time)
    {
        // Same as GetTime64Value.
        return _time64(_Time);
    }

    internal unsafe static CMXTblBase* ResetMxTableBase(CMXTblBase* a)
    {
        // Zeroes the first 256 bytes of the table base.
        memset(a, 0, 256uL);
        return a;
    }

    internal unsafe static void NoOpParent(CMXParent* a)
    {
    }

    internal unsafe static void* FreeMxTableX(CMXTblX* a, uint b)
    {
        // Same destroy-then-maybe-free pattern as DeleteFileIo, as is FreeMxTableY below.
        DestroyMxTableX(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static void* FreeMxTableY(CMXTblY* a, uint b)
    {
        DestroyMxTableY(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static void ClearNameArea(CNameArea* a)
    {
        // Deletes each stored object before clearing the array, so the array never holds freed
        // pointers after this returns.
        int count = (int)GetEntryCount((ATL.ComEntryRecord*)a);
        for (int i = 0; i < count; i++)
        {
            delete(*(void**)GetEntryAt((ATL.ComEntryRecord*)a, (ulong)i));
        }
        ClearEntries((ATL.ComEntryRecord*)a);
    }

    internal unsafe static int DeleteNameAt(CNameArea* a, int pos)
    {
        int count = (int)GetEntryCount((ATL.ComEntryRecord*)a);
        // Positions outside 0 to count - 1 return 0 and change nothing.
        if (count <= pos)
        {
            return 0;
        }
        if (pos < 0)
        {
            return 0;
        }
        // The object is deleted before its slot is removed, and the area is then refreshed; 1
        // means deleted.
        delete(*(void**)GetEntryAt((ATL.ComEntryRecord*)a, (ulong)pos));
        RemoveEntriesAt((ATL.ComEntryRecord*)a, (ulong)pos, 1uL);
        RefreshNameArea(a);
        return 1;
    }

    internal unsafe static void ClearEntries(ATL.ComEntryRecord* a)
    {
        // Removes from index 0 with a count of -1, which covers all entries.
        RemoveEntries(a, 0uL, -1);
    }

    internal unsafe static void ClearEntriesEx(ATL.ComObjectEntry* a)
    {
        RemoveObjectEntries(a, 0uL, -1);
    }

    internal unsafe static void CopyOneAreas(COneArea** pDest, COneArea** pSrc, ulong nElements)
    {
        // Element arrays are copied as 8-byte pointers, so nElements * 8 bytes are moved, with the
        // same count as the destination bound.
        CopyMemorySafe(pDest, nElements * 8, pSrc, nElements * 8);
    }

    internal unsafe static void CopyNameAreas(CNameArea** pDest, CNameArea** pSrc, ulong nElements)
    {
        CopyMemorySafe(pDest, nElements * 8, pSrc, nElements * 8);
    }

    internal unsafe static void ReleaseNameAreas(CNameArea** pElements, ulong nElements)
    {
        for (ulong num = 0uL; num < nElements; num++)
        {
        }
    }

    internal unsafe static void CopyMemorySafe(void* _S1, ulong _S1max, void* _S2, ulong _N)
    {
        // Any nonzero code from memmove_s other than 80 turns into an ATL exception.
        CheckMemoryResult(memmove_s(_S1, _S1max, _S2, _N));
    }

    internal static int CheckMemoryResult(int nError)
    {
        // Codes 0 and 80 pass; 12, 22 and 34 each map to a particular HRESULT, and any other code
        // to a general one.
        switch (nError)
        {
            case 0:
            case 80:
                break;
            case 12:
                ThrowAtlException(-2147024882);
                break;
            case 22:
            case 34:
                ThrowAtlException(-2147024809);
                break;
            default:
                ThrowAtlException(-2147467259);
                break;
        }
        return nError;
    }

    internal unsafe static void* NewAtAddress(ulong __unnamed000, void* _Where)
    {
        // Placement form: it returns the given address and allocates nothing.
        return _Where;
    }

    internal unsafe static void FreePageBreak(CPageBreak* a)
    {
        // Frees the page-break array held in the first field.
        FreeBlock(*(void**)a);
    }

    internal unsafe static void* AllocateCtrlArea(CCtrlBaseEx* a, int AreaSize, void* srcArea)
    {
        // Allocates and fills the area as AllocateCopyArea does, then registers it with the
        // control base.
        return AddArea((CCtrlBase*)a, AllocateCopyArea(a, AreaSize, srcArea));
    }

    internal unsafe static int CompareTypes(TSikiCnv* a, uint type1, uint type2)
    {
        // Ranks each type into groups 0-6 and returns the difference, so a negative result orders
        // type1 first: 8 against 7 gives 1 - 5 = -4.
        int result = 0;
        int result2 = 0;
        if (21 == type1)
        {
            result = 0;
        }
        if (8 == type1)
        {
            result = 1;
        }
        if (type1 >= 9 && type1 <= 14)
        {
            result = 2;
        }
        if (3 == type1 || 4 == type1)
        {
            result = 3;
        }
        if (5 == type1 || 6 == type1)
        {
            result = 4;
        }
        if (7 == type1)
        {
            result = 5;
        }
        if (0x10000 == type1)
        {
            result = 6;
        }
        if (21 == type2)
        {
            result2 = 0;
        }
        if (8 == type2)
        {
            result2 = 1;
        }
        if (type2 >= 9 && type2 <= 14)
        {
            result2 = 2;
        }
        if (3 == type2 || 4 == type2)
        {
            result2 = 3;
        }
        if (5 == type2 || 6 == type2)
        {
            result2 = 4;
        }
        if (7 == type2)
        {
            result2 = 5;
        }
        if (0x10000 == type2)
        {
            result2 = 6;
        }
        // Types not listed rank 0, the same as 21.
        return result - result2;
    }

    internal unsafe static void FreeVarName(CVarName* a)
    {
        // Destroys through the extended control base.
        DestroyCtrlBaseEx((CCtrlBaseEx*)a);
    }

    internal unsafe static CRefSheet* ResetRefSheet(CRefSheet* a)
    {
        ResetCtrlBaseEx((CCtrlBaseEx*)a);
        return a;
    }

    internal unsafe static void FreeRefSheet(CRefSheet* a)
    {
        DestroyCtrlBaseEx((CCtrlBaseEx*)a);
    }

    internal unsafe static void* FreeScb(CSCB* a, uint b)
    {
        DestroyScb(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static CSCB* GetScbBySheet(CSCBCtrl* a, int nSheetNo)
    {
        // Returns the sheet block for nSheetNo, creating it if needed.
        return GetOrCreateScb(a, nSheetNo);
    }

    internal unsafe static void InsertScbRange(CSCBCtrl* a, uint dwIndex, uint dwCount)
    {
        // Inserts dwCount slots at dwIndex, then creates a block for each new index from dwIndex
        // to dwIndex + dwCount - 1.
        InsertAreas((CCtrlBase*)a, dwIndex, dwCount);
        for (uint i = 0u; i < dwCount; i++)
        {
            GetOrCreateScb(a, (int)(dwIndex + i));
        }
    }

    internal unsafe static CFCBCtrl* ResetFcbCtrl(CFCBCtrl* a)
    {
        InitCtrlBase((CCtrlBase*)a);
        return a;
    }

    internal unsafe static CFCB* GetFcbByHandle(CFCBCtrl* a, uint dwHandle)
    {
        // Handles are looked up as areas of the control base.
        return (CFCB*)GetArea((CCtrlBase*)a, dwHandle);
    }

    internal unsafe static CFCB* GetFcbByHandleAlt(CFCBCtrl* a, uint dwHandle)
    {
        return GetFcbByHandle(a, dwHandle);
    }

    internal unsafe static void RemoveFcb(CFCBCtrl* a, uint dwIndex)
    {
        // Removes the area at the given index from the control base.
        RemoveArea((CCtrlBase*)a, dwIndex);
    }

    internal unsafe static int WriteRecord(CSerializer* a, short recid, int extno, sbyte* szStr, int type)
    {
        // The ANSI length includes the terminator: "AB" is written as 3 bytes.
        return WriteRecord(a, recid, extno, lstrlenA(szStr) + 1, (void*)szStr, type);
    }

    internal unsafe static int WriteRecord(CSerializer* a, short recid, int extno, char* wszStr, int type)
    {
        // The wide length counts the terminator and doubles to bytes: "AB" is written as 6 bytes.
        return WriteRecord(a, recid, extno, (int)((wcslen(wszStr) + 1) * 2), (void*)wszStr, type);
    }

    internal unsafe static int WriteRecord(CSerializer* a, short recid, int extno, CBuffer* dt)
    {
        // A buffer is written with its full size and type -1.
        return WriteRecord(a, recid, extno, GetBufferSize(dt), (void*)GetBytePtr(dt), -1);
    }

    internal unsafe static void FreeGn(ATL.ComGuidRecord* a)
    {
        RemoveGuidRecords(a, 0uL, -1);
    }

    internal unsafe static void ReleaseSerRecs(_SERREC** pElements, ulong nElements)
    {
        for (ulong num = 0uL; num < nElements; num++)
        {
        }
    }

    internal unsafe static void CopySerRecs(_SERREC** pDest, _SERREC** pSrc, ulong nElements)
    {
        CopyMemorySafe(pDest, nElements * 8, pSrc, nElements * 8);
    }

    internal unsafe static void* FreeTblTool(CTblTool* a, uint b)
    {
        DestroyTblTool(a);
        if ((b & 1) != 0)
        {
            delete((void*)a);
        }
        return (void*)a;
    }

    internal unsafe static int WriteTemporaryData(CXlsTemporaryFile* a, void* pData, uint dwSize)
    {
        // Begin, append and end must all succeed; the first one that returns 0 makes this return 0
        // and skips the rest.
        if (BeginTemporaryWrite(a, 0) == 0)
        {
            return 0;
        }
        if (AppendTemporaryData(a, pData, dwSize) == 0)
        {
            return 0;
        }
        return EndTemporaryWrite(a);
    }

    internal unsafe static int WriteTemporaryString(CXlsTemporaryFile* a, sbyte* pData)
    {
        // Writes the string without its terminator, since strlen excludes it.
        return WriteTemporaryBytes(a, (void*)pData, (uint)strlen(pData));
    }

    internal unsafe static int DeleteFile(sbyte* lpFileName)
    {
        // Forwards to the ANSI DeleteFileA import.
        return DeleteFileA(lpFileName);
    }

    internal unsafe static uint GetTempFileName(sbyte* lpPathName, sbyte* lpPrefixString, uint uUnique, sbyte* lpTempFileName)
    {
        // ANSI form; the wide GetTempFileNameW import is separate.
        return GetTempFileNameA(lpPathName, lpPrefixString, uUnique, lpTempFileName);
    }

    internal unsafe static char* ConvertAnsiToWide(TUnicnv* a, sbyte* lpStr)
    {
        // Null input returns null and leaves the previously held buffer in place.
        if (lpStr == null)
        {
            return null;
        }
        // The previous result is freed first, so only the latest conversion is held and pointers
        // returned earlier stop being valid.
        FreeBlock(*(void**)a);

        // Code page 0 is the system default ANSI code page; -1 includes the terminator, so the
        // count covers it.
        int length = MultiByteToWideChar(0u, 0u, lpStr, -1, null, 0);
        ulong charCount = (ulong)length;
        // The byte count is twice the character count, saturating to ulong.MaxValue instead of
        // wrapping, so an impossible size makes malloc fail rather than return a small block.
        ulong byteCount = ((charCount <= long.MaxValue) ? (charCount * 2) : ulong.MaxValue);

        char* buffer = (char*)AllocateMemory(byteCount);
        *(char**)a = buffer;

        // Converts into the new buffer, with the count from the sizing call as its capacity.
        MultiByteToWideChar(0u, 0u, lpStr, -1, *(char**)a, length);
        return *(char**)a;
    }

    internal unsafe static int ConvertAnsiToWideBuffer(char* BiffString, sbyte* lpStr, int nBytes)
    {
        // nBytes serves both as the input byte count and as the output capacity in characters.
        return MultiByteToWideChar(0u, 0u, lpStr, nBytes, BiffString, nBytes);
    }

    internal unsafe static int ConvertUnicodeToAscii(TUnicnv* a, sbyte* lpStr, char* BiffString, int nChrCnt)
    {
        // Passes 0 and -1 as the last two UNICODEtoASCII arguments; a is not read.
        return UNICODEtoASCII(lpStr, BiffString, nChrCnt, 0, -1);
    }

    internal unsafe static int WriteUnicodeString(CBiffString* a, void* BiffString, int nChrCnt)
    {
        // Sizes the buffer to two bytes per character plus one before converting into it.
        AllocateBuffer((CBuffer*)a, nChrCnt * 2 + 1, 0);

        return UNICODEtoASCII(*(sbyte**)a, (char*)BiffString, nChrCnt, 1, -1);
    }

    internal unsafe static CVarName* ResetVarName(CVarName* a)
    {
        // Resets through the extended control base on the same memory.
        ResetCtrlBaseEx((CCtrlBaseEx*)a);
        return a;
    }
}
