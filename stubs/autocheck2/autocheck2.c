/*
 * Stand-in for autocheck2.dll / autocheck2_x64.dll, the call-home helper of LANDETRO.Common.CallHome
 * (licence, registration and update reports to the maker's e-commerce service). That service cannot be
 * reached from here and the licence rule keeps it shut: AdvancedAutoCheck sends nothing and always
 * refuses (-1). The strings arrive as UTF-16 (CharSet.Unicode) and are not read.
 */
#include <stdint.h>

int AdvancedAutoCheck(const uint16_t *url, const uint16_t *prodcode, const uint16_t *key, int eval,
	const uint16_t *langid, int checktype, const uint16_t *value, const uint16_t *installid, int evaldays)
{
	return -1;
}
