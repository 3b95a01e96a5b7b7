/*
 * Provides data-annotation attributes that check one property against another property of the same
 * object, found by name through reflection at validation time. MustEqualIf and RequiredIf act only
 * when the named property holds a given int; otherwise they report success. Both run their checks
 * only in the overload that receives a ValidationContext, and their value-only IsValid throws
 * NotSupportedException.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace APX_Service.Core.Attributes
{
    public class MustEqualAttribute : ValidationAttribute
    {
        public MustEqualAttribute(int value) {}

        public override bool IsValid(object value)
        {
            throw new NotSupportedException();
        }
    }
    public sealed class MustEqualIfAttribute : ValidationAttribute
    {
        private readonly string _propertyName;
        private readonly int _ifEqualsValue;
        private readonly int _mustEqualValue;

        public MustEqualIfAttribute(string propertyName, int ifEqualsValue, int mustEqualValue)
        {
            _propertyName = propertyName;
            _ifEqualsValue = ifEqualsValue;
            _mustEqualValue = mustEqualValue;
        }

        public override bool IsValid(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds the named property on the validated object's type and unboxes its value as int.
        /// For example, SystemSetup with CCProvider 5 and ApxStatus 1 fails, while CCProvider 6
        /// skips the check. The named property must exist and both it and the decorated value must
        /// be ints, or the lookup or cast throws.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Get all the property on the class
            PropertyInfo otherProperty = validationContext.ObjectType.GetTypeInfo()
                                                                    .GetProperties()
                                                                    .Where(x => x.Name == _propertyName)
                                                                    .FirstOrDefault();

            // We want to check if the other property has the prescribed value
            if ((int)otherProperty.GetValue(validationContext.ObjectInstance) == _ifEqualsValue)
            {
                // If the other poperty has the prescribed value then our prop should = _mustEqualValue                                                  
                if ((int)value != _mustEqualValue)
                {
                    // FormatErrorMessage builds the text from the attribute's ErrorMessage and the
                    // decorated property's display name.
                    return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
                }
            }

            return ValidationResult.Success;
        }
    }

    public sealed class RequiredIfAttribute : ValidationAttribute
    {
        private readonly string _propertyName;
        private readonly int _value;

        public RequiredIfAttribute(string propertyName, int value)
        {
            _propertyName = propertyName;
            _value = value;
        }

        public override bool IsValid(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Walks every property and acts only on the one whose name matches. The decorated value is
        /// cast to string, so the attribute fits string properties only. For example, CCProvider 6
        /// with ApxnUrl "  " fails, while CCProvider 5 lets ApxnUrl stay empty.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var properties = validationContext.ObjectType.GetTypeInfo().GetProperties();
            foreach (var property in properties)
            {
                // && short-circuits, so GetValue runs only for the matching property and the
                // string cast only when its value matches.
                if (property.Name == _propertyName && (int)property.GetValue(validationContext.ObjectInstance) == _value &&
                   string.IsNullOrWhiteSpace((string)value))
                {
                    return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
                }
            }

            return ValidationResult.Success;
        }
    }

    public class RequiredIfRangeAttribute : ValidationAttribute
    {
        private readonly string _propertyName;
        private readonly int _value;

        public RequiredIfRangeAttribute(string propertyName, int value, int min)
        {
            _propertyName = propertyName;
            _value = value;
        }

        public override bool IsValid(object value)
        {
            throw new NotSupportedException();
        }
    }
}
