/* Stand-in for CCCom.DLL (LitesNavi_Service password cipher): fnCCCom_Password_Encrypt / _Decrypt, a reversible
 * cipher of this stand-in's own. Letters and digits are shifted within [0-9A-Za-z] by a key and their position,
 * anything else is kept, so the text stays printable and as long as the input. The caller's output buffer is a
 * `new StringBuilder(1024)`: Mono gives it 1024 bytes plus the terminator, so output stops at 1024 bytes. */
#include <string.h>
#include "native.h"

static const char alpha[] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

void ns_cipher(const char *in, char *out, const char *key, int decrypt)
{
    size_t i, n = in ? strlen(in) : 0, k = strlen(key);
    if (n > NS_OUT_MAX) { n = NS_OUT_MAX; while (n > 0 && ((unsigned char)in[n] & 0xC0) == 0x80) n--; }
    for (i = 0; i < n; i++) {
        const char *c = in[i] ? strchr(alpha, in[i]) : NULL;
        int s = ((unsigned char)key[i % k] + (int)i * 7) % 62;
        out[i] = c ? alpha[((c - alpha) + (decrypt ? 62 - s : s)) % 62] : in[i];
    }
    out[n] = 0;
}

void fnCCCom_Password_Encrypt(const char *plain, char *enc) { ns_cipher(plain, enc, "CCCom.LitesNavi.Service", 0); }
void fnCCCom_Password_Decrypt(const char *enc, char *plain) { ns_cipher(enc, plain, "CCCom.LitesNavi.Service", 1); }
