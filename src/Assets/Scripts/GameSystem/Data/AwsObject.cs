/*
 * Gives every data class its reflection-based loading and saving. During loading, GetChildObject
 * and GetArrayObject turn a key into a child. That child is an AwsField wrapper for scalar,
 * string, array and enum properties, or an object made by a registered factory whose type string
 * matches the property's type. PutObject then stores a finished child object into the property
 * named by its PropertyInfo, while SetProperty finds a public property by name and converts text
 * by its type. Save and Load move the whole object to and from a file through AwsJsonSerializer,
 * optionally passing the text through Util.Crypter with a key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Data
{
    /// <summary>
    /// Type is the concrete subclass, as in ActionData : AwsObject&lt;ActionData&gt;, and
    /// AwsObjectFactory&lt;T&gt; requires exactly that form.
    /// </summary>
    public class AwsObject<Type> : AwsObjectBase where Type : AwsObjectBase
    {
        public delegate void OnChangeDelegate();
        private OnChangeDelegate onChangeHandler;

        public AwsObject(AwsObjectBase parent_, PropertyInfo info_)
        {
            parentPropertyInfo = info_;
            parent = parent_;
        }

        /// <summary>
        /// add and remove are marked Synchronized, so subscriptions made from different threads
        /// take this instance's lock one at a time.
        /// </summary>
        public event OnChangeDelegate OnChangeEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.onChangeHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.onChangeHandler -= value;
            }
        }

        /// <summary>
        /// Nothing in this class calls PropertyChange; callers raise it after changing values. With
        /// no listeners it does nothing.
        /// </summary>
        public void PropertyChange()
        {
            if (onChangeHandler != null)
                onChangeHandler();
        }

        /// <summary>
        /// AwsField children hold no object to store here, because their text reaches this object's
        /// property through AwsField.SetValue. Any other child is assigned to the property of this
        /// object described by its own PropertyInfo, so it must have been created with one, as
        /// GetChildObject and the factories do.
        /// </summary>
        public override void PutObject(AwsObjectBase child)
        {
            if (child is AwsField)
            {
                return;
            }
            child.GetParentPropertyInfo().SetValue(this, child, null);
        }

        public override AwsObjectBase GetChildObject(string childName)
        {
            // Looks up a public property by exact name; an unknown key returns null.
            PropertyInfo info = this.GetType().GetProperty(childName);

            if (info != null)
            {
                // Enum types are matched through their BaseType, so any enum property gets an
                // AwsField. For example, ActionData's "Area" key yields an AwsField over the
                // ActionArea property.
                if (info.PropertyType == typeof(int)
                    || info.PropertyType == typeof(long)
                    || info.PropertyType == typeof(float)
                    || info.PropertyType == typeof(double)
                    || info.PropertyType == typeof(string)
                    || info.PropertyType == typeof(bool)
                    || info.PropertyType == typeof(string[])
                    || info.PropertyType == typeof(int[])
                    || (info.PropertyType.BaseType == typeof(System.Enum)))
                {
                    return new AwsField(this, info);
                }

                // Any other property type needs a factory registered with AwsJsonSerializer whose
                // type string equals the full type name, such as "Data.ComboParam". With no match
                // the result is null.
                foreach (var factory in AwsJsonSerializer.GetObjectFactory())
                {
                    if (factory.GetTypeStr() == info.PropertyType.ToString())
                        return factory.Create(this, info);
                }

                return null;
            }

            return null;
        }

        public override AwsObjectBase GetArrayObject(string childName)
        {
            // Same lookup as GetChildObject, but only against the array factories, for list
            // properties such as PartyData.ActionData of type ActionDataList.
            PropertyInfo info = this.GetType().GetProperty(childName);

            if (info != null)
            {
                foreach (var factory in AwsJsonSerializer.GetArrayFactory())
                {
                    if (factory.GetTypeStr() == info.PropertyType.ToString())
                        return factory.Create(this, info);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Value only.
        /// </summary>
        public override void SetValue(string value)
        {
            // The base only logs; AwsField overrides this to write the value into its parent.
            Common.Debug.Log("override this method to apply the value");
        }

        /// <summary>
        /// Names with no matching public property are ignored without logging.
        /// </summary>
        public override void SetProperty(string name, string value)
        {
            PropertyInfo info = this.GetType().GetProperty(name);

            if (info != null)
            {
                SetPropertyValue(info, value);
            }
        }

        /// <summary>
        /// Converts text by the property's type and writes it on this object; property types not
        /// listed below are ignored. An enum value must equal a member name exactly, case included,
        /// or the property is left unchanged with no log. Numeric and bool text that fails TryParse
        /// is logged and leaves the property unchanged. double and float use the invariant culture,
        /// so "1.5" parses and "1,5" does not.
        /// </summary>
        protected void SetPropertyValue(PropertyInfo info, string value)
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
                    info.SetValue(this, valueEnum, null);
                }
            }
            else if (info.PropertyType == typeof(string[]))
            {
                // Splits on parentheses, ASCII commas and the ideographic comma and drops empty
                // pieces, so "(0,1)" becomes "0" and "1".
                string[] array = value.Split("(),、".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                info.SetValue(this, array, null);
            }
            else if (info.PropertyType == typeof(string))
            {
                info.SetValue(this, value, null);
            }
            else if (info.PropertyType == typeof(int))
            {
                int intValue = 0;
                if (int.TryParse(value, out intValue))
                    info.SetValue(this, intValue, null);
                else
                    Common.Debug.LogErrorFormat("Invalid param for Int: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
            }
            else if (info.PropertyType == typeof(int[]))
            {
                // Bad pieces are logged and skipped, so "(3,x,5)" stores 3 and 5. If none parse,
                // the property keeps its old value.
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

                if (value2.Count > 0)
                {
                    int[] setObject = new int[value2.Count];
                    value2.CopyTo(setObject);
                    info.SetValue(this, setObject, null);
                }

            }
            else if (info.PropertyType == typeof(long))
            {
                long longValue = 0;
                if (long.TryParse(value, out longValue))
                    info.SetValue(this, longValue, null);
                else
                    Common.Debug.LogErrorFormat("Invalid param for Long: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
            }
            else if (info.PropertyType == typeof(double))
            {
                double doubleValue = 0.0;
                if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out doubleValue))
                    info.SetValue(this, doubleValue, null);
                else
                    Common.Debug.LogErrorFormat("Invalid param for Double: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
            }
            else if (info.PropertyType == typeof(float))
            {
                float floatValue = 0.0f;
                if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatValue))
                    info.SetValue(this, floatValue, null);
                else
                    Common.Debug.LogErrorFormat("Invalid param for Float: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
            }
            else if (info.PropertyType == typeof(bool))
            {
                bool boolValue = false;
                if (bool.TryParse(value, out boolValue))
                    info.SetValue(this, boolValue, null);
                else
                    Common.Debug.LogErrorFormat("Invalid param for Bool: P:{0} C:{1} V:{2}", info.Name, GetType().ToString(), value);
            }
        }

        /// <summary>
        /// Keys the object by its full type name, for example "Data.BattleData": {.
        /// </summary>
        public override string GetBeginToken()
        {
            return "\"" + GetType().ToString() + "\": {";
        }

        /// <summary>
        /// Used when the object is a named property of a parent, for example "PlayerParty": {.
        /// </summary>
        public override string GetBeginToken(PropertyInfo info)
        {
            return "\"" + info.Name + "\": {";
        }

        public override string GetEndToken()
        {
            return "}";
        }

        public override string GetArrayItemBeginToken(PropertyInfo info)
        {
            return "{";
        }

        public override string GetArrayItemEndToken()
        {
            return "}";
        }

        public override IList<string> GetIgnoreFieldNames()
        {
            return new List<string>();
        }

        /// <summary>
        /// Creates the directory if it is missing, then overwrites any existing file with the text
        /// returned by AwsJsonSerializer.Deserialize(this, true).
        /// </summary>
        public override void Save(string filePath)
        {
            var dir = System.IO.Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            string json = AwsJsonSerializer.Deserialize(this, true);

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath))
            {
                using (System.IO.TextWriter writer = System.IO.TextWriter.Synchronized(file))
                {
                    writer.Write(json);
                    writer.Close();

                    Common.Debug.Log("Saved aws object to " + filePath);
                }
            }
        }

        /// <summary>
        /// Same as Save, except the text is passed through Util.Crypter.Encrypt with key before it
        /// is written.
        /// </summary>
        public override void SaveWithEncrypt(string filePath, string key)
        {
            var dir = System.IO.Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            string json = AwsJsonSerializer.Deserialize(this, true);
            string encValue = Util.Crypter.Encrypt(key, json);
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath))
            {
                using (System.IO.TextWriter writer = System.IO.TextWriter.Synchronized(file))
                {
                    writer.Write(encValue);
                    writer.Close();
                    Common.Debug.Log("Saved & Encrypt aws object to " + filePath);
                }
            }
        }

        /// <summary>
        /// A missing file is not an error: the method returns and the object keeps its current
        /// values. Otherwise the whole file is read and handed to AwsJsonSerializer.Serialize to
        /// fill this object.
        /// </summary>
        public void Load(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(filePath))
                {
                    string json = file.ReadToEnd();
                    AwsJsonSerializer.Serialize(json, this);

                    file.Close();
                }
            }
        }

        /// <summary>
        /// Reads the whole file, decrypts it with key through Util.Crypter.Decrypt and fills this
        /// object from the result. A missing file leaves the object unchanged.
        /// </summary>
        public void LoadWithDecrypt(string filePath, string key)
        {
            if (System.IO.File.Exists(filePath))
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(filePath))
                {
                    string encValue = file.ReadToEnd();
                    string json = Util.Crypter.Decrypt(key, encValue);
                    AwsJsonSerializer.Serialize(json, this);

                    file.Close();
                }
            }
        }
    }
}
