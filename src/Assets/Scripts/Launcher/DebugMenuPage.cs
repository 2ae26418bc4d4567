using Common;
using UnityEngine;

/// <summary>
/// DebugMenuPage
/// </summary>
public class DebugMenuPage : MonoBehaviour
{
	public GameObject[] menuPages;
	
	protected int activePage;
	
	// Use this for initialization
	void Start()
	{
		this.SetActive(0);
	}

	/// <summary>
	/// SetActive
	/// </summary>
	/// <param name="page"></param>
	protected void SetActive(int page)
	{
		// Out-of-range pages are ignored and the current page stays shown.
		if(page >= 0 && this.menuPages.Length > page) {
			this.activePage = page;
			
			foreach(var menuPage in this.menuPages) {
				menuPage.SetActive(false);
			}

			this.menuPages[this.activePage].SetActive(true);
		}
	}
	
	/// <summary>
	/// Next
	/// </summary>
	public void Next()
	{
		// Wraps forward, e.g. page 2 of 3 goes to 0. An empty array makes the modulo throw.
		this.activePage = ((this.activePage = this.activePage + 1) % this.menuPages.Length);
		this.SetActive(this.activePage);
		
	}
	
	/// <summary>
	/// Prev
	/// </summary>
	public void Prev()
	{
		// Length is added first so the result never goes negative, e.g. page 0 of 3 goes to 2.
		this.activePage = (this.activePage + this.menuPages.Length - 1) % this.menuPages.Length;
		this.SetActive(this.activePage);
	}

}
