/*
 * Abstract base for settings objects that carries a changed flag with a Changed event, and leaves
 * binary serialization data to subclasses.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace VelnoRa.Common.Settings
{
    [Serializable]
    public abstract class SettingsBase : ISettings, ISerializable
    {
        /// <summary>
        /// The event's backing field is excluded from binary serialization, so subscribers are not
        /// serialized with the settings.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Changed = delegate { };

        private bool isChanged;

        protected SettingsBase()
        { }

        protected SettingsBase(SerializationInfo info, StreamingContext context)
        { }

        [XmlIgnore]
        public bool IsChanged
        {
            get { return this.isChanged; }
            // Only setting true raises Changed. Setting false clears the flag silently, and each
            // later set to true raises the event again.
            protected set
            {
                this.isChanged = value;
                if (this.isChanged)
                    this.Changed(this, EventArgs.Empty);
            }
        }

        public abstract string Category { get; }

        public abstract string Name { get; }

        public abstract Type EditorType { get; }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        { }

        /// <summary>
        /// The base copies only the flag, so copying from a changed instance raises Changed on this
        /// one. The method is virtual so subclasses can copy their own values too.
        /// </summary>
        public virtual void CopyFrom(SettingsBase settings)
        {
            this.IsChanged = settings.IsChanged;
        }
    }
}
