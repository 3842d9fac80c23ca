/*
 * Stand-in for the Windows kernel32.dll file functions the project calls:
 *   GetDriveTypeA             - the installer's network-path check (dextonetfx.exe)
 *   WritePrivateProfileStringA - the library's sign-in keys in Dex.ini (DexApplicationProvider)
 * Built with the other stubs/win32/kernel32*.c files into the library Mono loads for
 * DllImport("kernel32.dll"). Backslashes in paths are taken as separators, as on Windows.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <sys/vfs.h>

enum { DRIVE_NO_ROOT_DIR = 1, DRIVE_FIXED = 3, DRIVE_REMOTE = 4 };

static char *unix_path(const char *path) {
	char *p = strdup(path), *c;
	for (c = p; *c; c++) {
		if (*c == '\\') {
			*c = '/';
		}
	}
	return p;
}

/* Answers from the file system the root path is on: a network one is Remote, any other
 * Fixed, and a path that does not exist has no root. NULL means the current directory. */
unsigned int GetDriveTypeA(const char *rootPathName) {
	static const long remote[] = { 0x6969 /* nfs */, 0x517b /* smb */, 0xff534d42 /* cifs */,
		0xfe534d42 /* smb2 */, 0x564c /* ncp */, 0x5346414f /* afs */, 0x73757245 /* coda */,
		0x01021997 /* 9p */, 0x00c36400 /* ceph */ };
	struct statfs fs;
	char *path;
	int found;
	size_t i;

	if (rootPathName != NULL && *rootPathName == '\0') {
		return DRIVE_NO_ROOT_DIR;
	}
	path = unix_path(rootPathName != NULL ? rootPathName : ".");
	found = statfs(path, &fs) == 0;
	free(path);
	if (!found) {
		return DRIVE_NO_ROOT_DIR;
	}
	for (i = 0; i < sizeof(remote) / sizeof(remote[0]); i++) {
		if ((unsigned int)fs.f_type == (unsigned int)remote[i]) {
			return DRIVE_REMOTE;
		}
	}
	return DRIVE_FIXED;
}

/* Length of s without the white space at both ends; *start is set past the leading part. */
static size_t trimmed(const char *s, size_t len, const char **start) {
	while (len > 0 && isspace((unsigned char)*s)) {
		s++;
		len--;
	}
	while (len > 0 && isspace((unsigned char)s[len - 1])) {
		len--;
	}
	*start = s;
	return len;
}

static int same_name(const char *s, size_t len, const char *name) {
	const char *t;
	len = trimmed(s, len, &t);
	return len == strlen(name) && strncasecmp(t, name, len) == 0;
}

/* Puts "key=value" and a line end at pos in the buffer of used bytes. */
static void insert_line(char *out, size_t *used, size_t pos, const char *key, const char *value, const char *nl) {
	size_t len = strlen(key) + 1 + strlen(value) + strlen(nl);
	memmove(out + pos + len, out + pos, *used - pos);
	memcpy(out + pos, key, strlen(key));
	out[pos + strlen(key)] = '=';
	memcpy(out + pos + strlen(key) + 1, value, strlen(value));
	memcpy(out + pos + len - strlen(nl), nl, strlen(nl));
	*used += len;
}

/* Writes key=value into [section] of the file, replacing the key's line if there is one, adding
 * it after the section's last line if not, and adding the section at the end if there is none.
 * A NULL value deletes the key, a NULL key the whole section. Names match ignoring case.
 * Returns nonzero on success. */
int WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *fileName) {
	char *path, *text, *out, *line, *next, *eol;
	const char *nl = "\n";
	size_t size = 0, used = 0, keep = 0;
	int inSection = 0, found = 0, written = 0, ok = 1;
	FILE *f;

	if (section == NULL || fileName == NULL) {
		return 0;
	}
	path = unix_path(fileName);
	f = fopen(path, "rb");
	if (f != NULL) {
		fseek(f, 0, SEEK_END);
		size = ftell(f);
		fseek(f, 0, SEEK_SET);
		text = malloc(size + 1);
		size = fread(text, 1, size, f);
		fclose(f);
	} else {
		text = malloc(1);
	}
	text[size] = '\0';
	if (strstr(text, "\r\n") != NULL) {
		nl = "\r\n";
	}
	out = malloc(size + strlen(section) + (key ? strlen(key) : 0) + (value ? strlen(value) : 0) + 16);
	for (line = text; *line; line = next) {
		const char *t, *equals;
		size_t len;
		eol = strchr(line, '\n');
		next = eol ? eol + 1 : line + strlen(line);
		len = trimmed(line, next - line, &t);
		if (len > 0 && *t == '[') {
			const char *close = memchr(t, ']', len);
			if (inSection && key != NULL && value != NULL && !written) {
				insert_line(out, &used, keep, key, value, nl);
				written = 1;
			}
			inSection = close != NULL && same_name(t + 1, close - t - 1, section);
			found |= inSection;
		} else if (inSection && key != NULL) {
			equals = memchr(line, '=', next - line);
			if (equals != NULL && same_name(line, equals - line, key)) {
				if (value != NULL && !written) {
					insert_line(out, &used, used, key, value, nl);
					keep = used;
					written = 1;
				}
				continue;
			}
		}
		if (inSection && key == NULL) {
			continue;
		}
		memcpy(out + used, line, next - line);
		used += next - line;
		if (!eol) {
			memcpy(out + used, nl, strlen(nl));
			used += strlen(nl);
		}
		if (inSection && len > 0) {
			keep = used;
		}
	}
	if (key != NULL && value != NULL && !written) {
		if (!inSection) {
			used += sprintf(out + used, "[%s]%s", section, nl);
			keep = used;
		}
		insert_line(out, &used, keep, key, value, nl);
		written = 1;
	}
	if (written || found) {
		f = fopen(path, "wb");
		ok = f != NULL && fwrite(out, 1, used, f) == used;
		if (f != NULL && fclose(f) != 0) {
			ok = 0;
		}
	}
	free(text);
	free(out);
	free(path);
	return ok;
}
