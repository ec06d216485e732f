/*
 * Builds one offer from a server JSON object: id and key at the top level, display text under
 * metadata, and item keys with the game and product prefixes stripped.
 */
using System.Collections.Generic;

public class PopsOffer
{
	public int id;
	public string key;
	public string title;
	public string description;
	public string author;
	public string coverImage;
	public List<string> items = new List<string>();

	public PopsOffer(JSONObject obj)
	{
		id = (int)obj.GetField("id").i;
		obj.GetField(out key, "key", string.Empty);

		JSONObject metadata = obj.GetField("metadata");
		metadata.GetField(out title, "title", string.Empty);
		metadata.GetField(out description, "description", string.Empty);
		metadata.GetField(out author, "author", string.Empty);
		metadata.GetField(out coverImage, "coverImage", string.Empty);

		JSONObject itemsObj = obj.GetField("items");
		foreach (JSONObject item in itemsObj.list)
		{
			// Example: "<gameId>.product.sword" becomes "sword". Each Replace removes every
			// occurrence of its text, not only a prefix.
			items.Add(item.str.Replace(Pops.gameId + ".", string.Empty).Replace("product.", string.Empty));
		}
	}

	public string StoreKey { get { return key.Replace(Pops.gameId + ".", string.Empty).Replace("product.", string.Empty); } }
}
