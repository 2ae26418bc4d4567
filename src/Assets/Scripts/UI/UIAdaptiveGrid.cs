using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 一覧表示のグリッド. CellObjects の1つにつき cellPrefab から1セル作り、順に並べて initAction で中身を設定する.
/// スクロール位置は 0(先頭)..1(末尾) で扱う.
/// </summary>
public class UIAdaptiveGrid : MonoBehaviour
{
	/// <summary>セルのプレハブ</summary>
	public GameObject cellPrefab;

	/// <summary>1行に並べるセルの数</summary>
	public int maxPerLine = 5;

	public float cellWidth = 100f;
	public float cellHeight = 100f;

	/// <summary>スクロールビューに見えている高さ (これを超えた分がスクロールする)</summary>
	public float viewHeight = 0f;

	/// <summary>セルの中身を設定する (セル, 表示するデータ)</summary>
	public Action<GameObject, object> initAction;

	protected object[] cellObjects = new object[0];
	protected List<GameObject> cells = new List<GameObject>();

	protected bool started = false;
	protected UIScrollView scrollView;
	protected Vector3 gridStartPos;
	protected Vector3 scrollBasePos;

	/// <summary>
	/// 表示するデータ. 設定するとセルを作り直す.
	/// </summary>
	public object[] CellObjects
	{
		get
		{
			return cellObjects;
		}
		set
		{
			DestroyCells();
			cellObjects = (value != null) ? value : new object[0];

			for (int i = 0; i < cellObjects.Length; i++)
			{
				GameObject cell = NGUITools.AddChild(gameObject, cellPrefab);
				cell.name = cellPrefab.name + i.ToString("0000");
				cell.transform.localPosition = GetCellPosition(i);
				cell.SetActive(true);
				cells.Add(cell);

				if (initAction != null)
				{
					initAction(cell, cellObjects[i]);
				}
			}
			ResetScroll();
		}
	}

	/// <summary>
	/// セルとデータを全て消す.
	/// </summary>
	public void Clear()
	{
		DestroyCells();
		cellObjects = new object[0];
		ResetScroll();
	}

	/// <summary>
	/// 全セルに initAction をかけ直す (選択状態などの更新).
	/// </summary>
	public void ReloadCell()
	{
		if (initAction == null)
		{
			return;
		}
		for (int i = 0; i < cells.Count; i++)
		{
			initAction(cells[i], cellObjects[i]);
		}
	}

	/// <summary>
	/// スクロール位置を設定する (0:先頭 .. 1:末尾).
	/// </summary>
	public void SetScrollValue(float value)
	{
		Transform target = GetScrollTransform();
		target.localPosition = scrollBasePos + new Vector3(0f, Mathf.Clamp01(value) * GetScrollRange(), 0f);
	}

	/// <summary>
	/// 現在のスクロール位置 (0:先頭 .. 1:末尾).
	/// </summary>
	public float GetScrollValue()
	{
		float range = GetScrollRange();
		if (range <= 0f)
		{
			return 0f;
		}
		float offset = GetScrollTransform().localPosition.y - scrollBasePos.y;
		return Mathf.Clamp01(offset / range);
	}

	protected Vector3 GetCellPosition(int index)
	{
		int perLine = Mathf.Max(1, maxPerLine);
		return new Vector3((index % perLine) * cellWidth, -(index / perLine) * cellHeight, 0f);
	}

	/// <summary>
	/// 全セルの高さから見えている高さを引いた、スクロールできる距離.
	/// </summary>
	protected float GetScrollRange()
	{
		int perLine = Mathf.Max(1, maxPerLine);
		int lines = (cellObjects.Length + perLine - 1) / perLine;
		return Mathf.Max(0f, lines * cellHeight - viewHeight);
	}

	/// <summary>
	/// スクロールするのはスクロールビュー (無ければグリッド自身).
	/// </summary>
	protected Transform GetScrollTransform()
	{
		if (!started)
		{
			started = true;
			scrollView = GetComponentInParent<UIScrollView>();
			gridStartPos = transform.localPosition;
			scrollBasePos = (scrollView != null) ? scrollView.transform.localPosition : gridStartPos;
		}
		return (scrollView != null) ? scrollView.transform : transform;
	}

	/// <summary>
	/// 先頭にスクロールを戻し、そこを基準位置にする.
	/// </summary>
	protected void ResetScroll()
	{
		Transform target = GetScrollTransform();
		if (scrollView != null)
		{
			scrollView.ResetPosition();
		}
		else
		{
			target.localPosition = gridStartPos;
		}
		scrollBasePos = target.localPosition;
	}

	protected void DestroyCells()
	{
		foreach (GameObject cell in cells)
		{
			NGUITools.Destroy(cell);
		}
		cells.Clear();
	}
}
