// Stand-in for the game's items: items lying on the ground, containers with their inventory, ObjectDB.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Imitates the game's items, containers and ObjectDB. Inventory.AddItem here only appends a copy,
/// with no stacking and no room check; the game's fills existing stacks and refuses a full
/// inventory.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();

    void Awake() => m_itemData = m_itemData.Clone();

    public bool RemoveOne()
    {
        if (--m_itemData.m_stack <= 0) ZNetScene.instance.Destroy(gameObject);
        return true;
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item.Clone());
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    Inventory m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() => m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    void Awake()
    {
        instance = this;
        m_items.AddRange(Prefabs.Items());
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}
