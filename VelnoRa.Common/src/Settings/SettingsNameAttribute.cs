/*
 * Marks a settings class with the name JsonFileSettingsManager stores it under, in place of the
 * class name.
 */
using System;

namespace VelnoRa.Common.Settings
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SettingsNameAttribute : Attribute
    {
        public SettingsNameAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }
}
