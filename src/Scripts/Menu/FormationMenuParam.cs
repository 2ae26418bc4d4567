/*
 * Bundles the user, party, formation, root object, formation type and VsData as a SubMenuParam.
 */
using UnityEngine;

using Common;

namespace Menu {
	public class FormationMenuParam : SubMenuParam {
		public Data.UserData user;
		public Data.UserParty party;
		public Data.UserFormation form;

		public GameObject formationRoot;
		public FormationController.FormationType formationType;

		public Data.VsData vsData;
	}
}
