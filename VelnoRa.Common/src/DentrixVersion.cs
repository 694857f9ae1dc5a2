/*
 * Versions of Dentrix that the code distinguishes: G5 and G6.
 */
namespace VelnoRa.Common
{
    public enum DentrixVersion
    {
        G5,
        G6,
    }
}
