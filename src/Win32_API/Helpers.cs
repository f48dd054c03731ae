/*
 * Converts between a long and the two-half LARGE_INTEGER form, so that numbers survive the trip
 * both ways.
 */
namespace Win32_API {
    public static class Helpers {
        public static long Int64FromLargeInteger(LARGE_INTEGER value) {
            // The unsigned low half is zero-extended, so the OR adds no sign bits, and the signed
            // high half carries the sign.
            return ((long)value.HighPart << 32) | value.LowPart;
        }

        public static LARGE_INTEGER LargeIntegerFromInt64(long value) {
            LARGE_INTEGER result;
            result.LowPart = (uint)value;
            // The arithmetic shift keeps the sign, so -1 gives a high half of -1 and a low half of
            // 0xFFFFFFFF.
            result.HighPart = (int)(value >> 32);
            return result;
        }
    }
}
