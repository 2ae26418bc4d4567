/*
 * Holds the child objects of a JSON array in items. GetChildObject makes a fresh item, PutObject
 * appends a finished one, and the begin and end tokens wrap the list as "Name": [ ... ].
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Data
{
    public class AwsArray<AwsType, ChildType> : AwsObject<AwsType> where AwsType : AwsObjectBase where ChildType : AwsObjectBase,new()
    {
        public List<ChildType> items;

        public AwsArray(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_)
        {
            items = new List<ChildType>();
        }

        public override AwsObjectBase GetChildObject(string childName)
        {
            // childName is ignored, and each call makes a new detached item, which is why
            // ChildType must have a parameterless constructor.
            ChildType obj = new ChildType();
            return obj;
        }

        public override void PutObject(AwsObjectBase child)
        {
            // The cast throws InvalidCastException if the child is not a ChildType.
            items.Add((ChildType)child);
        }

        public IList<ChildType> Items
        {
            get
            {
                return items;
            }
        }

        public override string GetBeginToken(PropertyInfo info)
        {
            return "\"" + info.Name + "\": [";
        }

        public override string GetEndToken()
        {
            return "]";
        }
    }
}
