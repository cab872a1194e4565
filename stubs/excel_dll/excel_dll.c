/* Stand-in for Depu's native excel_dll.dll: IGAIN_REG_CALCULATION computes the gain registers from the target current and knee. */
#include <math.h>

/* REG08 低字节 = 增益码 round(ISET / 0.1)，限 0..255；REG0F 3..0 位 = 拐点灰阶 CORNER；其余位保留 */
int IGAIN_REG_CALCULATION(int *REG08, int *REG0F, const char *CHIP_NAME, double ISET, int CORNER)
{
    long gain = lround(ISET / 0.1);
    gain = gain < 0 ? 0 : (gain > 255 ? 255 : gain);
    *REG08 = (*REG08 & ~0xFF) | (int)gain;
    *REG0F = (*REG0F & ~0x0F) | (CORNER & 0x0F);
    return 0;
}
