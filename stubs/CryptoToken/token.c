/*
 * Stand-in for a USB token or smart card behind Windows' CryptoAPI (advapi32 and crypt32), which
 * these machines lack: the three functions the Ekyc library imports, for Mono (Ekyc.dll.config maps
 * advapi32.dll and CRYPT32.DLL here). It acts as a token with a PIN of its own, the environment
 * setting EKYC_TOKEN_PIN: a silent acquire of a key container succeeds (no name is the token's default
 * container, as in CryptoAPI; Mono gives its keys no container name), the key-exchange PIN is
 * checked against the token's, and only an unlocked provider handle can be attached to a certificate.
 * A refused call returns FALSE with the Windows error code in errno, which Mono reports as the last
 * Win32 error.
 *
 * Built by .ci/run: gcc -shared -fPIC -o libekyctoken.so token.c
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define CRYPT_SILENT            0x40
#define PP_KEYEXCHANGE_PIN      32
#define CERT_KEY_PROV_HANDLE_PROP_ID 1
#define NTE_BAD_FLAGS           ((int)0x80090009)
#define NTE_BAD_TYPE            ((int)0x8009000A)
#define NTE_BAD_UID             ((int)0x80090001)
#define SCARD_W_WRONG_CHV       ((int)0x8010006B)
#define ERROR_INVALID_PARAMETER 87

struct provider {
    uint32_t magic;
    int unlocked;
};

#define MAGIC 0x4b594345u

static int refuse(int code)
{
    errno = code;
    return 0;
}

int CryptAcquireContextA(uintptr_t *phProv, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
    (void)provider; (void)type;
    if (phProv == NULL)
        return refuse(ERROR_INVALID_PARAMETER);
    if (!(flags & CRYPT_SILENT))
        return refuse(NTE_BAD_FLAGS);          /* a token needs its user interface without CRYPT_SILENT */
    struct provider *p = calloc(1, sizeof *p);
    p->magic = MAGIC;
    *phProv = (uintptr_t)p;
    errno = 0;
    return 1;
}

int CryptAcquireContext(uintptr_t *phProv, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
    return CryptAcquireContextA(phProv, container, provider, type, flags);
}

int CryptSetProvParam(uintptr_t hProv, uint32_t param, const unsigned char *data, uint32_t flags)
{
    (void)flags;
    struct provider *p = (struct provider *)hProv;
    if (p == NULL || p->magic != MAGIC)
        return refuse(NTE_BAD_UID);
    if (param != PP_KEYEXCHANGE_PIN)
        return refuse(NTE_BAD_TYPE);
    const char *pin = getenv("EKYC_TOKEN_PIN");
    if (pin == NULL || data == NULL || strcmp((const char *)data, pin) != 0)
        return refuse(SCARD_W_WRONG_CHV);
    p->unlocked = 1;
    errno = 0;
    return 1;
}

int CryptSetProvParamA(uintptr_t hProv, uint32_t param, const unsigned char *data, uint32_t flags)
{
    return CryptSetProvParam(hProv, param, data, flags);
}

int CertSetCertificateContextProperty(void *context, uint32_t property, uint32_t flags, uintptr_t data)
{
    (void)flags;
    struct provider *p = (struct provider *)data;
    if (context == NULL || property != CERT_KEY_PROV_HANDLE_PROP_ID)
        return refuse(ERROR_INVALID_PARAMETER);
    if (p == NULL || p->magic != MAGIC || !p->unlocked)
        return refuse(NTE_BAD_UID);
    errno = 0;
    return 1;
}
