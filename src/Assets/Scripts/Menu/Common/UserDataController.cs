/*
 * Holds the logged-in user's server data together with locally stored per-unit state (current HP
 * and skill points), and advances stamina and HP over time. Init stores the login data, loads
 * local data, reads the area's stamina weight, builds the party and saves, and the other methods
 * rely on it having run. Update regenerates stamina every frame and heals the party once stamina
 * is full. WalkOnField spends stamina for movement and either heals formed units or wears down
 * every unit. partyUnits holds each member plus the friend leader, and formedUnits holds
 * current-formation members until they reach full HP.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Common;

namespace Menu
{
    public class UserDataController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a unit's server record with its local mutable state. hpMax and heal are computed
        /// from the unit table at setup, and formationPos stays -1 for units outside the current
        /// formation.
        /// </summary>
        public class PartyUnit
        {
            public Data.UnitData unit;
            public Data.Local.UnitData localUnit;
            public int hpMax = 0;
            public int heal = 0;
            public int formationPos = -1;
        }

        /// <summary>
        /// Upper bound on the stamina one WalkOnField call may spend. It is also the divisor that
        /// turns recoverRate arguments into fractions, so a rate of 25 restores 25% of the maximum.
        /// </summary>
        protected const float StaminaConsumeSpeedMax = 100.0f;

		public MenuController menuController;
        protected FieldMapUIController uiController;

        protected Data.UserLoginData loginData;

        private Data.Local.LocalData localData;

        /// <summary>
        /// Spans are in milliseconds: with 20000, one stamina point returns every 20 seconds. Start
        /// replaces these defaults through UpdateDebugParam.
        /// </summary>
        protected long staminaRecoverTimeSpan = 20000L;
        protected long unitHpRecoverTimeSpan = 20000L;
        protected float staminaConsumeSpeed = 2.0f;
        protected float fieldStaminaWeight = 1.0f;
        protected float unitHpRecoverRate = 0.3f;
        protected float allUnitHpRecoverRate = 0.01f;
        /// <summary>
        /// Fraction of hpMax lost per unit of walking delta once stamina is spent; see
        /// ReduceAllUnitHp.
        /// </summary>
        protected float unitHpReduceRate = 0.8f;

        /// <summary>
        /// Milliseconds until stamina is full again, recomputed by UpdateStamina every frame; 0
        /// while stamina is full.
        /// </summary>
        public long staminaRecoverTimeRamained;

        protected List<PartyUnit> partyUnits = new List<PartyUnit>();
        /// <summary>
        /// Units leave this list as they reach full HP, so it is also the set that walking still
        /// heals.
        /// </summary>
        protected List<PartyUnit> formedUnits = new List<PartyUnit>();

        /// <summary>
        /// Before Init each read returns a new empty object, so values written to it are not kept.
        /// </summary>
        public Data.UserLoginData LoginData
        {
            get
            {
                return loginData == null ? (new Data.UserLoginData()) : loginData;
            }
        }

        public Data.UserData UserData
        {
            get
            {
                // Never yields null. Without login data each read gives a fresh UserData, so
                // writes made before Init are lost.
                return loginData == null || loginData.UserData == null ? new Data.UserData() : loginData.UserData;
            }
        }

        public Data.UserParty PartyData
        {
            get
            {
                // Unlike LoginData and UserData, this and FormationData read loginData directly,
                // so they need Init to have run.
                return loginData.UserParty;
            }
        }

        public Data.UserFormation FormationData
        {
            get
            {
                return loginData.UserFormation;
            }
        }

        public FieldMapUIController UserFieldUI
        {
            get {
                return uiController;
            }
        }

        public List<PartyUnit> PartyUnits
        {
            get {
                return partyUnits;
            }
        }

        public List<PartyUnit> FormedUnits
        {
            get {
                return formedUnits;
            }
        }

        public void UpdateDebugParam()
        {
            // The configured span is multiplied by 1000 for the millisecond timers, and both the
            // stamina span and the unit HP span take that same value.
            staminaRecoverTimeSpan = DebugConfig.Instance.StaminaRecoverTimeSpan * 1000;
            unitHpRecoverTimeSpan = DebugConfig.Instance.StaminaRecoverTimeSpan * 1000;
            staminaConsumeSpeed = DebugConfig.Instance.StaminaConsumeSpeed;
            unitHpRecoverRate = DebugConfig.Instance.UnitHpRecoverRate;
        }

		void Start () {
            UpdateDebugParam();
		}

        public void Init(Data.UserLoginData data)
        {
            // Order matters: localData must be loaded before SetupPartyUnits, which matches units
            // against it by InstanceID.
            loginData = data;

            localData = new Data.Local.LocalData();

            if (File.Exists(Define.LocalDataPathCrypto))
            {
                // The encrypted file is preferred and is keyed by the user ID, the same key Save
                // uses. If neither file exists, localData stays empty and every unit starts at
                // full HP.
                localData.LoadWithDecrypt(Define.LocalDataPathCrypto, UserData.UserID.ToString());
            }
            else if(File.Exists(Define.LocalDataPath))
            {
                localData.Load(Define.LocalDataPath);
            }

            Table.AreaData area = Table.TableManager.GetAreaData(UserData.MapAreaID);
            // The area's stamina rate scales stamina consumption in WalkOnField.
            fieldStaminaWeight = area.GetStaminaRate();

            SetupPartyUnits();

            // Saving right away writes both files in encrypted form, so the next Init finds the
            // encrypted local file.
            Save();
        }

        public void SetupPartyUnits()
		{
			// The field UI is looked up among menuController's children the first time it is
			// needed. Both unit lists and the UI's units are then rebuilt from scratch.
			if( uiController == null ) {
				if( menuController != null ) uiController = menuController.GetComponentInChildren<FieldMapUIController>();
			}

            partyUnits.Clear();
            formedUnits.Clear();

            if (uiController != null)
            {
                uiController.ClearUnits();
            }

            // Collects the local entry of each rebuilt unit. Assigning the list to localData at
            // the end drops stored entries for units that have left the party.
            List<Data.Local.UnitData> localUnits = new List<Data.Local.UnitData>();
            foreach (Data.UnitData unit in loginData.UserParty.Items)
            {
                PartyUnit partyUnit = SetupPU(unit);
                if (partyUnit != null)
                {
                    partyUnits.Add(partyUnit);
                    localUnits.Add(partyUnit.localUnit);
                }
            }
            // The friend's leader joins partyUnits like a member. It enters formedUnits only if
            // its InstanceID is in the current formation.
            if (UserData.FriendData != null && UserData.FriendData.LeaderUnit != null)
            {
                PartyUnit friendUnit = SetupPU(UserData.FriendData.LeaderUnit);
                if (friendUnit != null)
                {
                    partyUnits.Add(friendUnit);
                    localUnits.Add(friendUnit.localUnit);
                }
            }
            localData.PartyData.items = localUnits;
        }

        /// <summary>
        /// Sets the friend unit's skill points from the table: full for a mutual friend, half when
        /// only following, zero otherwise, truncated per slot (15 at half rate gives 7). Only the
        /// first unit whose InstanceID equals FriendInstanceID changes, and the loop stops at the
        /// shorter of the two arrays.
        /// </summary>
        public void InitFriendUnitSP()
        {
            if (UserData.FriendData == null || UserData.FriendData.LeaderUnit == null) return;

            float rate = 0f;
            if (UserData.FriendData.IsMutual != 0)
            {
                rate = 1f;
            }
            else if (UserData.FriendData.IsFollowing != 0)
            {
                rate = 0.5f;
            }

            foreach (PartyUnit unit in partyUnits)
            {
                if (unit.localUnit.InstanceID == Data.UnitData.FriendInstanceID)
                {
                    Table.UnitData tableUnit = Table.TableManager.GetUnitData(unit.unit.UnitID);
                    int[] sPs = Chara.Util.GetSp2(tableUnit);
                    for(int i = 0; i < unit.localUnit.CurrentSp2.Length && i < sPs.Length; ++i)
                    {
                        unit.localUnit.CurrentSp2[i] = (int) (sPs[i] * rate);
                    }
                    break;
                }
            }
        }

        protected PartyUnit SetupPU(Data.UnitData unit)
        {
            Table.UnitData tableUnit = Table.TableManager.GetUnitData(unit.UnitID);
            // hpMax and heal come from the unit table at the unit's level plus its extension
            // values.
            int hpMax = Chara.Util.CalcUnitHp(tableUnit, unit.UnitLv, unit.HPExt);
            int heal = Chara.Util.CalcUnitHeal(tableUnit, unit.UnitLv, unit.HealExt);

            PartyUnit partyUnit = new PartyUnit();
            partyUnit.unit = unit;
            partyUnit.hpMax = hpMax;
            partyUnit.heal = heal;

            // Reuses the stored local entry with the same InstanceID, so HP and skill points carry
            // over between sessions. Negative HP is raised to 0.
            foreach (Data.Local.UnitData unitData in localData.PartyData.Items)
            {
                if (unit.InstanceID == unitData.InstanceID)
                {
                    partyUnit.localUnit = unitData;
                    if (unitData.CurrentHP <= 0)
                    {
                        unitData.CurrentHP = 0;
                    }
                    break;
                }
            }

            // A unit with no stored entry starts at full HP. It gets one zeroed skill point slot
            // per token of the table's skill point string, split on parentheses, commas and
            // spaces, so "(10, 20)" gives two slots.
            if (partyUnit.localUnit == null)
            {
                partyUnit.localUnit = new Data.Local.UnitData();
                partyUnit.localUnit.CurrentHP = hpMax;

                string headerData = tableUnit.GetSkillPoint2();
                string[] sps = headerData.Split("(), ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                partyUnit.localUnit.CurrentSp2 = new int[sps.Length];
                partyUnit.localUnit.InstanceID = unit.InstanceID;
            }

            // A unit in the current formation gets its slot index and is handed to formedUnits and
            // the field UI.
            int formationPos = GetFormationIndex(UserData.CurrentFormation, unit.InstanceID);
            if (formationPos >= 0)
            {
                partyUnit.formationPos = formationPos;
                AddUnit(partyUnit);
            }
            else if (partyUnit.localUnit.CurrentSp2 != null) // 編成にいないユニットはスタミナ消費を確実にするためにスキルポイントをリセットする
            {
                for (int i = 0; i < partyUnit.localUnit.CurrentSp2.Length; i++)
                {
                    partyUnit.localUnit.CurrentSp2[i] = 0;
                }
            }

            return partyUnit;
        }

        protected void AddUnit(PartyUnit partyUnit)
        {
            // Prevents duplicates in formedUnits, but passes the unit to the field UI on every
            // call.
            if (!formedUnits.Contains(partyUnit)) formedUnits.Add(partyUnit);
            if (uiController != null) uiController.AddUnit(partyUnit);
        }
        protected void RemoveUnit(PartyUnit partyUnit)
        {
            if (formedUnits.Contains(partyUnit)) formedUnits.Remove(partyUnit);
        }

        /// <summary>
        /// Finds the formation whose PageID equals formationID and splits its UnitInsIDs on commas
        /// and parentheses. It returns the position of instanceID among the first 12 entries, so
        /// "(a,b,c)" and "b" give 1. It returns -1 when the formation or the unit is not found.
        /// </summary>
        protected int GetFormationIndex(string formationID, string instanceID)
        {
            Data.FormationData formation = null;
            foreach (Data.FormationData item in loginData.UserFormation.Items)
            {
                if (item.PageID == formationID)
                {
                    formation = item;
                    break;
                }
            }

            if (formation != null)
            {
                string[] unitIds = formation.UnitInsIDs.Split(",()".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < unitIds.Length && i < 12; ++i)
                {
                    if (instanceID == unitIds[i]) return i;
                }
            }
            return -1;
        }

		void Update()
        {
            UpdateStamina();
        }

        /// <summary>
        /// Fills stamina and restarts the regeneration clock at the current time, so the next point
        /// is a full span away.
        /// </summary>
        public void RecoverStamina()
        {
            long unixTime = Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now);
            UserData.Stamina = UserData.StaminaMax;
            UserData.StaminaUpdateTime = unixTime;
        }

        protected void UpdateStamina()
        {
            if (UserData == null) return;

            long unixTime = Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now);
            bool needUpdate = false;

            // Stamina is fractional because walking subtracts fractions, so it is rounded up here:
            // 9.2 of 10 counts as 10 and does not regenerate.
            if( Mathf.CeilToInt((float)UserData.Stamina) < UserData.StaminaMax ) {
                // Each whole span elapsed adds one point and moves the timestamp forward one span,
                // keeping the remainder: with 20000 ms spans and 45000 ms elapsed, two points are
                // added and 5000 ms carry over. When a point would pass the maximum it is clamped
                // and the timestamp stays, leaving that time for the HP healing below.
                while( unixTime - UserData.StaminaUpdateTime > staminaRecoverTimeSpan ) {
                    UserData.Stamina += 1;
                    if( UserData.Stamina > UserData.StaminaMax ) {
                        UserData.Stamina = UserData.StaminaMax;
                        break;
                    }
                    UserData.StaminaUpdateTime += staminaRecoverTimeSpan;
                    needUpdate = true;
                }
            }

            if( Mathf.CeilToInt((float)UserData.Stamina) < UserData.StaminaMax ) {
                // Remaining time is the spans for the points after the current one, plus what is
                // left of the current span, plus 1000 ms. With maximum 10, stamina 8 and 5000 ms
                // elapsed: 1*20000 + 15000 + 1000 = 36000.
                staminaRecoverTimeRamained = ((int)UserData.StaminaMax - Mathf.CeilToInt((float)UserData.Stamina) - 1) * staminaRecoverTimeSpan + staminaRecoverTimeSpan - (unixTime - UserData.StaminaUpdateTime) + 1000; // 20s/回復
            }
            else staminaRecoverTimeRamained = 0;

            // With stamina full, time on the same clock heals instead: each elapsed HP span gives
            // all party units allUnitHpRecoverRate of their maximum. Once everyone is full, the
            // clock jumps to now so no backlog is spent later. The field UI must be present, since
            // it is called here without a check.
            if( Mathf.Ceil((float)UserData.Stamina) == UserData.StaminaMax && AreAllUnitsFull() == false ) {
                while( unixTime - UserData.StaminaUpdateTime > unitHpRecoverTimeSpan ) {
                    if( AreAllUnitsFull() ) {
                        UserData.StaminaUpdateTime = unixTime;
                        break;
                    }
                    RecoverAllUnitHp();
                    UserData.StaminaUpdateTime += unitHpRecoverTimeSpan;
                    needUpdate = true;
                }
                uiController.UpdateUnitsHp();
            }
        }

        public void Save(System.Action callback = null)
        {
            int remain = 2;
            // The shared counter starts at two, one per write, so the callback runs once, after
            // both writes report back.
            System.Action endCallback = () => {
                remain--;
                if(remain == 0)
                {
                    InvokeCallback(callback);
                }
            };

            Data.AsyncDataWriter writer = Data.AsyncDataWriter.Instance;
            // Login data is written with the fixed crypt key and local data with the user ID as
            // key, both asynchronously.
            writer.SaveAsync(loginData, Define.UserDataPathCrypto, Define.UserDataCryptKey, endCallback);
            writer.SaveAsync(localData, Define.LocalDataPathCrypto, UserData.UserID.ToString(), endCallback);
        }

        protected void InvokeCallback(System.Action callback = null)
        {
            if (callback != null) callback();
        }

        public void WalkOnField(float delta)
        {
            if (UserData == null) return;

            int stamina = Mathf.CeilToInt((float)UserData.Stamina);

            // Holds the stamina from before this step's cost, for the branches below.
            float fieldStamina = (float)UserData.Stamina;
            // Cost is delta times staminaConsumeSpeed times the area weight: 0.5 * 2 * 1 spends 1
            // point.
            float weightedDelta = delta * staminaConsumeSpeed * fieldStaminaWeight;

            // A cost that is NaN, negative, or 100 or more is ignored for this call. Stamina stays
            // as it was, while the HP logic below still runs.
            if (!float.IsNaN(weightedDelta) && weightedDelta >= 0.0f && weightedDelta < StaminaConsumeSpeedMax)
            {
                UserData.Stamina -= weightedDelta;
            }
            // スタミナ満タンのときにスタミナを減らしたら回復までの時間をリセットする
            if (stamina != Mathf.CeilToInt((float)UserData.Stamina) && stamina == (int)UserData.StaminaMax)
            {
                UserData.StaminaUpdateTime = Util.Time.GetUnixTimeMilliseconds(System.DateTime.Now);
            }

            float recoverSpeedRatio = 0.0f;
            float reduceSpeedRatio = 0.0f;

            // Three cases. If stamina is left after the step, formed units heal by delta. If
            // stamina ran out during this step, they heal only for the share of the step it
            // covered. If it was already empty, every unit wears down.
            if (fieldStamina > 0)
            {
                if (UserData.Stamina > 0)
                {
                    recoverSpeedRatio = delta;
                }
                else
                {
                    // The share is the old stamina over the total cost: going from 0.4 to -0.6
                    // gives 0.4 / 1.0, so healing uses 0.4 * delta.
                    float fieldEaseRatio = 1f / (-(float)UserData.Stamina + fieldStamina);
                    recoverSpeedRatio = fieldStamina * fieldEaseRatio * delta;
                    reduceSpeedRatio = 0;
                }
            }
            else
            {
                reduceSpeedRatio = delta;
            }

            if (reduceSpeedRatio > 0.0f)
            {
                ReduceAllUnitHp(reduceSpeedRatio);
            }

            if (recoverSpeedRatio > 0.0f)
            {
                RecoverPartyHp(recoverSpeedRatio);
            }

            // Stamina may go below zero during the step for the share calculation, and is clamped
            // afterwards.
            if (UserData.Stamina < 0) UserData.Stamina = 0;
        }
		/// <summary>
		/// 現在のパーティメンバーが受けているダメージ量
		/// </summary>
		/// <returns>The party damage.</returns>
		public int GetPartyDamage()
		{
			int dmg = 0;
			foreach( PartyUnit pu in partyUnits ) {
				if( pu.localUnit == null ) continue;
				if( pu.localUnit.CurrentHP < pu.hpMax ) {
					// Each unit's shortfall is truncated before summing: hpMax 100 and HP 62.5 add
					// 37.
					dmg += (int)( pu.hpMax - pu.localUnit.CurrentHP );
				}
			}

			return dmg;
		}
        public void RecoverPartyFullHp() {
            // Sets each damaged party unit to full, removes it from formedUnits, then refreshes
            // the field UI if present.
            foreach( PartyUnit pu in partyUnits ) {
                if( pu.localUnit == null )
                    continue;
                if( pu.localUnit.CurrentHP < pu.hpMax ) {
                    pu.localUnit.CurrentHP = pu.hpMax;
                    if( pu.localUnit.CurrentHP >= pu.hpMax ) {
                        RemoveUnit( pu );
                    }
                }
            }

            if( uiController != null ) {
                uiController.UpdateUnitsHp();
            }
        }
		/// <summary>
		/// Heals each party unit below its maximum by a fixed amount plus recoverRate percent of
		/// hpMax: hpMax 200, fix 10 and rate 25 add 10 + 50. A unit reaching its maximum is clamped
		/// and leaves formedUnits. A lone float argument, as in WalkOnField, binds to the protected
		/// RecoverPartyHp(float) instead.
		/// </summary>
		public void RecoverPartyHp(int recoverFix = 0, float recoverRate = 0f)
		{
			foreach( PartyUnit pu in partyUnits ) {
				if( pu.localUnit == null ) continue;
				if( pu.localUnit.CurrentHP < pu.hpMax ) {
					pu.localUnit.CurrentHP += recoverFix;
					pu.localUnit.CurrentHP += pu.hpMax * (recoverRate / StaminaConsumeSpeedMax);
					if( pu.localUnit.CurrentHP >= pu.hpMax ) {
						pu.localUnit.CurrentHP = pu.hpMax;
						RemoveUnit( pu );
					}
				}
			}
			
			if( uiController != null ) {
				uiController.UpdateUnitsHp();
			}

		}

		public void RecoverUnitHp(PartyUnit pu, int recoverFix = 0, float recoverRate = 0f)
		{
			// Works on a copy because RemoveUnit changes formedUnits during the loop. It heals
			// only formed entries sharing pu's InstanceID, and only while pu is below its maximum,
			// using the same formula as RecoverPartyHp.
			PartyUnit[] units = formedUnits.ToArray();

			foreach( PartyUnit item in units ) {
				if( item != null && pu.localUnit != null && pu.localUnit.CurrentHP < pu.hpMax && item.localUnit.InstanceID == pu.localUnit.InstanceID ) {
					item.localUnit.CurrentHP += recoverFix;
					item.localUnit.CurrentHP += item.hpMax * (recoverRate / StaminaConsumeSpeedMax);
					if( item.localUnit.CurrentHP >= item.hpMax ) {
						item.localUnit.CurrentHP = item.hpMax;
						RemoveUnit( item );
					}

				}
			}
			if( uiController != null ) {
				uiController.UpdateUnitsHp();
			}
		}
        /// <summary>
        /// Walking heal for formed units only: heal times delta times unitHpRecoverRate, so heal
        /// 50, delta 1 and rate 0.3 add 15. Units reaching hpMax are clamped and leave formedUnits,
        /// and the field UI must exist.
        /// </summary>
        protected void RecoverPartyHp(float delta)
        {
            PartyUnit[] units = formedUnits.ToArray();

            foreach (PartyUnit item in units)
            {
                if (item.localUnit != null && item.localUnit.CurrentHP < item.hpMax)
                {
                    item.localUnit.CurrentHP += item.heal * delta * unitHpRecoverRate;
                    if (item.localUnit.CurrentHP >= item.hpMax)
                    {
                        item.localUnit.CurrentHP = item.hpMax;
                        RemoveUnit(item);
                    }
                }
            }

            uiController.UpdateUnitsHp();
        }

        /// <summary>
        /// One tick of idle healing: each damaged party unit gains allUnitHpRecoverRate of its
        /// hpMax, clamped at the maximum.
        /// </summary>
        protected void RecoverAllUnitHp()
        {
            foreach (PartyUnit pu in partyUnits) {
                if( pu.localUnit == null ) continue;
                if (pu.localUnit.CurrentHP < pu.hpMax)
                {
                    pu.localUnit.CurrentHP += pu.hpMax * allUnitHpRecoverRate;
                    if (pu.localUnit.CurrentHP > pu.hpMax)
                    {
                        pu.localUnit.CurrentHP = pu.hpMax;
                        RemoveUnit(pu);
                    }
                }
            }
        }

        /// <summary>
        /// Units above 1 HP lose hpMax times unitHpReduceRate times delta, but never drop below 1,
        /// so running out of stamina cannot kill: hpMax 100 and delta 0.1 take 8. Units at 1 or
        /// less are left alone.
        /// </summary>
        protected void ReduceAllUnitHp(float delta)
        {
            foreach (PartyUnit pu in partyUnits)
            {
                if (pu.localUnit != null && pu.localUnit.CurrentHP > 1.0f)
                {
                    pu.localUnit.CurrentHP -= pu.hpMax * unitHpReduceRate * delta;
                    
                    if (pu.localUnit.CurrentHP < 1.0f) pu.localUnit.CurrentHP = 1.0f;
                }
            }
            uiController.UpdateUnitsHp();
        }

        /// <summary>
        /// Units without local data are ignored, and an empty party counts as full.
        /// </summary>
        public bool AreAllUnitsFull()
        {
            foreach (PartyUnit pu in partyUnits)
            {
                if (pu.localUnit != null && pu.localUnit.CurrentHP < pu.hpMax)
                {
                    return false;
                }
            }
            return true;
        }

        public float GetStamina()
        {
            // Returns the fractional value, not the rounded-up one that UpdateStamina compares.
            return (float)UserData.Stamina;
        }

        public void SetFieldPos(string pos)
        {
            // Before Init the position lands on a temporary UserData and is lost.
            if (UserData != null) UserData.FieldPos = pos;
        }

        /// <summary>
        /// Restores skill points for each party unit. Each slot gains a fixed amount plus
        /// recoverRate percent of its table maximum, truncated and clamped to that maximum: a
        /// maximum of 40 and rate 50 add 20. Maxima come from the table's comma-separated
        /// SkillPoint2, which needs at least as many entries as CurrentSp2. A unit whose slot fills
        /// while its HP is full leaves formedUnits.
        /// </summary>
        public void RecoverPartySp(int recoverFix = 0, float recoverRate = 0f)
        {
            foreach( PartyUnit pu in partyUnits ) {
                Table.UnitData unit = Table.TableManager.GetUnitData(pu.unit.UnitID);
                string[] sps = unit.SkillPoint2.Split(',');
                for(int i = 0; i < pu.localUnit.CurrentSp2.Length; ++i)
                {
                    if (pu.localUnit != null && pu.localUnit.CurrentSp2[i] < int.Parse(sps[i]))
                    {
                        pu.localUnit.CurrentSp2[i] += recoverFix;
                        pu.localUnit.CurrentSp2[i] += (int)(float.Parse(sps[i]) * (recoverRate / StaminaConsumeSpeedMax));
                        if (pu.localUnit.CurrentSp2[i] >= int.Parse(sps[i]))
                        {
                            pu.localUnit.CurrentSp2[i] = int.Parse(sps[i]);
                            if (pu.localUnit.CurrentHP >= pu.hpMax) RemoveUnit(pu);
                        }
                    }
                }
            }

            if( uiController != null ) {
                uiController.UpdateUnitsHp();
            }

        }

        public void RecoverUnitSp(PartyUnit pu, int recoverFix = 0, float recoverRate = 0f)
        {
            // Same formula as RecoverPartySp, limited to formed entries sharing pu's InstanceID
            // and using pu's table maxima. The copy of formedUnits lets RemoveUnit run mid-loop.
            PartyUnit[] units = formedUnits.ToArray();
            Table.UnitData targetUnit = Table.TableManager.GetUnitData(pu.unit.UnitID);
            string[] targetSps = targetUnit.SkillPoint2.Split(',');

            for (int j = 0; j < pu.localUnit.CurrentSp2.Length; j++)
            {
                foreach (PartyUnit item in units)
                {
                    if (item != null && pu.localUnit != null && pu.localUnit.CurrentSp2[j] < int.Parse(targetSps[j]) && item.localUnit.InstanceID == pu.localUnit.InstanceID)
                    {
                        item.localUnit.CurrentSp2[j] += recoverFix;
                        item.localUnit.CurrentSp2[j] += (int)(float.Parse(targetSps[j]) * (recoverRate / StaminaConsumeSpeedMax));
                        if (item.localUnit.CurrentSp2[j] >= int.Parse(targetSps[j]))
                        {
                            item.localUnit.CurrentSp2[j] = int.Parse(targetSps[j]);
                            if (item.localUnit.CurrentHP >= item.hpMax) RemoveUnit(item);
                        }

                    }
                }
            }

            if (uiController != null)
            {
                uiController.UpdateUnitsHp();
            }
        }

        public void ResetSP()
        {
            // Zeroes each skill point slot of every local party entry, the friend leader's
            // included.
            foreach (Data.Local.UnitData unit in localData.PartyData.Items)
            {
                for(int i = 0; i < unit.CurrentSp2.Length; ++i)
                {
                    unit.CurrentSp2[i] = 0;
                }
            }
        }
        public void ResetReserveUnitsSP(List<string> regularUnitId)
        {
            // Zeroes skill points of local entries whose InstanceID is not in regularUnitId; an
            // empty list zeroes all of them.
            foreach (Data.Local.UnitData unit in localData.PartyData.Items)
            {
                if (!regularUnitId.Contains(unit.InstanceID))
                {
                    for(int i = 0; i < unit.CurrentSp2.Length; ++i)
                    {
                        unit.CurrentSp2[i] = 0;
                    }
                }
            }
        }
    }
}
