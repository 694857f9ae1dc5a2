/*
 * Automation speed settings: slow, the defaults, or fast.
 */
namespace VelnoRa.Common.ExtractAndImport
{
    public enum AutomationTiming
    {
        Slow,
        Defaults,
        Fast,
    }
}
