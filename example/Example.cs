// Lists each folder named on the command line: each entry's kind and its path.
using System;
using System.Runtime.InteropServices;

unsafe
{
    std.basic_string path;
    sbyte* separator = (sbyte*)Marshal.StringToHGlobalAnsi("/");
    // The path string is built once and reused for every entry, and TidyString releases it after
    // the loop.
    Module.ConstructString(&path);
    foreach (string name in args)
    {
        sbyte* folder = (sbyte*)Marshal.StringToHGlobalAnsi(name);
        DIR* dir = Module.OpenDirectory(folder);
        if (dir == null)
        {
            // On failure the module's error number is printed and the folder is skipped.
            Console.WriteLine($"{name}: errno {*Module._errno()}");
            continue;
        }
        dirent* entry;
        while ((entry = Module.ReadDirectory(dir)) != null)
        {
            int mode = *(int*)((byte*)entry + 268);
            // Mode 16384 is shown as a folder, 8192 as a device, and any other mode as a file.
            string kind = mode == 16384 ? "folder" : mode == 8192 ? "device" : "file";
            // Assign drops the previous entry's path, and the entry's name starts at byte 0.
            Module.Assign(&path, folder);
            Module.Append(&path, separator);
            Module.Append(&path, (sbyte*)entry);
            Console.WriteLine($"{kind,-7}{Marshal.PtrToStringAnsi((IntPtr)Module.CStr(&path))}");
        }
        Module.CloseDirectory(dir);
        Marshal.FreeHGlobal((IntPtr)folder);
    }
    Module.TidyString(&path);
}
