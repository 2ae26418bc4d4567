/*
 * Turns an object's public instance fields into indented "name: value" text by reflection, one tab
 * per nesting level. Class-typed values are expanded recursively when drillDown is set. String
 * arrays are printed inline, and other lists print a "-" line per element followed by that
 * element's fields.
 */
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// Runtime Reflection
/// </summary>
namespace Util
{
    public class ClassDump
    {
        public static string GetDumpStr( object obj, bool drillDown, int scope = 0)
        {
            string str = string.Empty;

            var fields = obj.GetType().GetFields( BindingFlags.Public | BindingFlags.Instance);
            if(fields == null)
            {
                return string.Empty;
            }

            foreach(var field in fields)
            {
                if(field == null)
                {
                    continue;
                }

                // Fields holding null are left out entirely, so the output shows only fields that
                // hold something.
                var v = field.GetValue(obj);
                if(v == null)
                {
                    continue;
                }

                for(int j = 0; j < scope; j++)
                {
                    str += "\t";
                }
                str += field.Name + ": " + v.ToString() + Environment.NewLine;

                //Field value is class-type
                if(drillDown && !field.IsLiteral && scope < 5 &&
                    field.FieldType != typeof(string) &&
                    field.FieldType != typeof(int) &&
                    field.FieldType != typeof(float) &&
                    field.FieldType != typeof(double) &&
                    v != null)
                    {
                        // Reached only while scope is below 5, so field expansion stops at six
                        // levels. String, int, float and double values are printed but never
                        // expanded.
                        str += GetDumpStr(v, drillDown, scope+1);
                    }

                //Field value is list like object.
                if(v is string[])
                {
                    for(int j = 0; j < scope+1; j++)
                    {
                        str += "\t";
                    }
                    // A string array such as {"a","b"} prints as "(a,b,)" one level deeper. It is
                    // tested before IList, which arrays also implement.
                    str += "(";
                    foreach(var l in (string[])v)
                    {
                        str += l + ",";
                    }
                    str += ")" + Environment.NewLine;
                }
                else if(v is IList)
                {
                    // List elements are dumped whatever drillDown is, each under a "-" marker one
                    // level deeper. A null element leaves only its marker.
                    var t = v as IList;
                    for(int j = 0; j < t.Count; j++)
                    {
                        for(int k = 0; k < scope+1; k++)
                        {
                            str += "\t";
                        }
                        str += "-" + Environment.NewLine;
                        if(t[j] != null)
                        {
                            str += GetDumpStr(t[j], drillDown, scope+1);
                        }
                    }
                }

            }
            
            return str;
        }
    }
}
