/* Stand-in for the Windows native libraries the project calls (kernel32 ini API, CCCom.DLL, EnCnt.DLL,
 * RSMail.dll): shared helpers of the stubs/native sources, all built into libLitesNaviNative.so. */
#ifndef NATIVE_H
#define NATIVE_H
#include <stddef.h>

/* A Windows path ("C:\dir\File.ini", "\" separators, any case) as a Linux path, like MONO_IOMAP=all. malloc'd. */
char *ns_path(const char *win_path);
/* iconv from -> to; bytes iconv cannot convert pass through unchanged. malloc'd, NUL-terminated. */
char *ns_conv(const char *from, const char *to, const char *in, size_t inlen, size_t *outlen);
/* Whole file (malloc'd, NUL-terminated) or NULL. */
char *ns_read_file(const char *path, size_t *len);
int ns_write_file(const char *path, const char *data, size_t len);
/* Copy a UTF-8 string into out[size], cut at a character boundary; returns the bytes copied. */
int ns_copy(char *out, int size, const char *s);

/* Password cipher of cccom.c / encnt.c; the output never exceeds NS_OUT_MAX bytes plus the terminator. */
#define NS_OUT_MAX 1024
void ns_cipher(const char *in, char *out, const char *key, int decrypt);

unsigned int GetPrivateProfileString(const char *app, const char *key, const char *def, char *out, unsigned int size, const char *file);
int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file);
#endif
