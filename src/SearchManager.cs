/*
 * Creates the search window once, under the manager's prefab anchor and 450 units below it, and
 * gives the window a reference back to this manager. isLoaded blocks a second copy until
 * UnloadWindow clears it and tells the window to hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchManager : UploadManager
{
	public GameObject SearchWindowPrefab;

	bool isLoaded;

	GameObject searchWindow;

	void Start()
	{
		LoadWindow();
	}

	public void LoadWindow()
	{
		if (isLoaded) { return; }
		isLoaded = true;

		this.ResetSearch();

		this.searchWindow = GameObject.Instantiate(this.SearchWindowPrefab);
		this.searchWindow.name = "Search Window";
		this.searchWindow.transform.SetParent(this.manager.PrefabAnchor);
		this.searchWindow.transform.localPosition = new Vector3(0, -450, 0);

		this.searchWindow.GetComponent<SearchWindow>().manager = this;
	}

	public void UnloadWindow()
	{
		isLoaded = false;

		if (searchWindow != null)
		{
			searchWindow.GetComponent<SearchWindow>().Hide();
			searchWindow = null;
		}
	}
}
