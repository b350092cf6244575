/*
 * Keeps a row of page dots. setPageCount adds or destroys child objects to match the page count,
 * and setPage gives the dot at the page index the active color and all other dots the inactive
 * color; only children with an Image count toward that index.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageControl : MonoBehaviour {
	public int page;
	public int numPages = -1;

	public GameObject pagePrefab;
	public Color inactivePageColor;
	public Color activePageColor;

	public void setPageCount(int newNumPages) {
		// numPages starts at -1, so the first call always builds the dots.
		if (numPages == newNumPages) {
			return;
		}
		numPages = newNumPages;

		var curChildren = transform.childCount;
		if (numPages > curChildren) {
			for (int i=curChildren; i < numPages; i++) {
				var go = Instantiate(pagePrefab);
				go.transform.SetParent(this.transform, false);
				go.transform.localPosition = Vector3.one;
				go.transform.localScale = Vector3.one;
			}
		}
		else if (numPages < transform.childCount) {
			// Destroys surplus from the first children; Destroy takes effect after the frame, so
			// childCount still includes them until then.
			var toRemove = curChildren - numPages;
			foreach (Transform child in transform) {
				GameObject.Destroy(child.gameObject);
				toRemove--;
				if (toRemove <= 0) {
					break;
				}
			}
		}
	}

	public void setPage (int newPage) {
		page = newPage;
		var index = 0;
		foreach (Transform child in transform) {
			var image = child.gameObject.GetComponent<Image>();
			if (image != null) {
				image.color = (index == page) ? activePageColor : inactivePageColor;
				index += 1;
			}
		}
	}
}
