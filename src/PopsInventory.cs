/*
 * Singleton that asks Pops for the user's owned products and keeps their product IDs for
 * OwnsProduct lookups. LoadInventory invokes the caller's callback exactly once on every path,
 * whether the request succeeds, fails or returns nothing, so callers can always continue.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopsInventory : MonoBehaviour
{
	public static PopsInventory instance;

	private List<string> items = new List<string>();
	private List<string> products = new List<string>();

	private void Awake()
	{
		//If we don't currently have a game control...
		if (instance == null)
		{
			//...set this one to be it...
			DontDestroyOnLoad(this);
			instance = this;
		}
		//...otherwise...
		else if (instance != this)
		{
			//...destroy this one, because we don't need another.
			Destroy(this);
		}
	}

	public void LoadInventory(Callback callback)
	{
		Debug.Log("Inventory Loading");

		Pops.instance.LoadProducts(
			response => {
				Debug.Log("Products Success!");
				Debug.Log(response);
				// An empty products array or one that is not an array reaches the early return and
				// only triggers the callback.
				List<JSONObject> entries = response.GetField("products").list;
				if (entries == null || entries.Count == 0)
				{
					callback.Invoke();
					return;
				}
                
				// Only the first entry is read, and only its platform-specific key.
				JSONObject platformProducts = entries[0].GetField("steam");
				if (platformProducts == null)
				{
					callback.Invoke();
					return;
				}
				List<JSONObject> storeItems = platformProducts.list;
				foreach (var product in storeItems)
				{
					// IDs are appended without clearing, so repeated loads add duplicates; the
					// linear scan in OwnsProduct gives the same answer either way.
					products.Add(product.GetField("product_id").str);
				}
				callback.Invoke();
			},
			response => {
				Debug.Log("Products Failed!");
				Debug.Log(response);
				callback.Invoke();
			}
		                          );

	}

	public bool OwnsItem(string itemName)
	{
		foreach (string item in items)
		{
			if (item == itemName)
			{
				return true;
			}
		}
		return false;
	}

	public bool OwnsProduct(string productId)
	{
		foreach (string product in products)
		{
			if (product == productId)
			{
				return true;
			}
		}
		return false;
	}
}
