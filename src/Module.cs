/*
 * Provides C-runtime and kernel32 entry points, a C++-style narrow string kept in raw memory, and
 * a POSIX-like directory reader built on Windows file search. Pointers and handles are stored as
 * 32-bit ints throughout. Every string shares one layout: a 16-byte area at offset 4 holding
 * either the text itself or a heap pointer, the size at 20 and the capacity at 24, with capacity
 * 15 meaning the text is inline. A string must be set up by a ConstructString overload before
 * Assign, Append or Grow reads it; those routines check the range, call Grow, move the bytes and
 * finish with SetSize. Each open directory owns one 864-byte block: OpenDirectory fills it and
 * fetches the first entry, ReadDirectory hands entries out one by one, and CloseDirectory ends the
 * search and frees the block.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

public unsafe partial class Module
{
    /// <summary>
    /// The CRT imports use Cdecl, the MSVCP110 imports ThisCall with the object as first argument,
    /// and the kernel32 imports Winapi; SuppressUnmanagedCodeSecurity drops the per-call stack walk
    /// for unmanaged-code permission.
    /// </summary>
    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern uint strlen(sbyte* p0);

    [DllImport("MSVCP110.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void DestroyLockit(std._Lockit* p0);

    [DllImport("MSVCP110.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern std._Lockit* ConstructLockit(std._Lockit* p0, int p1);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void free(void* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void* FindFirstFileA(sbyte* p0, _WIN32_FIND_DATAA* p1);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strchr(sbyte* p0, int p1);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern uint GetFullPathNameA(sbyte* p0, uint p1, sbyte* p2, sbyte** p3);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint p0);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int* _errno();

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int FindClose(void* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int FindNextFileA(void* p0, _WIN32_FIND_DATAA* p1);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* p0);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint p0);

    [DllImport("MSVCP110.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void _Xlen(std._String_base* p0);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("MSVCP110.dll", CallingConvention = CallingConvention.ThisCall, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void _Xran(std._String_base* p0);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void perror(sbyte* p0);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int CreateProcessA(sbyte* p0, sbyte* p1, _SECURITY_ATTRIBUTES* p2, _SECURITY_ATTRIBUTES* p3, int p4, uint p5, void* p6, sbyte* p7, _STARTUPINFOA* p8, _PROCESS_INFORMATION* p9);

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern int strcmp(sbyte* p0, sbyte* p1);

    public static void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    public static uint TraitsLength(sbyte* _First)
    {
        return (strlen(_First));
    }

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void* memchr(void* p0, int p1, uint p2);

    /// <summary>
    /// memchr compares the character as an unsigned char over _Count bytes and returns null when it
    /// is absent; FindString relies on that null to end its scan.
    /// </summary>
    public static sbyte* TraitsFind(sbyte* _First, uint _Count, sbyte* _Ch)
    {
        return ((sbyte*)memchr(_First, *_Ch, _Count));
    }

    [DllImport("MSVCR110.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true), SuppressUnmanagedCodeSecurity]
    public static extern void* memmove(void* p0, void* p1, uint p2);

    /// <summary>
    /// memmove tolerates overlapping ranges, which Assign and Append need when self is also the
    /// source.
    /// </summary>
    public static sbyte* TraitsMove(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return ((sbyte*)memmove(_First1, _First2, _Count));
    }

    /// <summary>
    /// Allocate and Deallocate never read their allocator argument, so there is nothing to copy.
    /// </summary>
    public static std.a* CopyAllocator(std.a* self, std.a* _Right)
    {
        return (self);
    }

    /// <summary>
    /// Moves the single int the time vector holds and zeroes the source, so only self keeps it.
    /// </summary>
    public static std._Timevec* ConstructTimevec(std._Timevec* self, std._Timevec* _Right)
    {
        (*((int*)(self))) = (*((int*)(_Right)));
        (*((int*)(_Right))) = (0);
        return (self);
    }

    /// <summary>
    /// Same transfer as ConstructTimevec, onto an existing target.
    /// </summary>
    public static std._Timevec* AssignTimevec(std._Timevec* self, std._Timevec* _Right)
    {
        (*((int*)(self))) = (*((int*)(_Right)));
        (*((int*)(_Right))) = (0);
        return (self);
    }

    /// <summary>
    /// The int holding the implementation's address is copied and its reference count raised, so
    /// the copy is counted as one more holder.
    /// </summary>
    public static std.locale* CopyConstructLocale(std.locale* self, std.locale* _Right)
    {
        int _Loc = (*((int*)(_Right)));
        (*((int*)(self))) = (_Loc);
        IncrementLocaleReference((_Loc));
        return (self);
    }

    public static DIR* OpenDirectory(sbyte* dirname)
    {
        sbyte* pattern;
        sbyte* end;
        void* handle;
        uint fullLength;
        // A null name fails with errno 2 (ENOENT) before anything is allocated.
        if (dirname == null)
        {
            (*(_errno())) = (2);
            return (null);
        }
        // The name plus the backslash, asterisk and terminator must stay under MAX_PATH, 260: a
        // 256-character name passes, 257 sets errno 38 (ENAMETOOLONG).
        if ((strlen(dirname) + 3) >= 260)
        {
            (*(_errno())) = (38);
            return (null);
        }
        // Block layout: dirent fields from 0 (name up to 260, name length at 264, file type at
        // 268), WIN32_FIND_DATAA at 272, an entry-pending flag at 592, the search handle at 596
        // and the search pattern from 600.
        DIR* dir = ((DIR*)(malloc(864)));
        if (dir != null)
        {
            pattern = ((sbyte*)((byte*)dir + 600));
            // The full path is written straight into the pattern area. A result of 0 means
            // failure, and 260 or more is the buffer size the call would need, so both take the
            // errno 12 (ENOMEM) branch.
            fullLength = (GetFullPathNameA(dirname, 260, pattern, null));
            if ((fullLength != 0) && (fullLength < 260))
            {
                end = (strchr(pattern, 0));
                // A separator is added only to a non-empty path not already ending in a backslash
                // (92) or colon (58): C:\tmp becomes C:\tmp\*, while C:\ becomes C:\* and C:
                // becomes C:*.
                if (pattern < end)
                {
                    if ((*(end - 1)) != 92)
                    {
                        if ((*(end - 1)) != 58)
                        {
                            (*end) = (92);
                            end = (end + 1);
                        }
                    }
                }
                (*end) = (42);
                (*(end + 1)) = (0);
                // FindFirstFileA already delivers the first entry into the find data at 272; a
                // handle of -1 means the search failed.
                handle = (FindFirstFileA(pattern, ((_WIN32_FIND_DATAA*)((byte*)dir + 272))));
                (*((int*)((byte*)dir + 596))) = ((int)handle);
                if (((int)handle) != -1)
                {
                    (*((int*)((byte*)dir + 592))) = (1);
                    return (dir);
                }
                (*(_errno())) = (2);
            }
            else
            {
                (*(_errno())) = (12);
            }
            // Both failures after a successful allocation free the block and return null with
            // errno set; a failed malloc returns null without setting errno here.
            free(dir);
            dir = (null);
        }
        return (dir);
    }

    public static dirent* ReadDirectory(DIR* dirp)
    {
        uint attributes;
        int handle;
        // A null pointer fails with errno 9 (EBADF).
        if (dirp == null)
        {
            (*(_errno())) = (9);
            return (null);
        }
        // The first call after OpenDirectory only clears the flag and reports the entry
        // FindFirstFileA already fetched.
        if ((*((int*)((byte*)dirp + 592))) != 0)
        {
            (*((int*)((byte*)dirp + 592))) = (0);
        }
        else
        {
            handle = (*((int*)((byte*)dirp + 596)));
            // A handle of -1 means the listing already ended, so later calls keep returning null
            // without calling Windows.
            if (handle == (-1))
            {
                return (null);
            }
            // The end of the listing and a failing call look the same here: the handle is closed
            // at once and marked -1 so CloseDirectory will not close it again.
            if ((FindNextFileA(((void*)(handle)), ((_WIN32_FIND_DATAA*)((byte*)dirp + 272)))) == 0)
            {
                FindClose(((void*)(*((int*)((byte*)dirp + 596)))));
                (*((int*)((byte*)dirp + 596))) = (-1);
                return (null);
            }
        }
        // cFileName sits 44 bytes into the find data. Up to 261 bytes are copied to offset 0, then
        // byte 260 is forced to 0, so the name always ends inside its field.
        strncpy(((sbyte*)(dirp)), ((sbyte*)((byte*)dirp + 316)), 261);
        (*((sbyte*)((byte*)dirp + 260))) = (0);
        uint nameLength = (strlen(((sbyte*)(dirp))));
        (*((int*)((byte*)dirp + 264))) = ((int)nameLength);
        // dwFileAttributes is the first field of the find data. The device bit (64) is tested
        // before the directory bit (16), and anything else counts as a regular file; 8192, 16384
        // and 32768 are the S_IFCHR, S_IFDIR and S_IFREG mode bits.
        attributes = ((uint)(*((int*)((byte*)dirp + 272))));
        if ((attributes & 64) != 0)
        {
            (*((int*)((byte*)dirp + 268))) = (8192);
        }
        else if ((attributes & 16) != 0)
        {
            (*((int*)((byte*)dirp + 268))) = (16384);
        }
        else
        {
            (*((int*)((byte*)dirp + 268))) = (32768);
        }
        // The entry is the start of the DIR block itself, so the next call overwrites it and
        // CloseDirectory frees it.
        return ((dirent*)(dirp));
    }

    public static int CloseDirectory(DIR* dirp)
    {
        int handle;
        // A null pointer fails with errno 9 and returns -1.
        if (dirp == null)
        {
            (*(_errno())) = (9);
            return (-1);
        }
        handle = (*((int*)((byte*)dirp + 596)));
        // The handle is already -1 once ReadDirectory has reached the end, so it is closed at most
        // once.
        if (handle != (-1))
        {
            FindClose(((void*)(handle)));
            (*((int*)((byte*)dirp + 596))) = (-1);
        }
        free(dirp);
        return (0);
    }

    /// <summary>
    /// Sets the empty inline state the other string routines expect: capacity 15 marks the area at
    /// offset 4 as holding the text, size 0, and a terminator in its first byte.
    /// </summary>
    public static std.basic_string* ConstructString(std.basic_string* self)
    {
        (*((int*)((byte*)self + 24))) = (15);
        (*((int*)((byte*)self + 20))) = (0);
        (*((sbyte*)((byte*)self + 4))) = (0);
        return (self);
    }

    public static std.basic_string* ConstructString(std.basic_string* self, std.basic_string* _Right)
    {
        (*((int*)((byte*)self + 24))) = (15);
        (*((int*)((byte*)self + 20))) = (0);
        (*((sbyte*)((byte*)self + 4))) = (0);
        // The inline state must be in place first, because Assign reads capacity and buffer
        // through Grow and MyPtr; uint.MaxValue copies the whole of _Right.
        Assign(self, _Right, 0, uint.MaxValue);
        return (self);
    }

    public static std.basic_string* ConstructString(std.basic_string* self, sbyte* _Ptr)
    {
        (*((int*)((byte*)self + 24))) = (15);
        (*((int*)((byte*)self + 20))) = (0);
        (*((sbyte*)((byte*)self + 4))) = (0);
        uint length = (strlen(_Ptr));
        Assign(self, _Ptr, length);
        return (self);
    }

    /// <summary>
    /// From capacity 16 up, offset 4 holds a heap pointer, which is freed before the string returns
    /// to the empty inline state and can be reused.
    /// </summary>
    public static void TidyString(std.basic_string* self)
    {
        if (16 <= (*((uint*)((byte*)self + 24))))
        {
            delete(((void*)(*((int*)((byte*)self + 4)))));
        }
        (*((int*)((byte*)self + 24))) = (15);
        (*((int*)((byte*)self + 20))) = (0);
        (*((sbyte*)((byte*)self + 4))) = (0);
    }

    /// <summary>
    /// Each C-string overload here measures _Ptr with strlen and forwards to the counted version,
    /// so _Ptr must be zero-terminated.
    /// </summary>
    public static std.basic_string* AssignOperator(std.basic_string* self, sbyte* _Ptr)
    {
        uint length = (strlen(_Ptr));
        return (Assign(self, _Ptr, length));
    }

    public static std.basic_string* AppendOperator(std.basic_string* self, sbyte* _Ptr)
    {
        uint length = (strlen(_Ptr));
        return (Append(self, _Ptr, length));
    }

    /// <summary>
    /// Capacity decides where the text lives: from 16 up the int at offset 4 is the heap address,
    /// below that the bytes at offset 4 are the text itself. Data and MyPtr use the same test.
    /// </summary>
    public static sbyte* CStr(std.basic_string* self)
    {
        return (((16) <= (*((uint*)((byte*)self + 24)))) ? ((sbyte*)(*((int*)((byte*)self + 4)))) : ((sbyte*)((byte*)self + 4)));
    }

    /// <summary>
    /// Size and StringLength both read the count at offset 20, which excludes the terminator.
    /// </summary>
    public static uint Size(std.basic_string* self)
    {
        return ((uint)(*((int*)((byte*)self + 20))));
    }

    public static uint StringLength(std.basic_string* self)
    {
        return ((uint)(*((int*)((byte*)self + 20))));
    }

    public static uint FindString(std.basic_string* self, sbyte* _Ptr, uint _Off)
    {
        uint length = (strlen(_Ptr));
        return (FindString(self, _Ptr, _Off, length));
    }

    public static std.basic_string* Append(std.basic_string* self, sbyte* _Ptr)
    {
        uint length = (strlen(_Ptr));
        return (Append(self, _Ptr, length));
    }

    public static std.basic_string* Assign(std.basic_string* self, sbyte* _Ptr)
    {
        uint length = (strlen(_Ptr));
        return (Assign(self, _Ptr, length));
    }

    public static sbyte* Data(std.basic_string* self)
    {
        return (((16) <= (*((uint*)((byte*)self + 24)))) ? ((sbyte*)(*((int*)((byte*)self + 4)))) : ((sbyte*)((byte*)self + 4)));
    }

    public static std._String_val* ConstructStringValue(std._String_val* self, std.allocator* _Al)
    {
        return (self);
    }

    public static std.allocator* ConstructCharAllocator(std.allocator* self)
    {
        return (self);
    }

    public static std.allocator* ConstructCharAllocator(std.allocator* self, std.allocator* _Right)
    {
        return (self);
    }

    public static sbyte* MyPtr(std.basic_string* self)
    {
        return (((16) <= (*((uint*)((byte*)self + 24)))) ? ((sbyte*)(*((int*)((byte*)self + 4)))) : ((sbyte*)((byte*)self + 4)));
    }

    /// <summary>
    /// _Count is not passed on, because delete takes only the pointer.
    /// </summary>
    public static void Deallocate(std.allocator* self, sbyte* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    public static uint MaxSize(std.basic_string* self)
    {
        // One less than uint.MaxValue, so capacity + 1 in Grow and size + 1 stay in range.
        return (4294967294);
    }

    /// <summary>
    /// True only for a pointer in [start, start + size). The terminator's address and anything
    /// outside count as foreign, so Assign and Append copy from them directly.
    /// </summary>
    public static bool Inside(std.basic_string* self, sbyte* _Ptr)
    {
        sbyte* start;
        uint reserved = (*((uint*)((byte*)self + 24)));
        if (16 <= reserved)
        {
            start = ((sbyte*)(*((int*)((byte*)self + 4))));
        }
        else
        {
            start = ((sbyte*)((byte*)self + 4));
        }
        if (!((_Ptr) < (start)))
        {
            if (!(((start + (*((int*)((byte*)self + 20))))) <= (_Ptr)))
            {
                return (true);
            }
        }
        return (false);
    }

    public static sbyte* Allocate(std.allocator* self, uint _Count)
    {
        return ((sbyte*)(@new(_Count)));
    }

    public static uint AllocatorMaxSize(std.allocator* self)
    {
        return (uint.MaxValue);
    }

    public static sbyte* AllocateChars(uint _Count, sbyte* __unnamed001)
    {
        return ((sbyte*)(@new(_Count)));
    }

    public static std.basic_string* AppendOperator(std.basic_string* self, std.basic_string* _Right)
    {
        return (Append(self, _Right, 0, uint.MaxValue));
    }

    public static std.basic_string* Append(std.basic_string* self, std.basic_string* _Right)
    {
        return (Append(self, _Right, 0, uint.MaxValue));
    }

    /// <summary>
    /// Makes room for _Newsize characters and the terminator, keeping the text. A capacity from 16
    /// up takes a block of capacity + 1 from Allocate; the old block is given back once its text is
    /// copied.
    /// </summary>
    public static void Grow(std.basic_string* self, uint _Newsize)
    {
        uint reserved = (*((uint*)((byte*)self + 24)));
        // Grow never shrinks: a request at or below the capacity leaves both buffer and capacity
        // as they are.
        if (reserved < _Newsize)
        {
            // OR with 15 rounds up to one below a multiple of 16: requests of 16 or 20 give
            // capacity 31 and a 32-byte block, and 32 gives 47.
            uint newReserved = (_Newsize | 15);
            // Rounding up may not pass MaxSize, or capacity + 1 would wrap around.
            if (MaxSize(self) < newReserved)
            {
                newReserved = (_Newsize);
            }
            sbyte* buffer = (Allocate(((std.allocator*)(self)), newReserved + 1));
            // Size + 1 copies the terminator as well, whether the old text was inline or on the
            // heap.
            TraitsMove(buffer, MyPtr(self), Size(self) + 1);
            // The old block is freed only if it was on the heap, and before offset 4 is
            // overwritten, since MyPtr still finds the old address there.
            if (16 <= reserved)
            {
                Deallocate(((std.allocator*)(self)), MyPtr(self), reserved + 1);
            }
            (*((int*)((byte*)self + 4))) = ((int)buffer);
            (*((int*)((byte*)self + 24))) = ((int)newReserved);
        }
    }

    /// <summary>
    /// Sets the size and zero-terminates the text after it, so CStr and Data read it.
    /// </summary>
    public static void SetSize(std.basic_string* self, uint _Newsize)
    {
        sbyte terminator = (0);
        (*((int*)((byte*)self + 20))) = ((int)_Newsize);
        AssignChar(MyPtr(self) + _Newsize, &terminator);
    }

    /// <summary>
    /// Assigns at most _Count characters of _Right from _Roff; uint.MaxValue means all of the rest.
    /// _Right may be self: its text is then moved to the front.
    /// </summary>
    public static std.basic_string* Assign(std.basic_string* self, std.basic_string* _Right, uint _Roff, uint _Count)
    {
        // An offset past the size goes to _Xran. An offset equal to the size is allowed and copies
        // nothing.
        if (Size(_Right) < _Roff)
        {
            _Xran(((std._String_base*)(self)));
        }
        // The count is clamped to what is left: with size 10, _Roff 4 and uint.MaxValue, _Count
        // becomes 6.
        if ((Size(_Right) - _Roff) < _Count)
        {
            _Count = (Size(_Right) - _Roff);
        }
        // When _Right is self, _Count is at most the size, so Grow does not reallocate and
        // MyPtr(_Right) stays valid for the overlapping move.
        Grow(self, _Count);
        TraitsMove(MyPtr(self), MyPtr(_Right) + _Roff, _Count);
        SetSize(self, _Count);
        return (self);
    }

    /// <summary>
    /// Assigns the _Count characters at _Ptr. A pointer into self's own text is taken from self.
    /// </summary>
    public static std.basic_string* Assign(std.basic_string* self, sbyte* _Ptr, uint _Count)
    {
        if (Inside(self, _Ptr))
        {
            // The offset is the pointer's distance from the start of self's text, and the count is
            // then clamped to the text after it.
            return (Assign(self, self, ((uint)(_Ptr - MyPtr(self))), _Count));
        }
        // There is no clamp on this path, so _Ptr must hold _Count readable bytes.
        if (MaxSize(self) < _Count)
        {
            _Xlen(((std._String_base*)(self)));
        }
        Grow(self, _Count);
        TraitsMove(MyPtr(self), _Ptr, _Count);
        SetSize(self, _Count);
        return (self);
    }

    /// <summary>
    /// Appends at most _Count characters of _Right from _Roff; uint.MaxValue means all of the rest.
    /// _Right may be self: its text is read after the growth has moved it.
    /// </summary>
    public static std.basic_string* Append(std.basic_string* self, std.basic_string* _Right, uint _Roff, uint _Count)
    {
        uint size = (Size(self));
        if (Size(_Right) < _Roff)
        {
            _Xran(((std._String_base*)(self)));
        }
        if ((Size(_Right) - _Roff) < _Count)
        {
            _Count = (Size(_Right) - _Roff);
        }
        // Written as MaxSize - size so the check itself cannot overflow; size + _Count then stays
        // within MaxSize.
        if ((MaxSize(self) - size) < _Count)
        {
            _Xlen(((std._String_base*)(self)));
        }
        // Size 10 plus 8 asks Grow for 18: capacity 15 becomes 31 and the text moves to a 32-byte
        // block.
        Grow(self, size + _Count);
        TraitsMove(MyPtr(self) + size, MyPtr(_Right) + _Roff, _Count);
        SetSize(self, size + _Count);
        return (self);
    }

    /// <summary>
    /// Appends the _Count characters at _Ptr. A pointer into self's own text is taken from self.
    /// </summary>
    public static std.basic_string* Append(std.basic_string* self, sbyte* _Ptr, uint _Count)
    {
        // If Grow moved self's text, the old block and _Ptr with it would be freed, so the offset
        // form is used, which reads after the growth.
        if (Inside(self, _Ptr))
        {
            return (Append(self, self, ((uint)(_Ptr - MyPtr(self))), _Count));
        }
        uint size = (Size(self));
        if ((MaxSize(self) - size) < _Count)
        {
            _Xlen(((std._String_base*)(self)));
        }
        Grow(self, size + _Count);
        TraitsMove(MyPtr(self) + size, _Ptr, _Count);
        SetSize(self, size + _Count);
        return (self);
    }

    /// <summary>
    /// The first position from _Off where the _Count characters at _Ptr stand, or uint.MaxValue. An
    /// empty _Ptr is found at an _Off within the size.
    /// </summary>
    public static uint FindString(std.basic_string* self, sbyte* _Ptr, uint _Off, uint _Count)
    {
        uint size = (Size(self));
        if ((_Count == 0) && (_Off <= size))
        {
            return (_Off);
        }
        // A match needs _Off below the size and room for all _Count characters after it; size 6
        // and _Count 3 put last at index 3.
        if ((_Off < size) && (_Count <= (size - _Off)))
        {
            sbyte* text = (MyPtr(self));
            sbyte* last = ((text + size) - _Count);
            sbyte* candidate = (text + _Off);
            // TraitsFind finds each candidate for the first character; the rest is compared here.
            while (candidate <= last)
            {
                // last - candidate + 1 bytes are searched, so the first character is only sought
                // where the whole pattern still fits.
                candidate = (TraitsFind(candidate, ((uint)(last - candidate)) + 1, _Ptr));
                if (candidate == null)
                {
                    break;
                }
                uint matched = (1);
                // Position 0 already matched through TraitsFind, so the comparison starts at 1.
                while ((matched < _Count) && ((*(candidate + matched)) == (*(_Ptr + matched))))
                {
                    matched = (matched + 1);
                }
                if (matched == _Count)
                {
                    return ((uint)(candidate - text));
                }
                // For abcabd and abd, TraitsFind hits index 0 and two characters match. The scan
                // resumes at 1, finds the next a at 3, matches all three characters and returns 3.
                candidate = (candidate + 1);
            }
        }
        return (uint.MaxValue);
    }

    /// <summary>
    /// Adds a reference to a locale's implementation: the count is the int at offset 4, after its
    /// vtable pointer.
    /// </summary>
    public static void IncrementLocaleReference(int _Loc)
    {
        // Interlocked keeps the count correct when the same locale is copied on several threads at
        // once.
        Interlocked.Increment(ref (*((int*)((byte*)_Loc + 4))));
    }
}
