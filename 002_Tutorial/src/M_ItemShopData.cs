/// <summary>
/// Shop tuning tables: a two-dimensional probability grid plus one-dimensional price, roll-cost and
/// quantity arrays.
/// </summary>
public class M_ItemShopData
{
	public int levelCount;
	public float[,] probabilities;
	public float[] prices;
	public float[] rollCosts;
	public int[] quantities;
}
