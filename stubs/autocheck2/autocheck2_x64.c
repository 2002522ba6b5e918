/* Stand-in for autocheck2_x64.dll, the 64-bit name of the same call-home helper: see autocheck2.c. */
#include "autocheck2.c"
