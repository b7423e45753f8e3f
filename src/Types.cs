using System.Runtime.InteropServices;

// Native-layout blocks of the 32-bit module. They have no fields: the code reaches every field by
// byte offset, so only the size is given.

namespace std
{
    /// <summary>
    /// The narrow string: text or heap pointer at 4, size at 20, capacity at 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    public struct basic_string { }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    public struct _String_val { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    public struct allocator { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    public struct a { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct _Timevec { }

    /// <summary>
    /// The address of the locale's implementation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct locale { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct _Lockit { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    public struct _String_base { }
}

/// <summary>
/// A directory listing, laid out as OpenDirectory's comment says.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 864)]
public struct DIR { }

/// <summary>
/// Name at 0, name length at 264, mode at 268.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 272)]
public struct dirent { }

/// <summary>
/// Attributes at 0, cFileName at 44.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 320)]
public struct _WIN32_FIND_DATAA { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct _SECURITY_ATTRIBUTES { }

[StructLayout(LayoutKind.Sequential, Size = 68)]
public struct _STARTUPINFOA { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _PROCESS_INFORMATION { }
