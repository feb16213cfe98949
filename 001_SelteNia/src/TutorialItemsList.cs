/*
 * Fills this object with one button per tutorial asset under the Resources folder "Tutorial". It
 * first destroys existing buttons, so reloading does not duplicate them.
 */
using UnityEngine;

public class TutorialItemsList : MonoBehaviour
{
    public TutorialItemButton ItemButtonPrefab;

    void Start()
    {
        this.LoadItems();
    }

    void LoadItems()
    {
        this.Cleanup();
        var items = Resources.LoadAll<TutorialItemSO>("Tutorial");
        foreach (var item in items)
            this.LoadItem(item);
    }

    void LoadItem(TutorialItemSO item)
    {
        var newItem = Instantiate(ItemButtonPrefab);
        newItem.Load(item);
        newItem.transform.SetParent(this.transform);
        // SetParent keeps world-space values by default, so the scale is reset to one after
        // parenting.
        newItem.transform.localScale = Vector3.one;
    }

    void Cleanup()
    {
        var itemList = GetComponentsInChildren<TutorialItemButton>();
        foreach (var item in itemList)
            Destroy(item.gameObject);
    }
}
