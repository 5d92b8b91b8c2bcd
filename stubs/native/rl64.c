/*
 * Stand-in for rl64, the CopyMinder licence key/server library imported by
 * 002_ArenaCommon/src/license/CopyMinder.cs.
 *
 * This is a stand-in that always refuses: checks and getters return
 * CM_E_NOT_PROTECTED (88, "not protected by CopyMinder"), numeric outputs are set
 * to 0, string outputs to "", and the SDA calls transfer no bytes.
 */

#define CM_E_NOT_PROTECTED 88

/* Sets *out to 0 (when given) and returns the refusal. */
static int refuse_int(int *out)
{
    if (out)
        *out = 0;
    return CM_E_NOT_PROTECTED;
}

/* Writes "" (callers' StringBuilders may hold as little as that) and refuses. */
static int refuse_str(char *out)
{
    if (out)
        out[0] = '\0';
    return CM_E_NOT_PROTECTED;
}

int CM_CheckProtection(int options)
{
    (void)options;
    return CM_E_NOT_PROTECTED;
}

int CM_CheckProtectionWithAlgorithm(int options, int NumAlgVars, const int *algVars, int *algResult)
{
    (void)options;
    (void)NumAlgVars;
    (void)algVars;
    return refuse_int(algResult);
}

int CM_GetDid(char *did) { return refuse_str(did); }
int CM_GetExtendedError(char *extendedError) { return refuse_str(extendedError); }
int CM_GetProductCode(char *prodcode) { return refuse_str(prodcode); }
int CM_GetProductKeyA(char *prodkey) { return refuse_str(prodkey); }

int CM_GetExpiryDate(int *expiryDate) { return refuse_int(expiryDate); }
int CM_GetFeatures(int *features) { return refuse_int(features); }
int CM_GetLastSuccess(int *lastSuccess) { return refuse_int(lastSuccess); }
int CM_GetLocalExecsLeft(int *localExecsLeft) { return refuse_int(localExecsLeft); }
int CM_GetMaxNetUsers(int *maxNetUsers) { return refuse_int(maxNetUsers); }
int CM_GetNextWebAccess(int *nextWebAccess) { return refuse_int(nextWebAccess); }
int CM_GetWebExecsLeft(int *webExecsLeft) { return refuse_int(webExecsLeft); }
int CM_IsItTrial(int *isTrial) { return refuse_int(isTrial); }
int CM_GetNetworkUserID(int *netUserID) { return refuse_int(netUserID); }

int CM_EndNetworkUser(void)
{
    return 0;
}

int CM_EndNetworkUserID(int netUserID)
{
    (void)netUserID;
    return 0;
}

int CM_SDA_Read(unsigned char *buffer, int offset, int numBytesToRead, int *numBytesRead, int flags)
{
    (void)buffer;
    (void)offset;
    (void)numBytesToRead;
    (void)flags;
    return refuse_int(numBytesRead);
}

int CM_SDA_Write(const unsigned char *buffer, int offset, int numBytesToWrite, int *numBytesWritten, int flags)
{
    (void)buffer;
    (void)offset;
    (void)numBytesToWrite;
    (void)flags;
    return refuse_int(numBytesWritten);
}
