/*
 * Byte-size units whose values step by three, matching decimal exponents (KB = 3 for 10^3 bytes).
 */
namespace Common.Enums
{
    public enum DataFormat
    {
        TB = 12,
        GB = 9,
        MB = 6,
        KB = 3,
        Bytes = 0,
    }
}
