/*
 * Tests drive the 32-bit module through raw pointers and byte offsets: listing a real temporary
 * folder, the error codes of the directory calls, narrow-string growth and search, locale copying
 * and time-vector moves. C and Text move text across the boundary, and the dirent fields are read
 * at the offsets given on the dirent struct.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// Gives a null-terminated ANSI copy in unmanaged memory, the sbyte* form the module's
    /// functions take.
    /// </summary>
    static sbyte* C(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

    static string Text(sbyte* text) => Marshal.PtrToStringAnsi((IntPtr)text);

    [Fact]
    public void ListsAFolder()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "file.txt"), "x");
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        // The link to /dev/null should be listed with mode 8192, the value Example prints as a
        // device.
        File.CreateSymbolicLink(Path.Combine(folder, "null"), "/dev/null");

        DIR* dir = Module.OpenDirectory(C(folder));
        Assert.True(dir != null);
        var entries = new Dictionary<string, (int, int)>();
        dirent* entry;
        while ((entry = Module.ReadDirectory(dir)) != null)
        {
            // Each name maps to the ints at bytes 264 and 268; for example "." gives (1, 16384)
            // and "file.txt" gives (8, 32768).
            entries[Text((sbyte*)entry)] = (*(int*)((byte*)entry + 264), *(int*)((byte*)entry + 268));
        }
        Assert.Equal(new Dictionary<string, (int, int)>
        {
            ["."] = (1, 16384), [".."] = (2, 16384), ["file.txt"] = (8, 32768), ["sub"] = (3, 16384), ["null"] = (4, 8192),
        }, entries);
        // Reading after the last entry still gives null, and closing returns 0.
        Assert.True(Module.ReadDirectory(dir) == null);
        Assert.Equal(0, Module.CloseDirectory(dir));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void DirectoryErrorsSetErrno()
    {
        Assert.True(Module.OpenDirectory(null) == null);
        Assert.Equal(2, *Module._errno());
        // The length limit sits between 256 and 257 characters: 257 fails with 38 before any full
        // path is built.
        Assert.True(Module.OpenDirectory(C(new string('a', 257))) == null);
        Assert.Equal(38, *Module._errno());
        // Accepted by length, but the full path against the current folder needs more than 260 bytes.
        Assert.True(Module.OpenDirectory(C(new string('a', 256))) == null);
        Assert.Equal(12, *Module._errno());
        Assert.True(Module.OpenDirectory(C("/no/such/folder")) == null);
        Assert.Equal(2, *Module._errno());
        // Null handles fail with 9, and CloseDirectory also returns -1.
        Assert.True(Module.ReadDirectory(null) == null);
        Assert.Equal(9, *Module._errno());
        Assert.Equal(-1, Module.CloseDirectory(null));
        Assert.Equal(9, *Module._errno());
    }

    [Fact]
    public void NarrowStrings()
    {
        std.basic_string s, t;
        Module.ConstructString(&s, C("0123456789"));
        Module.Append(&s, C("abcdefghij"));
        // With 20 characters, CStr no longer points at the inline buffer at byte 4.
        Assert.True(Module.CStr(&s) != (sbyte*)((byte*)&s + 4));
        // A part of itself, appended past the capacity: the text is read after it has moved.
        Module.Append(&s, Module.CStr(&s) + 5);
        // The appended text starts at index 5, so it is "56789abcdefghij": 15 characters, 35 in
        // all.
        Assert.Equal("0123456789abcdefghij56789abcdefghij", Text(Module.CStr(&s)));
        Assert.Equal(35u, Module.Size(&s));

        Module.ConstructString(&t, &s);
        // Assigning from its own text at index 20 keeps the last 15 characters.
        Module.Assign(&t, Module.CStr(&t) + 20);
        Assert.Equal("56789abcdefghij", Text(Module.Data(&t)));
        Assert.Equal(15u, Module.Size(&t));

        // A search from 11 passes the "abc" at 10 and finds the one at 25. A missing text gives
        // uint.MaxValue, and an empty text is found at 35, the size, but not at 36.
        Assert.Equal(25u, Module.FindString(&s, C("abc"), 11));
        Assert.Equal(uint.MaxValue, Module.FindString(&s, C("hijk"), 0));
        Assert.Equal(35u, Module.FindString(&s, C(""), 35));
        Assert.Equal(uint.MaxValue, Module.FindString(&s, C(""), 36));

        Module.TidyString(&s);
        Module.TidyString(&t);
        Assert.Equal(0u, Module.Size(&s));
        Assert.Equal("", Text(Module.CStr(&s)));
    }

    [Fact]
    public void CopiedLocaleAddsAReference()
    {
        // The int at index 1 of this 8-byte block goes from 1 to 2 when the locale is copied, and
        // the copy holds the same address.
        int* impl = (int*)Module.@new(8);
        impl[1] = 1;
        std.locale from, copy;
        *(int*)&from = (int)impl;
        Module.CopyConstructLocale(&copy, &from);
        Assert.Equal((int)impl, *(int*)&copy);
        Assert.Equal(2, impl[1]);
        Module.delete(impl);
    }

    [Fact]
    public void MovedTimevecZeroesTheSource()
    {
        std._Timevec a, b, c;
        *(int*)&a = 1234;
        Module.ConstructTimevec(&b, &a);
        Module.AssignTimevec(&c, &b);
        // Both the constructor and the assignment clear their source, so 1234 ends up only in c.
        Assert.Equal((0, 0, 1234), (*(int*)&a, *(int*)&b, *(int*)&c));
    }
}
