/* Stand-in for EnCnt.DLL: the LitesNavi client's password cipher (same scheme as cccom.c, its own key) and the
 * import / delete of a company's certificate in the RSMail key store (rsmail.c). */
#include "native.h"

int RSMailImportPKCS7(const char *path, const char *company, int overwrite, char *error, int error_size);
int DeleteKey(const char *company);

void fnEnCnt_Config_EncPasswd(const char *plain, char *enc) { ns_cipher(plain, enc, "EnCnt.LitesNavi.Client", 0); }
void fnEnCnt_Config_DecPasswd(const char *enc, char *plain) { ns_cipher(enc, plain, "EnCnt.LitesNavi.Client", 1); }

/* 0 = imported, 1 = failed. */
int fnEnCnt_Cert_OImpoert(const char *cert_path, const char *company)
{
    char error[1024];
    return RSMailImportPKCS7(cert_path, company, 1, error, sizeof error) == 0 ? 0 : 1;
}

void fnEnCnt_Cert_Odelete(const char *company) { DeleteKey(company); }
