// Stand-in for the maker's framework (PriveLio): the wallet, the shop catalog of the billing
// service, the platform's app id, quitting and asserts. Billing is not rebuilt: the catalog is
// read from Assets/Data/text/shop.txt, no store answers with a server price, and nothing is sold.
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

namespace PriveLio
{
    public class Item
    {
        public string id;
        public int count;
        public bool consumable;
    }

    /// <summary>
    /// Items the player owns. An item is consumable unless the shop catalog says otherwise.
    /// </summary>
    public static class Wallet
    {
        public static List<Item> inventory = JsonReader.Deserialize<List<Item>>(PlayerPrefs.GetString("Wallet", "[]"));

        public static void Gain(string id, int count)
        {
            Item item = inventory.Find(entry => entry != null && entry.id == id);
            if (item == null)
            {
                Context.ShopItem shopItem = Context.UncleBill.GetShopItemByID(id);
                item = new Item { id = id, consumable = shopItem == null || shopItem.consumable };
                inventory.Add(item);
            }
            item.count += count;
        }

        public static int GetItemCount(string id)
        {
            Item item = inventory.Find(entry => entry != null && entry.id == id);
            return item == null ? 0 : item.count;
        }

        public static void Save()
        {
            PlayerPrefs.SetString("Wallet", JsonWriter.Serialize(inventory));
            PlayerPrefs.Save();
        }
    }

    public static class NativeInterface
    {
        public static void ApplicationQuit()
        {
            Application.Quit();
        }
    }
}

namespace PriveLio.Diagnostics
{
    public static class Debugger
    {
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError(message);
            }
        }
    }
}

namespace PriveLio.Context
{
    public class ShopItem
    {
        public string id;
        public string price;
        public string serverPrice = string.Empty;
        public bool consumable;
    }

    public static class UncleBill
    {
        static List<ShopItem> catalog;

        public static ShopItem GetShopItemByID(string id)
        {
            if (catalog == null)
            {
                catalog = JsonReader.Deserialize<List<ShopItem>>(File.ReadAllText("Assets/Data/text/shop.txt"));
            }
            return catalog.Find(item => item.id == id);
        }
    }

    public static class BMPlatform
    {
        public static string appID = "blockpuzzle";
    }
}
