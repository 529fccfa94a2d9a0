using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RaltaNia.UserControls
{
    /// <summary>
    /// Checks a text box with one of the RangeValidation rules: a failing box turns red, with the
    /// rule's message as its tooltip.
    /// </summary>
    public static class InputCheck
    {
        public static bool Valid(TextBox box, ValidationRule rule)
        {
            ValidationResult result = rule.Validate(box.Text, CultureInfo.CurrentCulture);
            box.BorderBrush = result.IsValid ? SystemColors.ControlDarkBrush : Brushes.Red;
            box.ToolTip = result.ErrorContent;
            if (!result.IsValid)
            {
                Shell.WriteLine(Shell.LogType.ERROR, "输入错误:{0}", result.ErrorContent);
            }
            return result.IsValid;
        }
    }
}
