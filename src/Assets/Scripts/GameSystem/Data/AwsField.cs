/*
 * Wraps one scalar, string, array or enum property of a parent object so that a text value can be
 * written into it. AwsObject.GetChildObject creates an AwsField with that parent and the
 * property's PropertyInfo. SetValue then converts the text to the property's type and writes it
 * onto the parent, skipping properties with no setter. Its conversion rules match
 * AwsObject.SetPropertyValue in the types they cover but differ in how bad input is handled.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Data
{
    public class AwsField : AwsObject<AwsField>
    {
        public AwsField N;
        public AwsField S;

        public AwsField(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
        }

        /// <summary>
        /// Properties without a setter, such as UnitDetail.UnitName, are left untouched and nothing
        /// is logged.
        /// </summary>
        public override void SetValue(string value)
        {
            if (parentPropertyInfo.CanWrite)
            {
                SetPropertyValue(parentPropertyInfo, value);
            }
        }

        /// <summary>
        /// Hides the base method with new, so calls from SetValue use these rules and write to
        /// parent rather than this. An enum value must equal a member name exactly, case included;
        /// anything else is logged and the property keeps its value. int, long, double, float and
        /// bool use Parse, so malformed text throws instead of being logged. double and float parse
        /// with the invariant culture.
        /// </summary>
        protected new void SetPropertyValue(PropertyInfo info, string value)
        {
            if (info.PropertyType.BaseType == typeof(System.Enum))
            {
                string[] names = System.Enum.GetNames(info.PropertyType);
                bool found = false;

                foreach (string name in names)
                {
                    if (name == value)
                    {
                        found = true;
                        break;
                    }

                }

                if (found)
                {
                    object valueEnum = System.Enum.Parse(info.PropertyType, value);
                    info.SetValue(parent, valueEnum, null);
                }
                else
                {
                    Common.Debug.LogError("Cannot convert [" + value + "] to " + info.PropertyType.ToString() + " for " + info.Name);
                }
            }
            else if (info.PropertyType == typeof(string[]))
            {
                // Splits on parentheses, ASCII commas and the ideographic comma and drops empty
                // pieces, so "(1,2)" gives "1" and "2".
                string[] array = value.Split("(),、".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                info.SetValue(parent, array, null);
            }
            else if (info.PropertyType == typeof(string))
            {
                info.SetValue(parent, value, null);
            }
            else if (info.PropertyType == typeof(int))
            {
                info.SetValue(parent, int.Parse(value), null);
            }
            else if (info.PropertyType == typeof(int[]))
            {
                // Each piece is parsed on its own. Pieces that fail are logged and skipped, so
                // "(3,x,5)" stores 3 and 5.
                string[] arr = value.Split("(),、".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                List<int> value2 = new List<int>();
                foreach (var item in arr)
                {
                    int val = 0;
                    if (int.TryParse(item, out val))
                    {
                        value2.Add(val);
                    }
                    else
                    {
                        Common.Debug.LogErrorFormat("Invalid param for Int: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
                    }
                }

                // If no piece parses, as with "(a,b)", the property keeps its previous array.
                if (value2.Count > 0)
                {
                    info.SetValue(parent, value2.ToArray(), null);
                }
            }
            else if (info.PropertyType == typeof(long))
            {
                info.SetValue(parent, long.Parse(value), null);
            }
            else if (info.PropertyType == typeof(double))
            {
                info.SetValue(parent, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null);
            }
            else if (info.PropertyType == typeof(float))
            {
                info.SetValue(parent, float.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null);
            }
            else if (info.PropertyType == typeof(bool))
            {
                info.SetValue(parent, bool.Parse(value), null);
            }
        }
    }
}
