/*
 * Versions of Eaglesoft that the code distinguishes: V16, V17 and V18.
 */
namespace VelnoRa.Common
{
    public enum EaglesoftVersion
    {
        V16,
        V17,
        V18,
    }
}
