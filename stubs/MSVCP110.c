/* Stand-in for MSVCP110.dll, the Windows C++ library, which can't be had on Linux: its string length
   and position errors. Each prints the error and aborts, as an uncaught exception ends a program. */
#include <stdio.h>
#include <stdlib.h>

/* Length error: a string would grow past its largest size. */
void _Xlen(void *self)
{
    fputs("string too long\n", stderr);
    abort();
}

/* Position error: an offset past the end of a string. */
void _Xran(void *self)
{
    fputs("invalid string position\n", stderr);
    abort();
}
