/*
 * A plain item record of type, ID and amount, which can be filled from a JSON array, through its
 * properties, or by InitItem.
 */
using UnityEngine;

public class Item : IItem
{
    private ItemsType _type;
    private int _id;
    /// <summary>
    /// Amount stays 1 when the item is built with the empty constructor.
    /// </summary>
    private int _amount = 1;
    public Item(JSONObject json)
    {
        // Expects at least three ints, in the order type, ID, amount; a shorter list throws on
        // indexing.
        int[] listID = json.GetListInt().ToArray();
        _type = (ItemsType)listID[0];
        _id = listID[1];
        _amount = listID[2];
    }
    public Item()
    { }

    public ItemsType ItemType
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }
    public int ItemID
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }
    public int ItemAmount
    {
        get
        {
            return _amount;
        }
        set
        {
            _amount = value;
        }
    }

    public void InitItem(ItemsType type,int id,int amount)
    {
        _type = type;
        _amount = amount;
        _id = id;
    }
}
