/*
 * Holds three native wide-string credentials in static fields and uses them to drive a
 * DotNetOpenAuth NativeApplicationClient for a native YouTubeEngine structure. The static
 * constructor fills the credentials with defaults, and SetCredentials can replace them. YTInitApi
 * clears the engine status, stores a copy of a URL and creates the client, pinning it with a
 * GCHandle whose pointer is written at byte offset 52 of the engine. YTCalLoginUrl reads that
 * pointer back to build a login URL, so YTInitApi must run first on the same engine. Every native
 * string here comes from malloc through String2wstr and is released with FreeNative.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using DotNetOpenAuth.OAuth2;

internal partial class Module1
{
    /// <summary>
    /// Each of kk, ki and kg holds a buffer from String2wstr, so it must be released with
    /// FreeNative before being replaced, as SetCredentials does.
    /// </summary>
    internal unsafe static char* kk;
    internal unsafe static char* ki;
    internal unsafe static char* kg;

    /// <summary>
    /// Runs once before the type is first used, so the credential fields are filled even if
    /// SetCredentials is never called.
    /// </summary>
    static Module1()
    {
        InitDefaultClientId();
        InitDefaultClientSecret();
        InitDefaultApiKey();
    }

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static unsafe char* lstrcpyW(char* lpString1, char* lpString2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static unsafe void OutputDebugStringW(char* lpOutputString);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static uint GetCurrentThreadId();

    /// <summary>
    /// AllocNative and FreeNative are the C runtime malloc and free, and every buffer in this class
    /// is allocated and freed through this pair.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", EntryPoint="malloc", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    internal extern static unsafe void* AllocNative(uint size);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("msvcrt.dll", EntryPoint="free", CallingConvention=CallingConvention.Cdecl, SetLastError=true)]
    internal extern static unsafe void FreeNative(void* ptr);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    [SuppressUnmanagedCodeSecurity]
    internal extern static unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, SetLastError=true)]
    internal extern static void Sleep(uint dwMilliseconds);

    internal unsafe static void AuthorizationInfoDestroy([In] tag_YT_AuthorizationInfo* t)
    {
    }

    /// <summary>
    /// Initializes the caller's storage in place as a Win32 critical section and returns the same
    /// pointer; each create must be paired with CritSecDestroy once no thread holds the lock.
    /// </summary>
    internal unsafe static CSocialCritSec* CritSecCreate(CSocialCritSec* t)
    {
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)t);
        return t;
    }

    internal unsafe static void CritSecDestroy(CSocialCritSec* t)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)t);
    }

    internal unsafe static void CritSecLock(CSocialCritSec* t)
    {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)t);
    }

    internal unsafe static void CritSecUnlock(CSocialCritSec* t)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)t);
    }

    /// <summary>
    /// Saves plock in t and then enters it, and AutoLockDestroy leaves that saved lock, so the two
    /// calls must be paired on the same thread while plock stays valid.
    /// </summary>
    internal unsafe static CSocialAutoLock* AutoLockCreate(CSocialAutoLock* t, CSocialCritSec* plock)
    {
        t->plock = plock;
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)plock);
        return t;
    }

    internal unsafe static void AutoLockDestroy(CSocialAutoLock* t)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)t->plock);
    }

    /// <summary>
    /// Returns null for null input and otherwise a malloc'd, null-terminated UTF-16 copy of (Length
    /// + 1) * 2 bytes. For "abc" the count is 4, which is shifted to 8 bytes: three characters and
    /// the terminator.
    /// </summary>
    internal unsafe static char* String2wstr(string strSrc)
    {
        if (strSrc == null)
        {
            return null;
        }
        int num;
        char* chrPtr;
        uint length = (uint)(strSrc.Length + 1);
        // Doubling a count above int.MaxValue would overflow, so such counts are clamped to
        // uint.MaxValue instead.
        if (length <= int.MaxValue)
        {
            length = length << 1;
        }
        else
        {
            length = uint.MaxValue;
        }
        chrPtr = (char*)AllocNative(length);
        num = 0;
        // Copies one char per step. For an empty string the loop is skipped and num stays 0, so
        // only the terminator is written.
        if (0 < strSrc.Length)
        {
            do
            {
                chrPtr[num] = strSrc[num];
                num = num + 1;
            }
            while (num < strSrc.Length);
        }
        chrPtr[num] = '\0';
        return chrPtr;
    }

    internal unsafe static void InitDefaultClientId()
    {
        Module1.kk = Module1.String2wstr("YOUR_CLIENT_ID.apps.googleusercontent.com");
    }

    internal unsafe static void InitDefaultClientSecret()
    {
        Module1.ki = Module1.String2wstr("YOUR_CLIENT_SECRET");
    }

    internal unsafe static void InitDefaultApiKey()
    {
        Module1.kg = Module1.String2wstr("YOUR_API_KEY");
    }

    /// <summary>
    /// If any pointer is null, returns false and leaves the old values in place. Otherwise it frees
    /// all three buffers and stores fresh copies, so callers keep ownership of the strings they
    /// pass in.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool SetCredentials(char* clientID, char* clientSecret, char* APIKey)
    {
        bool result;
        if ((clientID != null) && (clientSecret != null) && (APIKey != null))
        {
            if (Module1.kk != null)
                FreeNative(Module1.kk);
            Module1.kk = null;

            if (Module1.ki != null)
                FreeNative(Module1.ki);
            Module1.ki = null;

            if (Module1.kg != null)
                FreeNative(Module1.kg);
            Module1.kg = null;

            // new string(char*) reads up to the first null char, and String2wstr then makes the
            // copy that this class owns.
            Module1.kk = String2wstr(new string(clientID));
            Module1.ki = String2wstr(new string(clientSecret));
            Module1.kg = String2wstr(new string(APIKey));

            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Builds the client from the current kk and ki, so credentials set after this call do not
    /// reach an existing client.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool CreateAuthClient(YouTubeEngine* t)
    {
        NativeApplicationClient client = new NativeApplicationClient(GoogleAuthenticationServer.Description,
            new string(Module1.kk), new string(Module1.ki));

        // The GCHandle keeps the managed client alive while only the native engine refers to it.
        // Its pointer is stored at offset 52, where GetAuthClient later reads it.
        GCHandle h = GCHandle.Alloc(client);

        *(void**)((byte*)t + 52) = GCHandle.ToIntPtr(h).ToPointer();

        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool CalcLoginUrl(YouTubeEngine* t, [Out] char* pLoginUrl)
    {
        NativeApplicationClient client;
        char* ptr;

        List<string> scopes = new List<string>();
        scopes.Add("https://gdata.youtube.com");

        IAuthorizationState state = new AuthorizationState(scopes);
        state.Callback = new Uri("http://localhost/oauth2callback");

        // Reads back the handle that CreateAuthClient stored at the same offset. If YTInitApi
        // never ran, the pointer found there decides what happens.
        client = GetAuthClient(*(void**)((byte*)t + 52));

        // The request carries the gdata.youtube.com scope and the localhost callback. The URL is
        // copied into the caller's buffer, which must hold every char plus the terminator. The
        // temporary copy is then freed.
        ptr = String2wstr(client.RequestUserAuthorization(state).AbsoluteUri);
        lstrcpyW(pLoginUrl, ptr);

        if (ptr != null)
            FreeNative(ptr);

        return true;
    }

    /// <summary>
    /// Returns false only when hYoutube is null. Otherwise it resets status to 0 and returns the
    /// result of vk.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool YTInitApi(void* hYoutube, char* pLasURL)
    {
        bool bRet = false;
        if (hYoutube != null)
        {
            va((YouTubeEngine*)hYoutube, 0);
            bRet = vk((YouTubeEngine*)hYoutube, pLasURL);
        }
        return bRet;
    }

    /// <summary>
    /// Follows the same pattern as YTInitApi: rejects a null handle, clears status, then builds the
    /// URL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool YTCalLoginUrl(void* hYoutube, [Out] char* pLoginUrl)
    {
        bool bRet = false;
        if (hYoutube != null)
        {
            va((YouTubeEngine*)hYoutube, 0);
            bRet = CalcLoginUrl((YouTubeEngine*)hYoutube, pLoginUrl);
        }

        return bRet;
    }

    // Records code as the engine's last status; 0 means no error.
    internal unsafe static void va(YouTubeEngine* t, int code)
    {
        t->status = code;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool vk(YouTubeEngine* t, char* pLasURL)
    {
        // The engine owns one native copy of pLasURL; an earlier call's copy is freed first.
        if (t->lasUrl != null)
            FreeNative(t->lasUrl);
        t->lasUrl = String2wstr(new string(pLasURL));

        // Rebuilds the auth client each time a URL is stored. The result is true on every path in
        // CreateAuthClient.
        return CreateAuthClient(t);
    }

    /// <summary>
    /// A null handle gives a null client. Otherwise the GCHandle is resolved, and the cast throws
    /// if its target is not a NativeApplicationClient.
    /// </summary>
    internal unsafe static NativeApplicationClient GetAuthClient(void* pHandle)
    {
        object target = null;
        if (pHandle != null)
        {
            target = GCHandle.FromIntPtr(new IntPtr(pHandle)).Target;
        }

        return (NativeApplicationClient)target;
    }
}
