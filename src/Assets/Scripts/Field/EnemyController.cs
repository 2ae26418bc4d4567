/*
 * Holds the field enemy data given to Init and exposes it read-only, for example to the boss
 * search in EnemyManager.
 */
using UnityEngine;
using Data;

namespace Field
{
	public class EnemyController : MonoBehaviour
	{
		protected FieldEnemyData	enemyData = null;
		public FieldEnemyData		EnemyData {
			get {
				return enemyData;
			}
		}

		public void Init(FieldEnemyData data)
		{
			enemyData = data;
		}
	}



}
