/*
 * Tells handlers which settings types a change covers. A null list stands for a change of unknown
 * scope, for which IsChanged answers true for every type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoRa.Common.Settings
{
    public sealed class SettingsChangedEventArgs : EventArgs
    {
        private readonly HashSet<Type> changedTypes;

        public SettingsChangedEventArgs(IEnumerable<Type> changedTypes)
        {
            if (changedTypes != null)
                this.changedTypes = new HashSet<Type>(changedTypes);
        }

        public bool IsChanged(Type settingsType)
        {
            // Example: built from [A], IsChanged(A) is true and IsChanged(B) is false. Built from
            // null, both are true.
            return this.changedTypes?.Contains(settingsType) ?? true;
        }

        public bool IsChanged<TSettings>() where TSettings : ISettings
        {
            return this.IsChanged(typeof(TSettings));
        }
    }
}
