using System.Runtime.InteropServices;

// The engine state behind a handle; a caller zeroes one and passes its address. Bytes 52 to 59
// hold the auth client's GCHandle, which CreateAuthClient writes and CalcLoginUrl reads.
[StructLayout(LayoutKind.Explicit, Size = 60)]
internal unsafe struct YouTubeEngine
{
    [FieldOffset(0)]
    internal int status;

    [FieldOffset(8)]
    internal char* lasUrl;
}

internal struct tag_YT_AuthorizationInfo
{
}

// Windows' critical section as kernel32 sees it, at its 64-bit size.
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct _RTL_CRITICAL_SECTION
{
}

internal struct CSocialCritSec
{
    internal _RTL_CRITICAL_SECTION section;
}

internal unsafe struct CSocialAutoLock
{
    internal CSocialCritSec* plock;
}
