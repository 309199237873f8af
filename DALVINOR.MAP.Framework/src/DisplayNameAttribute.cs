/*
 * Attribute that gives a class, method, property or event a readable name. Two instances are equal
 * when their DisplayName strings match, and GetHashCode uses the same string, so equal instances
 * hash alike.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class DisplayNameAttribute : Attribute
    {
        public static readonly DisplayNameAttribute Default = new DisplayNameAttribute();

        public DisplayNameAttribute() : this(string.Empty)
        {
        }

        public DisplayNameAttribute(string displayName)
        {
            DisplayNameValue = displayName;
        }

        /// <summary>
        /// The getter is virtual, so a subclass can return a computed name while Equals and
        /// GetHashCode still go through DisplayName.
        /// </summary>
        public virtual string DisplayName { get { return DisplayNameValue;} }

        protected string DisplayNameValue { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == this) { return true; }
            DisplayNameAttribute other = obj as DisplayNameAttribute;
            return other != null && other.DisplayName == DisplayName;
        }

        public override int GetHashCode()
        {
            return DisplayName.GetHashCode();
        }

        /// <summary>
        /// Default carries an empty name, so any instance built with an empty string counts as the
        /// default attribute.
        /// </summary>
        public override bool IsDefaultAttribute()
        {
            return Equals(Default);
        }
    }
}
