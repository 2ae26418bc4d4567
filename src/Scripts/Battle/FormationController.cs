using UnityEngine;

namespace Battle
{
    public class FormationController : MonoBehaviour
    {
        public static int UnitCount = 12;
        public static int ColCount = 4;
        public static int RowCount = 3;
        public static float GridScale = 1f;

        protected BattleController battleController;
        public void SetBattleController(BattleController bc) { this.battleController = bc; }

        protected int updatingUnitCount;
        public bool IsUpdating { get { return updatingUnitCount > 0; } }

        protected Chara.UnitController[] playerUnits = new Chara.UnitController[UnitCount];
        protected Chara.UnitController[] enemyUnits = new Chara.UnitController[UnitCount];

        public string GetUnitFormationStr(AreaType area)
        {
            string res = string.Empty;

            Chara.UnitController[] units = GetUnits(area);
            foreach (Chara.UnitController c in units)
            {
                if (c != null)
                {
                    res = res + c.LocalData.InstanceID + ",";
                }
                else
                {
                    res += "0,";
                }
            }

            return res;
        }

        public GameObject AddUnit(GameObject root, AreaType area, int index, GameObject unit, bool instantiate = true)
        {
            if (ExistsUnit(area, index))
            {
                Common.Debug.LogError("A unit already exits at that location. : " + area + index);
                return null;
            }

            if (unit == null)
            {
                Common.Debug.LogError("The unit is null. : " + area + index);
                return null;
            }

            Vector3 pos = GetPosition(index);

            GameObject obj;
            if (instantiate)
            {
                obj = (GameObject)Instantiate(unit);
            }
            else
            {
                obj = unit.gameObject;
            }

            obj.transform.parent = root.transform;
            obj.transform.localPosition = pos;

            var data = obj.GetComponent<Chara.UnitController>();

            if (area == AreaType.Player)
            {
                playerUnits[index] = data;
            }
            else
            {
                enemyUnits[index] = data;
            }

            data.areaId = (int)area;

            SetSplitSortingLayerID(data, GetSplitSortingLayerID(data));

            return obj;
        }
        public int GetSplitSortingLayerID(Chara.UnitController unit)
        {
            int res = -1;
            if (battleController.BattleCameraMode == BattleController.CameraMode.Normal)
            {
                if (unit.areaId == 1)
                {
                    res = (int)(4.5f + unit.transform.localPosition.z);
                }
                else
                {
                    res = (int)(1.5f - unit.transform.localPosition.z);
                }
            }
            else
            {
                if (unit.areaId == 1)
                {
                    res = (int)(1.5f - unit.transform.localPosition.z);
                }
                else
                {
                    res = (int)(4.5f + unit.transform.localPosition.z);
                }
            }

            return res;
        }
        public void SetSplitSortingLayerID(Chara.UnitController unit, int ssl)
        {
            var renderers = unit.gameObject.GetComponentsInChildren<SortingLayeredMesh>();
            foreach (var r in renderers)
            {
                if (r.sortingLayerName.StartsWith("Player"))
                {
                    r.SetSortingLayerName("Player" + ssl);
                }
            }
            var billboard = unit.gameObject.GetComponentInChildren<Chara.Billboard>();
            if (billboard != null)
            {
                billboard.SetSortingLayerName("Player" + ssl);
            }
        }
        public void ResetSortingOrder()
        {
            for (int i = 0; i < UnitCount; ++i)
            {
                if (playerUnits[i] != null)
                {
                    SetSplitSortingLayerID(playerUnits[i], GetSplitSortingLayerID(playerUnits[i]));
                }
                if (enemyUnits[i] != null)
                {
                    SetSplitSortingLayerID(enemyUnits[i], GetSplitSortingLayerID(enemyUnits[i]));
                }
            }
        }

        public void RemoveSplitSortingLayerID(Chara.UnitController unit)
        {
            var renderers = unit.gameObject.GetComponentsInChildren<SortingLayeredMesh>();
            foreach (var r in renderers)
            {
                if (r.sortingLayerName.StartsWith("Player"))
                {
                    r.SetSortingLayerName("Player");
                }
            }
            var billboard = unit.gameObject.GetComponentInChildren<Chara.Billboard>();
            if (billboard != null)
            {
                billboard.SetSortingLayerName("Player");
            }
        }
        public void RemoveSortingOrder()
        {
            for (int i = 0; i < UnitCount; ++i)
            {
                if (playerUnits[i] != null)
                {
                    RemoveSplitSortingLayerID(playerUnits[i]);
                }
                if (enemyUnits[i] != null)
                {
                    RemoveSplitSortingLayerID(enemyUnits[i]);
                }
            }
        }

        protected Vector3 GetPosition(int index)
        {
            int colIndex = index % ColCount;
            int rowIndex = index / ColCount;
            return new Vector3(1.5f - colIndex * GridScale, 0, rowIndex * GridScale - 1f);
        }

        public void ClearAllUnits(AreaType area)
        {
            var units = GetUnits(area);
            for (int i = 0; i < UnitCount; ++i)
            {
                units[i] = null;
            }
        }

        public Chara.UnitController[] GetUnits(AreaType area)
        {
            if (area == AreaType.Player)
            {
                return playerUnits;
            }
            else if (area == AreaType.Enemy)
            {
                return enemyUnits;
            }
            else
            {
                return new Chara.UnitController[UnitCount];
            }
        }

        public Chara.UnitController[] GetUnitsAtLine(AreaType area, int line)
        {
            var units = GetUnits(area);
            var list = new System.Collections.Generic.List<Chara.UnitController>();
            for (int i = 0; i < ColCount; i++)
            {
                var chara = units[i + line * ColCount];
                if (chara != null)
                {
                    list.Add(chara);
                }
            }

            return list.ToArray();
        }

        /**
         * ユニットのグリッド座標(列、行)を返す
         */
        public Vector2 GetUnitGridPos(Chara.UnitController unit)
        {
            var units = GetUnits((AreaType)unit.areaId);

            for (int i = 0; i < UnitCount; i++)
            {
                if (unit == units[i])
                {
                    int colIndex = i % 4;
                    int rowIndex = i / 4;
                    return new Vector2(colIndex, rowIndex);
                }
            }

            return new Vector2(-1, -1);
        }

        public bool ExistsUnit(AreaType area, int index)
        {
            var units = GetUnits(area);
            if (units[index] == null)
            {
                return false;
            }
            return true;
        }

        /**
         * Get a unit at the index.
         * The unit may be null.
         */
        public Chara.UnitController GetUnit(AreaType area, int index)
        {
            var units = GetUnits(area);
            return units[index];
        }

        public void RemoveUnit(Chara.UnitController unit)
        {
            Chara.UnitController[] units;
            if (unit.areaId == (int)AreaType.Player)
            {
                units = playerUnits;
            }
            else
            {
                units = enemyUnits;
            }

            for (int i = 0; i < UnitCount; ++i)
            {
                if (units[i] == unit)
                {
                    units[i] = null;
                }
            }
        }

        public Chara.UnitController[] GetProtectors(int areaId, Chara.UnitController[] targets)
        {
            Chara.UnitController[] units;
            if (areaId == (int)AreaType.Player)
            {
                units = playerUnits;
            }
            else
            {
                units = enemyUnits;
            }

            var candidates = new System.Collections.Generic.Dictionary<Chara.UnitController, Data.ActionData>();

            foreach (var c in units)
            {
                if(c == null)
                {
                    continue;
                }

                var gridPos = GetUnitGridPos(c);
                if (gridPos.y >= 0 && gridPos.y < RowCount)
                {
                    var action = c.GetActionData((int)gridPos.y, Data.ActionData.ActionPhaseType.Damage);
                    if (action != null && action.EffectType == Data.ActionData.EffectIDType.Protect)
                    {
                        // ターゲットになっているユニットは除外する

                        bool isTargeted = false;
                        foreach (var target in targets)
                        {
                            if (c == target)
                            {
                                isTargeted = true;
                                break;
                            }
                        }
                        if (isTargeted)
                        {
                            // ターゲットになっているので無視する
                            continue;
                        }

                        int prob = 100;// % 発動
                        if (action.EffectParam.Length > 0)
                        {
                            prob = int.Parse(action.EffectParam[0]);
                        }

                        int count = 1;
                        if (action.EffectParam.Length > 2)
                        {
                            count = int.Parse(action.effectParamTemp[2]);
                        }

                        int rand = UnityEngine.Random.Range(0, 100);

                        if (rand < prob && count > 0)
                        {
                            candidates.Add(c, action);
                        }
                    }
                }
            }

            var protectors_ = new System.Collections.Generic.List<Chara.UnitController>();
            foreach (var target in targets)
            {
                var action = GetProtector(target, candidates);
                if (action != null)
                {
                    target.Protector.unit = action;
                    target.Protector.action = candidates[action];

                    // 保護者を追加し、保護者の候補から除去する
                    protectors_.Add(action);
                    candidates.Remove(action);
                }
            }

            return protectors_.ToArray();
        }

        public Chara.UnitController GetProtector(Chara.UnitController target, System.Collections.Generic.Dictionary<Chara.UnitController, Data.ActionData> candidates)
        {
            Chara.UnitController protector = null;
            
            // 速度が速いかつ最終位置(起動したとき守る対象がいる位置)が攻撃対象に含まれるキャラクタから選択
            foreach (var candidate in candidates.Keys) 
            {
                var ts = GetTargets(candidate, candidates[candidate]);
                foreach(var t in ts)
                {
                    if(t == target)
                    {
                        if (protector == null)
                        {
                            protector = candidate;
                            protector.Targets = new Chara.UnitController[] { t };
                        }
                        else
                        {
                            var fsp = StatusCalculator.CalcUnitSpeed(protector);
                            var esp = StatusCalculator.CalcUnitSpeed(candidate);
                            if (fsp < esp)
                            {
                                protector = candidate;
                                protector.Targets = new Chara.UnitController[] { t };
                            }
                        }
                    }
                }
            }

            return protector;
        }

        /**
         * Get target units of the action.
         * @return empty list if target units are none.
         */
        public Chara.UnitController[] GetTargets(Chara.UnitController unit, Data.ActionData action)
        {
            AreaType area = (AreaType)unit.areaId;
            var myGridPos = GetUnitGridPos(unit);
            var tempArray = new System.Collections.Generic.List<Chara.UnitController>();
            Chara.UnitController[] targets = new Chara.UnitController[UnitCount];
            if (area == AreaType.Player && action.AreaTarget == Data.ActionData.ActionTarget.Enemy ||
                area == AreaType.Enemy && action.AreaTarget == Data.ActionData.ActionTarget.Party)
            {
                targets = enemyUnits;
            }
            else if (area == AreaType.Player && action.AreaTarget == Data.ActionData.ActionTarget.Party ||
                     area == AreaType.Enemy && action.AreaTarget == Data.ActionData.ActionTarget.Enemy)
            {
                targets = playerUnits;
            }

            if (action.Area == Data.ActionData.ActionArea.Single)
            {
                int hline = 0;// 攻撃対象となるホライズンラインのインデックス。Hline1の場合1。
                int count = 1;// 対象数

                if (action.AreaParams == null || action.AreaParams.Length < 2)
                {
                }
                else
                {
                    hline = int.Parse(action.AreaParams[0]);
                    count = int.Parse(action.AreaParams[1]);
                }

                if (hline < 0 || hline > 2)
                {
                    hline = 0;
                }
                if (count < 1 || count > 4)
                {
                    count = 1;
                }

                var ids = new System.Collections.Generic.List<Chara.UnitController>();
                for (int colIndex = 0; colIndex < ColCount; colIndex++)
                {
                    var target = targets[colIndex + hline * ColCount];
                    if (IsValidUnit(target))
                    {
                        ids.Add(target);
                    }
                }

                for (int index = 0; index < count; index++)
                {
                    if (ids.Count == 0)
                    {
                        break;
                    }

                    int rand = UnityEngine.Random.Range(0, ids.Count);
                    tempArray.Add(ids[rand]);
                    ids.RemoveAt(rand);
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.LineF || action.Area == Data.ActionData.ActionArea.LineR)
            {
                int lineOffset = 0;
                if (action.Area == Data.ActionData.ActionArea.LineR)
                {
                    lineOffset = (int)myGridPos.y;
                }

                var lines = new System.Collections.Generic.List<int>();
                if (action.AreaParams.Length < 1)
                {
                    // データが読み込まれていない場合
                }
                else
                {
                    foreach (var line in action.AreaParams)
                    {
                        int l = int.Parse(line) + lineOffset;
                        if (l < 0 || l > 2)
                        {
                            l = 0;
                        }

                        if (!lines.Contains(l))
                        {
                            lines.Add(l);
                        }
                    }
                }

                foreach (var line in lines)
                {
                    for (int colIndex = 0; colIndex < ColCount; colIndex++)
                    {
                        if (IsValidUnit(targets[colIndex + line * ColCount]))
                        {
                            tempArray.Add(targets[colIndex + line * ColCount]);
                        }
                    }
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.Vertical)
            {
                var lines = new System.Collections.Generic.List<int>();
                for (int i = 0; i < 3; ++i)
                {
                    if (action.AreaParams.Length > i)
                    {
                        int ai = int.Parse(action.AreaParams[i]);
                        if (ai >= 0 && ai < 3)
                        {
                            lines.Add(ai);
                        }
                    }
                }

                var unitCountTable = new int[ColCount];
                int maxCount = 0;
                for (int colIndex = 0; colIndex < ColCount; colIndex++)
                {
                    for (int line = 0; line < RowCount; line++)
                    {
                        if (!lines.Contains(line))
                        {
                            continue;
                        }

                        if (IsValidUnit(targets[colIndex + line * ColCount]))
                        {
                            unitCountTable[colIndex]++;
                            if (unitCountTable[colIndex] > maxCount)
                            {
                                maxCount = unitCountTable[colIndex];
                            }
                        }
                    }
                }

                var maxIndices = new System.Collections.Generic.List<int>();
                for (int colIndex = 0; colIndex < ColCount; colIndex++)
                {
                    if (unitCountTable[colIndex] == maxCount)
                    {
                        maxIndices.Add(colIndex);
                    }
                }

                var seed = maxIndices[UnityEngine.Random.Range(0, maxIndices.Count)];
                for (int line = 0; line < RowCount; line++)
                {
                    if (!lines.Contains(line))
                    {
                        continue;
                    }

                    if (IsValidUnit(targets[seed + line * ColCount]))
                    {
                        tempArray.Add(targets[seed + line * ColCount]);
                    }
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.All)
            {
                for (int i = 0; i < UnitCount; ++i)
                {
                    if (IsValidUnit(targets[i]))
                    {
                        tempArray.Add(targets[i]);
                    }
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.Related)
            {
                Vector2[] vs = Util.StringConv.GetVector2Array(action.AreaParams);
                foreach (var vArea in vs)
                {
                    Vector2 related = myGridPos + vArea;
                    if (related.x >= 0 && related.x < ColCount && related.y >= 0 && related.y < RowCount)
                    {
                        int index = (int)related.x + (int)related.y * ColCount;
                        if (IsValidUnit(targets[index]))
                        {
                            tempArray.Add(targets[index]);
                        }
                    }
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.Fixed)
            {
                Common.Debug.LogWarning("Not implemented yet.");
            }
            else if (action.Area == Data.ActionData.ActionArea.Self)
            {
                tempArray.Add(unit);
            }
            else if(action.Area == Data.ActionData.ActionArea.Random)
            {
                int count = int.Parse(action.AreaParams[0]);
                if (count < 0 || count > 12)
                {
                    count = 1;
                }

                var rowTargets = new System.Collections.Generic.List<int>();

                if (action.AreaParams.Length > 1)
                {
                    for(int i = 1; i < action.AreaParams.Length; i++)
                    {
                        rowTargets.Add(int.Parse(action.AreaParams[i]));
                    }
                }
                else
                {
                    // 未設定の場合は全行から選択している
                    rowTargets.AddRange(new[] { 0, 1, 2 });
                }

                var ids = new System.Collections.Generic.List<Chara.UnitController>();

                for (int rtIndex = 0; rtIndex < rowTargets.Count; rtIndex++)
                {
                    int row = rowTargets[rtIndex];
                    if (row < 0 || row > 2)
                    {
                        row = 0;
                    }

                    for (int colIndex = 0; colIndex < ColCount; colIndex++)
                    {
                        var target = targets[colIndex + row * ColCount];
                        if (IsValidUnit(target))
                        {
                            ids.Add(target);
                        }
                    }
                }

                for (int index = 0; index < count && ids.Count > 0; index++)
                {
                    int rand = UnityEngine.Random.Range(0, ids.Count);
                    tempArray.Add(ids[rand]);
                    ids.RemoveAt(rand);
                }
            }
            else if (action.Area == Data.ActionData.ActionArea.Multi)
            {
                Vector3 rowCountVec = Util.StringConv.GetVector3(action.AreaParams);
                int[] rowCounts = new int[] { (int)rowCountVec.x, (int)rowCountVec.y, (int)rowCountVec.z };

                for (int row = 0; row < 3; row++)
                {
                    int count = rowCounts[row];
                    if (count < 0 || count > 4)
                    {
                        count = 0;
                    }

                    var ids = new System.Collections.Generic.List<Chara.UnitController>();

                    for (int colIndex = 0; colIndex < ColCount; colIndex++)
                    {
                        var target = targets[colIndex + row * ColCount];
                        if (IsValidUnit(target))
                        {
                            ids.Add(target);
                        }
                    }

                    for (int index = 0; index < count && ids.Count > 0; index++)
                    {
                        int rand = UnityEngine.Random.Range(0, ids.Count);
                        tempArray.Add(ids[rand]);
                        ids.RemoveAt(rand);
                    }
                }
            }

            return tempArray.ToArray();
        }
        protected bool IsValidUnit(Chara.UnitController unit)
        {
            if (unit != null && unit.GetActiveSchedulerType() != Chara.Scheduler.SchedulerType.Dead)
            {
                return true;
            }
            return false;
        }

        public void UpdateFormation(AreaType area, int rotateCount, float duration = 0.2f)
        {
            var units = GetUnits(area);
            int i = 0;

            for (i = 0; i < rotateCount; ++i)
            {
                units = RotateUnits(units);
            }

            // 検査処理
            {
                int unitActiveCount = 0;
                int retryCount = 3;

                int j = 0;
                do
                {
                    for (j = 0; j < ColCount; j++)
                    {
                        if (units[j] != null)
                        {
                            unitActiveCount++;
                        }
                    }

                    if (unitActiveCount == 0)
                    {
                        units = RotateUnits(units);
                    }

                    if (retryCount-- < 0)
                    {
                        Common.Debug.LogError("Unit party is empty.");
                        break;
                    }
                }
                while (unitActiveCount == 0);
            }

            // 2列目が空だったら、3列目を2列目に移す
            int firstCount = 0;
            int secondCount = 0;
            for (int j = 0; j < ColCount; j++)
            {
                if (units[j + ColCount] != null)
                {
                    firstCount++;
                }
                if (units[j + ColCount * 2] != null)
                {
                    secondCount++;
                }
            }
            if (firstCount == 0 && secondCount > 0)
            {
                // 3列目を2列目にコピー
                for (int j = 0; j < ColCount; j++)
                {
                    units[j + ColCount] = units[j + ColCount * 2];
                    units[j + ColCount * 2] = null;
                }
            }

            if (area == AreaType.Player)
            {
                playerUnits = units;
            }
            else
            {
                enemyUnits = units;
            }

            // アニメーション
            for (i = 0; i < UnitCount; i++)
            {
                if (units[i] != null)
                {
                    Vector3 toPos = GetPosition(i);
                    if (toPos != units[i].transform.position)
                    {
                        iTween.MoveTo(units[i].gameObject,
                                            iTween.Hash("position", toPos,
                                                            "time", duration,
                                                            "islocal", true,
                                                            "oncomplete", "OnCompleteUnitMove",
                                                            "oncompletetarget", this.gameObject));
                        updatingUnitCount++;
                    }
                }
            }
        }
        protected void OnCompleteUnitMove()
        {
            updatingUnitCount--;
        }
        protected Chara.UnitController[] RotateUnits(Chara.UnitController[] srcUnits)
        {
            Chara.UnitController[] destUnits = new Chara.UnitController[FormationController.UnitCount];
            for (int rowIndex = 0; rowIndex < FormationController.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < FormationController.ColCount; colIndex++)
                {
                    var srcIndex = rowIndex * FormationController.ColCount + colIndex;
                    var destIndex = (rowIndex + 2) % FormationController.RowCount * FormationController.ColCount + colIndex;
                    destUnits[destIndex] = srcUnits[srcIndex];
                }
            }
            return destUnits;
        }
    }
}
