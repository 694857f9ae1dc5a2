/*
 * Practice software choices, with Other for any system not listed.
 */
namespace VelnoRa.Common
{
    public enum PracticeSoftware
    {
        Dentrix,
        Eaglesoft,
        DentrixEnterprise,
        OpenDental,
        PracticeWeb,
        EasyDental,
        Other,
    }
}
