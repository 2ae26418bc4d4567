/*
 * Declares list types that each pass themselves and one element type to AwsArray. Each constructor
 * hands the base a parent object and the PropertyInfo of the member that holds the list; the
 * parameterless constructors pass null for both.
 */
using System.Reflection;

namespace Data
{

	public class UserItem : AwsArray<UserItem, UserItemData>
	{
		/// <summary>
		/// The null parent and property let this list be created without an owning object.
		/// </summary>
		public UserItem() : base(null, null) {}
		public UserItem(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}

	public class UserMaterial : AwsArray<UserMaterial, UserMaterialData>
	{
		/// <summary>
		/// This type and UserParty have only the two-argument constructor, so callers must supply a
		/// parent and a property.
		/// </summary>
		public UserMaterial(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}


	public class UserParty : AwsArray<UserParty, UnitData>
	{
		public UserParty(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}



	public class VsShopList : AwsArray<VsShopList, VsShopData>
	{
		public VsShopList() : base(null, null) {}
		public VsShopList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}

	public class OpponentList : AwsArray<OpponentList, Opponent>
	{
		public OpponentList() : base(null, null) {}
		public OpponentList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}



	public class VsEventList : AwsArray<VsEventList, VsEventData>
	{
		public VsEventList() : base(null, null) {}
		public VsEventList(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}

	public class VsParticipatedEvents : AwsArray<VsParticipatedEvents, VsParticipatedEvent>
	{
		public VsParticipatedEvents() : base(null, null) {}
		public VsParticipatedEvents(AwsObjectBase parent_, PropertyInfo info_) : base(parent_, info_) {}
	}
}
