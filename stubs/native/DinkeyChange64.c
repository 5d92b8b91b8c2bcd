/*
 * Stand-in for DinkeyChange64, the 64-bit library of a USB licence dongle, as
 * imported by 002_ArenaCommon/src/license/DinkeyChange.cs.
 *
 * This is a stand-in for a dongle that is never there: every call fails with
 * DC_ERR_NO_DONGLE (a value chosen here, not the vendor's) and sets its out
 * values to 0. No input makes any call succeed.
 */
#include <stdint.h>

#define DC_ERR_NO_DONGLE 401

int DCGetInfo(int type_mask, int model_mask, const char *prodcode_mask, int array_length, int *num_found,
              int *type, int *model, uint8_t *prodcode, uint32_t *dongle_number, int *update_number)
{
    (void)type_mask;
    (void)model_mask;
    (void)prodcode_mask;
    (void)array_length;
    (void)type;
    (void)model;
    (void)prodcode;
    (void)dongle_number;
    (void)update_number;
    if (num_found)
        *num_found = 0;
    return DC_ERR_NO_DONGLE;
}
