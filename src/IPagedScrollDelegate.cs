/*
 * Reports the page a paged scroll view has moved to.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IPagedScrollDelegate
{
    void pageUpdated(int page);
}
