/*
 * A named, categorised settings group that raises Changed and names its editor Type.
 */
using System;

namespace VelnoRa.Common.Settings
{
    public interface ISettings
    {
        event EventHandler Changed;
        bool IsChanged { get; }
        string Category { get; }
        string Name { get; }
        Type EditorType { get; }
    }
}
