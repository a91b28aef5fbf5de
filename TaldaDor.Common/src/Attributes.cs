using System;

namespace TaldaDor.Common
{
    /// <summary>
    /// Where a parameter is stored.
    /// </summary>
    public enum StoreType { None, User, System, App, Device }

    /// <summary>
    /// The level a user needs to see or change a parameter.
    /// </summary>
    public enum PermissionLevel { User, Advanced, Admin, Service, SuperAdmin }

    /// <summary>
    /// How a parameter is shown.
    /// </summary>
    public enum ParameterType { Text, Display, Path }

    /// <summary>
    /// Marks a property as a stored setting. The default is kept as the value's text, so true is
    /// "True" and an enum value its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
        public string DefaultValue { get; private set; }
        public StoreType Store { get; private set; }
        public PermissionLevel Level { get; private set; }
        public ParameterType Type { get; set; }
        public string[] Options { get; private set; }

        public ParameterAttribute(object defaultValue, StoreType store, PermissionLevel level, ParameterType type = ParameterType.Text, string[] options = null)
        {
            DefaultValue = defaultValue?.ToString();
            Store = store;
            Level = level;
            Type = type;
            Options = options;
        }
    }

    /// <summary>
    /// The parameter applies only while the named property has the given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ConditionalParameterAttribute : Attribute
    {
        public string Property { get; private set; }
        public string Value { get; private set; }

        public ConditionalParameterAttribute(string property, string value)
        {
            Property = property;
            Value = value;
        }
    }

    /// <summary>
    /// The display order of a member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderAttribute : Attribute
    {
        public int Order { get; private set; }

        public OrderAttribute(int order)
        {
            Order = order;
        }
    }
}
