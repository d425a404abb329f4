/*
 * Fills per-level shop arrays (price, roll cost, quantity and ten quality probabilities) from the
 * ItemShopData rows.
 */
using Newtonsoft.Json.Linq;

namespace DataLoaders
{
	public static class ItemShopData
	{
		public static void Load()
		{
			M_ItemShopData data = Global.Root.data.itemShopData = new M_ItemShopData();
			JArray templates = (JArray) Loader.data["ItemShopData"];

			data.levelCount = templates.Count;
			data.probabilities = new float[templates.Count, 10];
			data.prices = new float[templates.Count];
			data.rollCosts = new float[templates.Count];
			data.quantities = new int[templates.Count];

			foreach (JObject template in templates)
			{
				int level = template.Value<int>("Level");

				// Level is 1-based and used as the index, so the rows must cover levels 1 to the
				// row count. For example, Level 3 fills index 2.
				data.prices[level-1] = template.Value<float>("Price");
				data.rollCosts[level-1] = template.Value<float>("RollCost");
				data.quantities[level-1] = template.Value<int>("Quantity");
				for (int i = 0; i < 10; i++)
				{
					string qVal = string.Format("Q{0}Prob", i+1);
					// A null or text cell counts as probability 0.
					float prob = (template[qVal].Type == JTokenType.Null || template[qVal].Type == JTokenType.String) ? 0.0f : template.Value<float>(qVal);
					data.probabilities[level-1, i] = prob;
				}
			}
		}
	}
}
