/*
 * Returns a shop item's serverPrice, or its price field when serverPrice is empty; the item is
 * looked up by ID for each read.
 */
using System;
using UnityEngine;

using PriveLio.Context;

public static class ServerPrice
{
	public static string GetItemPrice (string itemName)
	{
		string price = PriveLio.Context.UncleBill.GetShopItemByID(itemName).serverPrice;
		
		if (price.Equals(string.Empty))
			price = PriveLio.Context.UncleBill.GetShopItemByID(itemName).price;

		return price;
	}
}
