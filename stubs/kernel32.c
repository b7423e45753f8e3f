/* Stand-in for kernel32.dll, which can't be had on Linux: full path names and the find-file calls,
   over getcwd and opendir/readdir. */
#define _GNU_SOURCE
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

/* A relative name is made absolute against the current folder; it need not exist. Returns the length
   without the terminator, the size needed when the buffer is too small, or 0 on failure. */
unsigned int GetFullPathNameA(const char *name, unsigned int size, char *buffer, char **filePart)
{
    char full[4096];
    if (name == NULL || *name == 0)
        return 0;
    if (*name == '/') {
        full[0] = 0;
    } else {
        if (getcwd(full, sizeof full - 1) == NULL)
            return 0;
        strcat(full, "/");
    }
    if (strlen(full) + strlen(name) >= sizeof full)
        return 0;
    strcat(full, name);
    size_t length = strlen(full);
    if (length >= size)
        return length + 1;
    memcpy(buffer, full, length + 1);
    return length;
}

/* The find data: attributes at 0, cFileName (260 bytes) at 44. */
struct find_data {
    uint32_t attributes;
    char skipped[40];
    char name[260];
};

/* A handle is a small number, one more than its slot here, since the caller keeps it in 32 bits. */
static DIR *open_dirs[1024];

static int fill(DIR *dir, struct find_data *data)
{
    struct dirent *entry = readdir(dir);
    struct stat st;
    if (entry == NULL)
        return 0;
    /* Links are followed: 16 a folder, 64 a character or block device, 128 anything else. */
    mode_t mode = fstatat(dirfd(dir), entry->d_name, &st, 0) == 0 ? st.st_mode : 0;
    data->attributes = S_ISDIR(mode) ? 16 : (S_ISCHR(mode) || S_ISBLK(mode)) ? 64 : 128;
    strncpy(data->name, entry->d_name, sizeof data->name - 1);
    data->name[sizeof data->name - 1] = 0;
    return 1;
}

/* The pattern is "<path>\*": the '*' and a trailing separator are dropped. */
void *FindFirstFileA(const char *pattern, struct find_data *data)
{
    char path[4096];
    size_t length = strlen(pattern);
    if (length >= sizeof path)
        return (void *)-1;
    memcpy(path, pattern, length + 1);
    if (length > 0 && path[length - 1] == '*')
        path[--length] = 0;
    if (length > 1 && (path[length - 1] == '\\' || path[length - 1] == '/'))
        path[--length] = 0;
    DIR *dir = opendir(path);
    if (dir == NULL)
        return (void *)-1;
    for (intptr_t slot = 0; slot < 1024; slot++) {
        if (__sync_bool_compare_and_swap(&open_dirs[slot], NULL, dir)) {
            if (fill(dir, data))
                return (void *)(slot + 1);
            open_dirs[slot] = NULL;
            break;
        }
    }
    closedir(dir);
    return (void *)-1;
}

int FindNextFileA(void *handle, struct find_data *data)
{
    return fill(open_dirs[(intptr_t)handle - 1], data);
}

int FindClose(void *handle)
{
    intptr_t slot = (intptr_t)handle - 1;
    DIR *dir = open_dirs[slot];
    open_dirs[slot] = NULL;
    return closedir(dir) == 0;
}
