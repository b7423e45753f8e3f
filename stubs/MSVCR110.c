/* Stand-in for MSVCR110.dll, the Windows C runtime, which can't be had on Linux.
   strlen, memchr, memmove, strchr, strncpy, malloc and free are handed on to the C library, which
   this file links: the runtime finds them through that dependency. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/mman.h>

static __thread int err;

/* The caller's errno: one int per thread, which nothing but the caller's code sets. */
int *_errno(void)
{
    return &err;
}

/* The string code keeps a block's address in 32 bits, so blocks are mapped below 2 GiB, from a low
   address upward. The block's length stands in a 16-byte header before it. */
#define LOW 0x10000000UL
#define HIGH 0x80000000UL

static uintptr_t next = LOW;

void *new(unsigned int size)
{
    size_t length = ((size_t)size + 16 + 4095) & ~(size_t)4095;
    uintptr_t at = __atomic_load_n(&next, __ATOMIC_RELAXED);
    for (int wrapped = 0; wrapped < 2; wrapped++, at = LOW) {
        for (; at + length <= HIGH; at += 4096) {
            char *p = mmap((void *)at, length, PROT_READ | PROT_WRITE,
                           MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
            if (p == MAP_FAILED)
                continue;
            if ((uintptr_t)p != at) {
                munmap(p, length);
                continue;
            }
            __atomic_store_n(&next, at + length, __ATOMIC_RELAXED);
            *(size_t *)p = length;
            return p + 16;
        }
    }
    /* As an uncaught bad_alloc would, the failure ends the program. */
    fputs("bad allocation\n", stderr);
    abort();
}

void delete(void *block)
{
    if (block != NULL) {
        char *p = (char *)block - 16;
        munmap(p, *(size_t *)p);
    }
}
