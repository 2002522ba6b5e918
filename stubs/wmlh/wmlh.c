/*
 * Stand-in for wmlh.dll, the proxy engine's helper library that the web console calls.
 * The engine itself is not part of this repository. This library answers from a plain state
 * folder named by the WMLH_STATE environment variable (default: ./wmlh-state), which a try or a
 * test fills:
 *   live/<any>.xml, past/<any>.xml   one connection each, the XML fragment the pages parse
 *                                    (listed in name order)
 *   categories.txt                   web category names, one per line
 *   urlcategories.txt                "<url> <category>" per line, for GetCategory
 *   status/<n>                       text of GetStatus(n) (counters 7-14, detected users 4)
 *   virusstatus/<n>, updatestatus/<n> engine version and last-update texts (1-4)
 * ConfigChanged and StartAction append a line to configchanged.log and actions.log.
 * Licence answers always refuse: the product is unlicensed and expired here.
 * Strings are returned as BSTRs allocated the way Mono frees them on Linux (4-byte length prefix).
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *state_dir(void)
{
	const char *dir = getenv("WMLH_STATE");
	return (dir && *dir) ? dir : "wmlh-state";
}

static char *read_file(const char *rel)
{
	char path[4096];
	snprintf(path, sizeof path, "%s/%s", state_dir(), rel);
	FILE *f = fopen(path, "rb");
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *buf = malloc(n + 1);
	n = (long)fread(buf, 1, n, f);
	buf[n] = 0;
	fclose(f);
	while (n > 0 && (buf[n - 1] == '\n' || buf[n - 1] == '\r'))
		buf[--n] = 0;
	return buf;
}

static void append_line(const char *rel, const char *text)
{
	char path[4096];
	snprintf(path, sizeof path, "%s/%s", state_dir(), rel);
	FILE *f = fopen(path, "a");
	if (f) {
		fprintf(f, "%s\n", text ? text : "");
		fclose(f);
	}
}

/* A BSTR as Mono on Linux reads and frees it: UTF-16 text after a 4-byte byte count.
 * The state files are UTF-8. */
static uint16_t *make_bstr(const char *s)
{
	const unsigned char *u = (const unsigned char *)(s ? s : "");
	size_t len = strlen((const char *)u);
	char *p = malloc(4 + 4 * len + 2);
	uint16_t *w = (uint16_t *)(p + 4);
	uint32_t n = 0;
	for (size_t i = 0; i < len;) {
		uint32_t c = u[i++];
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- > 0 && i < len)
			c = (c << 6) | (u[i++] & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			w[n++] = (uint16_t)(0xD800 | (c >> 10));
			c = 0xDC00 | (c & 0x3FF);
		}
		w[n++] = (uint16_t)c;
	}
	w[n] = 0;
	uint32_t bytes = 2 * n;
	memcpy(p, &bytes, 4);
	return w;
}

static uint16_t *bstr_from_file(const char *rel, const char *fallback)
{
	char *text = read_file(rel);
	uint16_t *result = make_bstr(text ? text : fallback);
	free(text);
	return result;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
	return strcmp((*a)->d_name, (*b)->d_name);
}

static int only_xml(const struct dirent *d)
{
	size_t n = strlen(d->d_name);
	return n > 4 && strcmp(d->d_name + n - 4, ".xml") == 0;
}

/* Name of the i-th connection file of a folder ("live" or "past"), or the count when i < 0. */
static int connection_file(const char *folder, int i, char *rel, size_t size)
{
	char path[4096];
	struct dirent **names;
	snprintf(path, sizeof path, "%s/%s", state_dir(), folder);
	int count = scandir(path, &names, only_xml, by_name);
	if (count < 0)
		return 0;
	if (i >= 0 && i < count)
		snprintf(rel, size, "%s/%s", folder, names[i]->d_name);
	for (int k = 0; k < count; k++)
		free(names[k]);
	free(names);
	return count;
}

static char *nth_line(const char *rel, int n, int *count)
{
	char *text = read_file(rel);
	char *found = NULL;
	int k = 0;
	for (char *line = text ? strtok(text, "\r\n") : NULL; line; line = strtok(NULL, "\r\n"), k++)
		if (k == n)
			found = strdup(line);
	if (count)
		*count = k;
	free(text);
	return found;
}

/* 1, 2: licence and component states (0 = not licensed); 3: licence stage (4 = expired);
 * 9: days since expiry; anything else 0. */
int GetState(int component)
{
	switch (component) {
	case 3:
		return 4;
	case 9:
		return 1;
	default:
		return 0;
	}
}

int GetAVState(int engine)
{
	return 0;
}

uint16_t *GetStatus(int id)
{
	char rel[64];
	if (id == 1 || id == 2)
		return make_bstr("Expired");
	if (id == 3)
		return make_bstr("0");
	snprintf(rel, sizeof rel, "status/%d", id);
	return bstr_from_file(rel, "0");
}

uint16_t *GetVirusStatus(int id)
{
	char rel[64];
	if (id >= 5 && id <= 8)
		return make_bstr("Expired");
	snprintf(rel, sizeof rel, "virusstatus/%d", id);
	return bstr_from_file(rel, "");
}

uint16_t *GetVirusUpdateStatus(int id)
{
	char rel[64];
	snprintf(rel, sizeof rel, "updatestatus/%d", id);
	return bstr_from_file(rel, "");
}

int GetCheckNumber(void)
{
	int live = connection_file("live", -1, NULL, 0);
	int past = connection_file("past", -1, NULL, 0);
	return live > past ? live : past;
}

uint16_t *GetLiveConnection(int number, const char *userIP)
{
	char rel[4096] = "";
	connection_file("live", number, rel, sizeof rel);
	return *rel ? bstr_from_file(rel, "") : make_bstr("");
}

uint16_t *GetPastConnection(int number)
{
	char rel[4096] = "";
	connection_file("past", number, rel, sizeof rel);
	return *rel ? bstr_from_file(rel, "") : make_bstr("");
}

static unsigned long element_value(const char *xml, const char *tag)
{
	const char *at = strstr(xml, tag);
	return at ? strtoul(at + strlen(tag), NULL, 10) : 0;
}

/* Removes the live connection whose <tkid> and <tkpas> match. */
uint16_t *KillLiveConnection(uint32_t killPass, uint32_t killID, const char *userIP)
{
	char rel[4096], path[4096];
	int count = connection_file("live", -1, NULL, 0);
	for (int i = 0; i < count; i++) {
		rel[0] = 0;
		connection_file("live", i, rel, sizeof rel);
		char *xml = read_file(rel);
		int match = xml && element_value(xml, "<tkid>") == killID && element_value(xml, "<tkpas>") == killPass;
		free(xml);
		if (match) {
			snprintf(path, sizeof path, "%s/%s", state_dir(), rel);
			remove(path);
			return make_bstr("OK");
		}
	}
	return make_bstr("Not found");
}

int GetWebCatCount(void)
{
	int count = 0;
	free(nth_line("categories.txt", -1, &count));
	return count;
}

uint16_t *GetWebCatName(int i)
{
	char *name = nth_line("categories.txt", i, NULL);
	uint16_t *result = make_bstr(name);
	free(name);
	return result;
}

uint16_t *GetCategory(const char *url)
{
	int count = 0;
	free(nth_line("urlcategories.txt", -1, &count));
	for (int i = 0; i < count; i++) {
		char *line = nth_line("urlcategories.txt", i, NULL);
		char *space = line ? strchr(line, ' ') : NULL;
		if (space && url && (size_t)(space - line) == strlen(url) && strncmp(line, url, space - line) == 0) {
			uint16_t *result = make_bstr(space + 1);
			free(line);
			return result;
		}
		free(line);
	}
	return make_bstr("Uncategorized");
}

int ConfigChanged(const char *path)
{
	append_line("configchanged.log", path);
	return 0;
}

int StartAction(int action)
{
	char text[32];
	snprintf(text, sizeof text, "%d", action);
	append_line("actions.log", text);
	return 0;
}

uint16_t *GetHelperLastError(void)
{
	return make_bstr("");
}
