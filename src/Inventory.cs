using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's items, shared by every mine. The Inventory popup lists one row per stack; using a
/// boost item starts its boost in the mine being played.
/// </summary>
public class Inventory : MonoBehaviour
{
    public static Inventory instance = null;

    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject itemRow;

    private List<Item> items = new List<Item>();
    /// <summary>Row i always shows items[i]; rows only grow, spare ones are hidden.</summary>
    private List<GameObject> rows = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public List<Item> Items
    {
        get { return items; }
        set { items = value; Display(); }
    }

    #region Items
    /// <summary>Items of the same kind, effect and duration stack.</summary>
    public void Add(Item item)
    {
        Item stack = items.Find(target => target.itemTYPE == item.itemTYPE && target.boostEffective == item.boostEffective && target.boostDuration == item.boostDuration);

        if (stack != null)
            stack.itemCount += item.itemCount;
        else
            items.Add(item);

        Display();
    }

    /// <summary>
    /// The row's Use button. One item of the stack becomes a running boost; the stack goes away
    /// with its last item.
    /// </summary>
    public void UseItem(int index)
    {
        Item item = items[index];

        if (item.itemTYPE == ItemTYPE.BoostIncome)
        {
            // The item's whole duration is kept as maintant, which with the effect picks the
            // running boost's icon.
            Boost.instance.AddItemBoost(new ItemBoost
            {
                boostEffective = item.boostEffective,
                boostRemaining = item.boostDuration,
                boostMaintant = item.boostDuration
            });
        }

        item.itemCount--;
        if (item.itemCount <= 0)
            items.RemoveAt(index);

        Display();
        Sound.instance.Play("Boost");
    }
    #endregion

    #region Display
    /// <summary>
    /// Row children follow the booth layout of the shop: child 0 the effect text, child 1 the
    /// icon, child 2 the duration text, child 3 the count text, child 4 the Use button.
    /// </summary>
    private void Display()
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (i == rows.Count)
            {
                GameObject row = Instantiate(itemRow, content);
                // The index is copied so each row's button keeps its own.
                int index = i;
                row.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => UseItem(index));
                rows.Add(row);
            }

            Transform target = rows[i].transform;
            target.GetChild(0).GetComponent<Text>().text = "x" + items[i].boostEffective + " income";
            target.GetChild(1).GetComponent<Image>().sprite = Boost.instance.GetBoostSprite(items[i].boostEffective, items[i].boostDuration);
            target.GetChild(2).GetComponent<Text>().text = Utilities.ConvertTime(items[i].boostDuration);
            target.GetChild(3).GetComponent<Text>().text = items[i].itemCount.ToString();
            rows[i].SetActive(true);
        }

        for (int i = items.Count; i < rows.Count; i++)
            rows[i].SetActive(false);
    }
    #endregion
}
