/*
 * Stand-in for rl64, the CopyMinder licence key/server library imported by
 * 002_ArenaCommon/src/license/CopyMinder.cs.
 *
 * This is a stand-in that always refuses: checks and getters return
 * CM_E_NOT_PROTECTED (88, "not protected by CopyMinder"), numeric outputs are set
 * to 0 and string outputs to "". Only the calls LicenseChecker.cs makes are here.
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

int CM_CheckProtectionWithAlgorithm(int options, int NumAlgVars, const int *algVars, int *algResult)
{
    (void)options;
    (void)NumAlgVars;
    (void)algVars;
    return refuse_int(algResult);
}

int CM_GetProductCode(char *prodcode) { return refuse_str(prodcode); }
int CM_GetFeatures(int *features) { return refuse_int(features); }
int CM_IsItTrial(int *isTrial) { return refuse_int(isTrial); }

int CM_EndNetworkUser(void)
{
    return 0;
}
