/*
 * Lets the loader build a nested object from a PropertyInfo. GetTypeStr gives the full type name
 * that is compared with a property's type, and Create invokes T's (AwsObjectBase, PropertyInfo)
 * constructor by reflection.
 */
using System.Reflection;

namespace Data
{
    public abstract class AwsObjectFactoryBase
    {
        public abstract string GetTypeStr();
        public abstract AwsObjectBase Create(AwsObjectBase parent_, PropertyInfo info_);
    }

    public class AwsObjectFactory<T> : AwsObjectFactoryBase where T : AwsObject<T>
    {
        public override string GetTypeStr()
        {
            return typeof(T).ToString();
        }

        public override AwsObjectBase Create(AwsObjectBase parent_, PropertyInfo info_)
        {
            // If T has no public constructor with that signature, GetConstructor returns null and
            // this line throws NullReferenceException.
            return (T)typeof(T).GetConstructor(new System.Type[] { typeof(AwsObjectBase), typeof(PropertyInfo) }).Invoke(new object[] { parent_, info_ });
        }
    }
}
