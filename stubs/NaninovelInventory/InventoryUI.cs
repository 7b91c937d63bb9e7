// Stand-in for Naninovel's inventory extension: the inventory UI counts the items it holds.
using System.Collections.Generic;
using Naninovel.UI;

namespace NaninovelInventory
{
    public class InventoryUI : CustomUI
    {
        readonly Dictionary<string, int> items = new Dictionary<string, int>();

        public int CountItem(string itemId) => items.TryGetValue(itemId, out var count) ? count : 0;

        /// <summary>Host hook: the player gains items.</summary>
        public void AddItem(string itemId, int amount = 1) => items[itemId] = CountItem(itemId) + amount;
    }
}
