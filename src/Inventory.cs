using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's items, shared by every mine.
/// </summary>
public class Inventory : MonoBehaviour
{
    public static Inventory instance = null;

    private List<Item> items = new List<Item>();

    private void Awake()
    {
        instance = this;
    }

    public List<Item> Items
    {
        get { return items; }
        set { items = value; }
    }

    /// <summary>Items of the same kind, effect and duration stack.</summary>
    public void Add(Item item)
    {
        Item stack = items.Find(target => target.itemTYPE == item.itemTYPE && target.boostEffective == item.boostEffective && target.boostDuration == item.boostDuration);

        if (stack != null)
            stack.itemCount += item.itemCount;
        else
            items.Add(item);
    }
}
