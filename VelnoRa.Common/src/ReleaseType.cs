/*
 * Release channels; GetAPIServerUrl maps each Py3 value to its base channel's server.
 */
namespace VelnoRa.Common
{
    public enum ReleaseType
    {
        Dev,
        DevPy3,
        Staging,
        StagingPy3,
        RTM,
        RTMPy3,
    }
}
