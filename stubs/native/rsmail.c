/* Stand-in for RSMail.dll (RSMail's key store), as declared in src/LitesNaviCommon/class_RSMail_DLL_Declare.cs.
 * The key store is the folder named by RSMail.ini [keymanage] KeyRoot (RSMail.ini in the current directory).
 * It holds, all cp932 with CRLF, in the forms class_CINET_Cert.str_der_FileName and class_Share read:
 *   RSMailCert.def      per certificate: "AA:BB:.." then "File=AABB...der"
 *   RSMailCustomer.def  per partner company: ":<company>" then "#AA:BB:.."
 *   RSMailOwner.def     per own key (from a .p12): ":<subject CN>" then "#AA:BB:.."
 * and the certificates as <serial>.der (own keys also as <serial>.p12). PKCS#7 / PKCS#12 through libcrypto. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/err.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/pkcs7.h>
#include <openssl/provider.h>
#include <openssl/x509.h>
#include "native.h"

typedef struct { char **l; int n; } lines;

static char *keyroot(char *err, int size)
{
    char buf[1024];
    char *root;
    GetPrivateProfileString("keymanage", "KeyRoot", "", buf, sizeof buf, "RSMail.ini");
    if (!buf[0]) { if (err) snprintf(err, size, "RSMail.ini [keymanage] KeyRoot がありません。"); return NULL; }
    root = ns_path(buf);
    mkdir(root, 0777);
    return root;
}

static char *in_root(const char *root, const char *name)
{
    char *p = malloc(strlen(root) + strlen(name) + 2);
    sprintf(p, "%s/%s", root, name);
    return p;
}

static lines def_load(const char *root, const char *name)
{
    lines d = { NULL, 0 };
    char *path = in_root(root, name), *raw, *s, *p, *e;
    size_t n;
    raw = ns_read_file(path, &n);
    free(path);
    if (!raw) return d;
    s = ns_conv("CP932", "UTF-8", raw, n, NULL);
    free(raw);
    for (p = s; *p; p = *e ? e + 1 : e) {
        for (e = p; *e && *e != '\n'; e++) ;
        d.l = realloc(d.l, sizeof(char *) * (d.n + 1));
        d.l[d.n++] = strndup(p, e - p - (e > p && e[-1] == '\r'));
    }
    free(s);
    return d;
}

static int def_save(const char *root, const char *name, lines d)
{
    size_t n = 0, len;
    int i, ok;
    char *s, *out, *path = in_root(root, name);
    for (i = 0; i < d.n; i++) n += strlen(d.l[i]) + 2;
    s = malloc(n + 1);
    for (n = 0, i = 0; i < d.n; i++) n += sprintf(s + n, "%s\r\n", d.l[i]);
    out = ns_conv("UTF-8", "CP932", s, n, &len);
    ok = ns_write_file(path, out, len);
    free(s); free(out); free(path);
    return ok;
}

static void def_free(lines d)
{
    int i;
    for (i = 0; i < d.n; i++) free(d.l[i]);
    free(d.l);
}

static void add(lines *d, const char *a, const char *b)
{
    char *s = malloc(strlen(a) + strlen(b) + 1);
    sprintf(s, "%s%s", a, b);
    d->l = realloc(d->l, sizeof(char *) * (d->n + 1));
    d->l[d->n++] = s;
}

static void drop(lines *d, int at, int count)
{
    int i;
    for (i = at; i < at + count; i++) free(d->l[i]);
    memmove(d->l + at, d->l + at + count, sizeof(char *) * (d->n - at - count));
    d->n -= count;
}

/* Index of ":<company>" (-1 if none); *end = index after its block. */
static int block(lines d, const char *company, int *end)
{
    int i, j;
    for (i = 0; i < d.n; i++) {
        if (d.l[i][0] == ':' && strcmp(d.l[i] + 1, company) == 0) {
            for (j = i + 1; j < d.n && d.l[j][0] != ':'; j++) ;
            *end = j;
            return i;
        }
    }
    return -1;
}

/* "AA:BB:.." of the company's first "#" line, or NULL. */
static char *block_serial(lines d, const char *company)
{
    int end, i = block(d, company, &end);
    if (i < 0) return NULL;
    for (i++; i < end; i++) if (d.l[i][0] == '#') return strdup(d.l[i] + 1);
    return NULL;
}

static void set_block(lines *d, const char *company, const char *serial)
{
    int end, i = block(*d, company, &end);
    if (i >= 0) drop(d, i, end - i);
    add(d, ":", company);
    add(d, "#", serial);
}

/* The certificate's serial: DER INTEGER content bytes as "AA:BB:.." (colon) and "AABB.." (hex). */
static void serials(X509 *x, char *colon, char *hex)
{
    unsigned char *der = NULL, *c;
    int n = i2d_ASN1_INTEGER((ASN1_INTEGER *)X509_get0_serialNumber(x), &der), h = 2, i;
    if (der[1] & 0x80) h += der[1] & 0x7F;
    colon[0] = hex[0] = 0;
    for (c = der + h, i = 0; c < der + n && i < 60; c++, i++) {
        sprintf(hex + 2 * i, "%02X", *c);
        sprintf(colon + (i ? 3 * i - 1 : 0), i ? ":%02X" : "%02X", *c);
    }
    OPENSSL_free(der);
}

/* Records the certificate in RSMailCert.def and writes <hex>.der (and <hex>.p12 when p12 is given). */
static int store(const char *root, X509 *x, const char *colon, const char *hex, const char *p12, size_t p12len)
{
    lines d = def_load(root, "RSMailCert.def");
    unsigned char *der = NULL;
    int i, n = i2d_X509(x, &der), ok, found = 0;
    char name[300], *path;
    snprintf(name, sizeof name, "%s.der", hex);
    path = in_root(root, name);
    ok = ns_write_file(path, (char *)der, n);
    free(path);
    if (p12) {
        snprintf(name, sizeof name, "%s.p12", hex);
        path = in_root(root, name);
        ok = ok && ns_write_file(path, p12, p12len);
        free(path);
        snprintf(name, sizeof name, "%s.der", hex);
    }
    for (i = 0; i < d.n; i++) found |= strcmp(d.l[i], colon) == 0;
    if (!found) { add(&d, "", colon); add(&d, "File=", name); ok = ok && def_save(root, "RSMailCert.def", d); }
    def_free(d);
    OPENSSL_free(der);
    return ok;
}

/* Removes a serial no company uses any more from RSMailCert.def, with its .der. */
static void drop_if_unused(const char *root, const char *colon)
{
    lines c = def_load(root, "RSMailCustomer.def"), o = def_load(root, "RSMailOwner.def"), d;
    int i, used = 0;
    for (i = 0; i < c.n; i++) used |= c.l[i][0] == '#' && strcmp(c.l[i] + 1, colon) == 0;
    for (i = 0; i < o.n; i++) used |= o.l[i][0] == '#' && strcmp(o.l[i] + 1, colon) == 0;
    def_free(c); def_free(o);
    if (used) return;
    d = def_load(root, "RSMailCert.def");
    for (i = 0; i < d.n; i++) {
        if (strcmp(d.l[i], colon) == 0) {
            if (i + 1 < d.n && strncmp(d.l[i + 1], "File=", 5) == 0) {
                char *path = in_root(root, d.l[i + 1] + 5);
                unlink(path);
                free(path);
                drop(&d, i + 1, 1);
            }
            drop(&d, i, 1);
            def_save(root, "RSMailCert.def", d);
            break;
        }
    }
    def_free(d);
}

static void ssl_error(char *err, int size, const char *what)
{
    unsigned long e = ERR_get_error();
    snprintf(err, size, "%s%s%s", what, e ? ": " : "", e ? ERR_reason_error_string(e) ? ERR_reason_error_string(e) : "" : "");
    ERR_clear_error();
}

int GetKeySerialNumber(const char *company, int customer, char *serial, int serial_size)
{
    char *root = keyroot(NULL, 0), *s = NULL, *p, *q;
    lines d;
    if (serial_size > 0) serial[0] = 0;
    if (!root || !company) { free(root); return 1; }
    d = def_load(root, customer ? "RSMailCustomer.def" : "RSMailOwner.def");
    s = block_serial(d, company);
    def_free(d);
    free(root);
    if (!s) return 1;
    for (p = q = s; *p; p++) if (*p != ':') *q++ = *p;
    *q = 0;
    ns_copy(serial, serial_size, s);
    free(s);
    return 0;
}

int RSMailImportPKCS7(const char *path, const char *company, int overwrite, char *error, int error_size)
{
    char *root = keyroot(error, error_size), *file, *raw, *old = NULL, colon[200], hex[140];
    STACK_OF(X509) *certs = NULL;
    PKCS7 *p7 = NULL;
    X509 *x = NULL;
    BIO *bio;
    size_t n;
    int i, j, ret = 1;
    lines d;
    if (error_size > 0) error[0] = 0;
    if (!root) return 1;
    if (!path || !company || !company[0]) { snprintf(error, error_size, "証明書ファイル名と会社名が必要です。"); free(root); return 1; }
    file = ns_path(path);
    raw = ns_read_file(file, &n);
    if (!raw) { snprintf(error, error_size, "証明書ファイルがありません: %s", path); free(file); free(root); return 1; }
    /* A .p7b (DER or PEM), or a single certificate (.der or PEM). */
    bio = BIO_new_mem_buf(raw, (int)n);
    if ((p7 = d2i_PKCS7_bio(bio, NULL)) == NULL) { BIO_reset(bio); p7 = PEM_read_bio_PKCS7(bio, NULL, NULL, NULL); }
    if (p7 && PKCS7_type_is_signed(p7)) certs = p7->d.sign->cert;
    if (!p7) { BIO_reset(bio); x = d2i_X509_bio(bio, NULL); }
    if (!p7 && !x) { BIO_reset(bio); x = PEM_read_bio_X509(bio, NULL, NULL, NULL); }
    /* The end certificate: the one that issued none of the others. */
    for (i = 0; certs && !x && i < sk_X509_num(certs); i++) {
        X509 *c = sk_X509_value(certs, i);
        for (j = 0; j < sk_X509_num(certs); j++)
            if (j != i && X509_NAME_cmp(X509_get_subject_name(c), X509_get_issuer_name(sk_X509_value(certs, j))) == 0) break;
        if (j == sk_X509_num(certs)) { x = c; X509_up_ref(x); }
    }
    if (!x) { ssl_error(error, error_size, "証明書を読めません"); goto done; }
    serials(x, colon, hex);
    d = def_load(root, "RSMailCustomer.def");
    old = block_serial(d, company);
    if (old && !overwrite && strcmp(old, colon) != 0) {
        snprintf(error, error_size, "「%s」の鍵は既に登録されています。", company);
    } else if (!store(root, x, colon, hex, NULL, 0)) {
        snprintf(error, error_size, "鍵を保存できません: %s", root);
    } else {
        set_block(&d, company, colon);
        ret = def_save(root, "RSMailCustomer.def", d) ? 0 : 1;
        if (ret) snprintf(error, error_size, "RSMailCustomer.def を保存できません。");
        else if (old && strcmp(old, colon) != 0) drop_if_unused(root, old);
    }
    def_free(d);
done:
    X509_free(x);
    PKCS7_free(p7);
    BIO_free(bio);
    free(old); free(raw); free(file); free(root);
    return ret;
}

static int legacy;

int RSMailImportPKCS12(const char *path, const char *password, char *error, int error_size)
{
    char *root = keyroot(error, error_size), *file, *raw, colon[200], hex[140], cn[256] = "";
    const unsigned char *p;
    PKCS12 *p12 = NULL;
    EVP_PKEY *key = NULL;
    X509 *x = NULL;
    STACK_OF(X509) *ca = NULL;
    size_t n;
    int ret = 1;
    lines d;
    if (error_size > 0) error[0] = 0;
    if (!root) return 1;
    /* Windows-made .p12 files use the legacy algorithms (RC2, 3DES). */
    if (!legacy) legacy = OSSL_PROVIDER_load(NULL, "legacy") && OSSL_PROVIDER_load(NULL, "default");
    file = ns_path(path ? path : "");
    raw = ns_read_file(file, &n);
    p = (const unsigned char *)raw;
    if (!raw || (p12 = d2i_PKCS12(NULL, &p, (long)n)) == NULL) { ssl_error(error, error_size, "PKCS#12 ファイルを読めません"); goto done; }
    if (!PKCS12_verify_mac(p12, password ? password : "", -1)) { snprintf(error, error_size, "パスワードが違います。"); ERR_clear_error(); goto done; }
    if (!PKCS12_parse(p12, password ? password : "", &key, &x, &ca) || !x) { ssl_error(error, error_size, "PKCS#12 を開けません"); goto done; }
    serials(x, colon, hex);
    if (X509_NAME_get_text_by_NID(X509_get_subject_name(x), NID_commonName, cn, sizeof cn) < 0)
        X509_NAME_get_text_by_NID(X509_get_subject_name(x), NID_organizationName, cn, sizeof cn);
    if (!store(root, x, colon, hex, raw, n)) { snprintf(error, error_size, "鍵を保存できません: %s", root); goto done; }
    d = def_load(root, "RSMailOwner.def");
    set_block(&d, cn, colon);
    ret = def_save(root, "RSMailOwner.def", d) ? 0 : 1;
    def_free(d);
done:
    EVP_PKEY_free(key);
    X509_free(x);
    sk_X509_pop_free(ca, X509_free);
    PKCS12_free(p12);
    free(raw); free(file); free(root);
    return ret;
}

int DeleteKey(const char *company)
{
    char *root = keyroot(NULL, 0), *serial;
    int end, i, ok;
    lines d;
    if (!root || !company) { free(root); return 1; }
    d = def_load(root, "RSMailCustomer.def");
    serial = block_serial(d, company);
    i = block(d, company, &end);
    if (i < 0) { def_free(d); free(root); return 1; }
    drop(&d, i, end - i);
    ok = def_save(root, "RSMailCustomer.def", d);
    def_free(d);
    if (serial) drop_if_unused(root, serial);
    free(serial); free(root);
    return ok ? 0 : 1;
}
