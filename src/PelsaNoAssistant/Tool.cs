/*
 * WPF validation rules that accept input only when its text parses as a number inside a fixed
 * closed range. ModuleItem records one module's type, id, loader and app versions, device id bytes
 * and robot, and has a static byte-by-byte device id comparison.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace PelsaNoAssistant
{
    /// <summary>
    /// Validate calls value.ToString(), so a null value throws instead of failing validation. The
    /// cultureInfo argument is not used; Int32.TryParse reads the text with the thread's current
    /// culture.
    /// </summary>
    public class RangeValidation0_100 : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int num = 0;
            if (Int32.TryParse(value.ToString(), out num))
            {
                // Both bounds are inclusive: "0" and "100" pass, while "101", "-1" and "12.5"
                // fail, the last because integer parsing rejects decimals.
                if (0 <= num && num <= 100)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Validation Failed,between [0,100]");
        }
    }

    public class RangeValidationUInt16 : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int num = 0;
            if (Int32.TryParse(value.ToString(), out num))
            {
                // The text is parsed as int first, so "70000" parses but fails the range, while
                // "65535" passes.
                if (0 <= num && num <= 65535)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Validation Failed,between [0,65535]");
        }
    }

    public class RangeValidationByte : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int num = 0;
            if (Int32.TryParse(value.ToString(), out num))
            {
                // Same inclusive check with an upper bound of 255: "255" passes and "256" fails.
                if (0 <= num && num <= 255)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Validation Failed,between [0,255]");
        }
    }

    public class RangeValidationUFloat : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float num = 0;
            if (float.TryParse(value.ToString(), out num))
            {
                // Inclusive float range: "6553.5" passes and "6553.6" fails.
                if (0.0 <= num && num <= 6553.5)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Validation Failed, between [0.0,6553.5]");
        }
    }

    public class RangeValidationBFloat : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float num = 0;
            if (float.TryParse(value.ToString(), out num))
            {
                // Same shape with an upper bound of 25.5: "25.5" passes and "25.6" fails.
                if (0.0 <= num && num <= 25.5)
                {
                    return new ValidationResult(true, null);
                }
            }

            return new ValidationResult(false, "Validation Failed, between [0.0,25.5]");
        }
    }

    public class ModuleItem
    {
        public byte ModuleType;
        public byte ModuleId;
        public UInt32 Loader_version;
        public UInt32 App_version;
        public byte[] DeviceId;
        public UInt32 Reserved=0;
        public robot_property_t Robot;

        public ModuleItem(byte type, byte id, UInt32 loadversion, UInt32 appversion,byte[] devicedid,robot_property_t robot, UInt32 reserved = 0)
        {
            ModuleType = type;
            ModuleId = id;
            Loader_version = loadversion;
            App_version = appversion;
            // The device id array is stored as given, not copied, so later changes the caller
            // makes to it show through this item.
            DeviceId = devicedid;
            Robot = robot;
            Reserved = reserved;
        }

        /// <summary>
        /// Null on either side gives false, even when both are null. Otherwise the arrays match
        /// only with equal length and equal bytes at each index, so {1,2} against {1,2,3} is false.
        /// </summary>
        public static bool IsDeviceIdEqual(byte[] t1,byte[] t2)
        {
            if (t1==null||t2==null)
            {
                return false;
            }
            if (t1.Length != t2.Length)
            {
                return false;
            }
            for (int i = 0; i < t1.Length;i++)
            {
                if (t1[i]!=t2[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
