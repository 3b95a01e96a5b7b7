using System;

namespace LorraTia.DataAccessLayer.Models
{
    /// <summary>Marks a model property with its database field length.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DataLengthAttribute : Attribute
    {
        public DataLengthAttribute(int length) { this.length = length; }
        public int length { get; }
    }

    /// <summary>Marks whether a model property may be shown outside the firm.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PublicAttribute : Attribute
    {
        public bool isPublic { get; set; }
    }

    /// <summary>Marks the default a model property takes when none is given.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DefaultsAttribute : Attribute
    {
        public DefaultsAttribute(DefaultsMeta meta) { this.meta = meta; }
        public DefaultsMeta meta { get; }
    }

    public enum DefaultsMeta
    {
        EmptyString,
        Int,
        NullableFalse,
        NewDate,
        CurrentUser,
        CurrentDate,
        MainPk,
        BoolFalse
    }
}
