/*
 * Validation rule for WPF bindings that fails when a value's text form is empty.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var validationResult = new ValidationResult(true, null);

            // Null becomes an empty string, so it fails as empty.
            if (value == null)
                value = string.Empty;

            // A single space has length 1 and passes.
            if (value.ToString().Length <= 0)
                validationResult = new ValidationResult(false, "Value is required.");

            return validationResult;
        }
    }
}
