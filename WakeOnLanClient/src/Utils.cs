/*
 * WPF validation rules for the settings inputs: a binding code, an admin email and a server name.
 * Each rule rejects null, non-string and empty values with the same message, and applies its own
 * pattern only after that.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace WakeOnLanClient
{
    internal class BindingCodeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            if (stringValue != null)
            {
                if (!string.IsNullOrEmpty(stringValue))
                {
                    // Accepts exactly six digits, e.g. 123456 passes while 12345 and 1234567 fail;
                    // \d also matches non-ASCII Unicode digits.
                    Regex codeRegex = new Regex(@"^\d{6}$");

                    if (!codeRegex.IsMatch(stringValue))
                    {
                        return new ValidationResult(false, "At least 6 digit.");
                    }
                    return new ValidationResult(true, null);
                }
            }
            return new ValidationResult(false, "Input cannot be empty.");
        }
    }

    internal class AdminValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            if (stringValue != null)
            {
                if (!string.IsNullOrEmpty(stringValue))
                {
                    Regex emailRegex = new Regex(@"^.+@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

                    if (!emailRegex.IsMatch(stringValue))
                    {
                        return new ValidationResult(false, "The email is invalid.");
                    }
                    return new ValidationResult(true, null);
                }
            }
            return new ValidationResult(false, "Input cannot be empty.");
        }
    }

    internal class ServerNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            if (stringValue != null)
            {
                if (!string.IsNullOrEmpty(stringValue))
                {
                    // Any non-empty text is accepted, even text made only of whitespace.
                    return new ValidationResult(true, null);
                }
            }
            return new ValidationResult(false, "Input cannot be empty.");
        }
    }
}
