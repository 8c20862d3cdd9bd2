#!/bin/bash
# Stand-in for an installed LitesNavi: made the sample certificates once (they are committed; run again only to
# renew them, which also renews the resource of LitesNavi_CertUpdate_201801). A two-level sample CA as the CINET
# CA would issue them (sha256RSA, subject tags as class_CINET_Cert parses them: OU=CompanyCode-, OU=CPN-,
# OU=CMN-, CN = role, E = mail), and:
#   certs/root.der, certs/sub.der        the CA (m_cert_root priority 1 and 0 of the cloud database)
#   certs/own.p12 (password in own.pass) the own company's key, legacy PKCS#12 so that Mono reads it
#   certs/<serial>.der                   partner certificates now in the key store
#   ../../src/LitesNavi_CertUpdate_201801/Resources/_117330000000_PELMERA.p7b  the partner's new certificate
#                                        (serial 0x3230303032363833) bundled in the tool
set -e
cd "$(dirname "$0")"
OUT=certs; RES=../../src/LitesNavi_CertUpdate_201801/Resources
T=$(mktemp -d); trap 'rm -rf "$T"' EXIT
ext() { printf '%s\n' "[v]" "subjectKeyIdentifier=hash" "authorityKeyIdentifier=keyid:always" "$@" > "$T/ext"; }
openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 7300 -set_serial 0x01 -subj "/C=JP/O=Sample Certification Authority/CN=Sample Root CA" \
    -addext basicConstraints=critical,CA:true -keyout "$T/root.key" -out "$T/root.pem" 2>/dev/null
ext "basicConstraints=critical,CA:true"
openssl req -new -newkey rsa:2048 -nodes -subj "/C=JP/O=Sample Certification Authority/CN=Sample Sub CA G2" -keyout "$T/sub.key" -out "$T/sub.csr" 2>/dev/null
openssl x509 -req -sha256 -days 7200 -set_serial 0x02 -in "$T/sub.csr" -CA "$T/root.pem" -CAkey "$T/root.key" -extfile "$T/ext" -extensions v -out "$T/sub.pem" 2>/dev/null
# end certificate: serial (hex) code name mail file
ee() {
    ext "basicConstraints=CA:false" "keyUsage=digitalSignature,keyEncipherment"
    openssl req -new -newkey rsa:2048 -nodes -utf8 -subj "/C=JP/O=CINET/OU=CompanyCode-$2/OU=CPN-$3/OU=CMN-$(echo "$2" | cut -c1-12)9/CN=代表取締役/emailAddress=$4" \
        -keyout "$T/$5.key" -out "$T/$5.csr" 2>/dev/null
    openssl x509 -req -sha256 -days 7000 -set_serial "0x$1" -in "$T/$5.csr" -CA "$T/sub.pem" -CAkey "$T/sub.key" -extfile "$T/ext" -extensions v -out "$T/$5.pem" 2>/dev/null
}
ee 3130303031303031 117330000001 サンプル建設株式会社 company@litesnavi.example own
ee 3230303031323334 117330000000 株式会社ペルメラ asp@edi-partner.example pelmera_old
ee 3230303032363833 117330000000 株式会社ペルメラ asp@edi-partner.example pelmera_new
ee 3230303033303031 117330000002 東西工業株式会社 edi@tozai.example tozai
mkdir -p "$OUT" "$RES"
openssl x509 -in "$T/root.pem" -outform DER -out "$OUT/root.der"
openssl x509 -in "$T/sub.pem" -outform DER -out "$OUT/sub.der"
echo -n "sample-p12-pass" > "$OUT/own.pass"
openssl pkcs12 -export -legacy -inkey "$T/own.key" -in "$T/own.pem" -name own -passout "file:$OUT/own.pass" -out "$OUT/own.p12"
openssl x509 -in "$T/pelmera_old.pem" -outform DER -out "$OUT/3230303031323334.der"
openssl x509 -in "$T/tozai.pem" -outform DER -out "$OUT/3230303033303031.der"
openssl crl2pkcs7 -nocrl -certfile "$T/pelmera_new.pem" -outform DER -out "$RES/_117330000000_PELMERA.p7b"
