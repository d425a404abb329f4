/*
 * Supplies an int-keyed sprite dictionary to the image renderer base.
 */
using PribeTor;

public class ReactiveImage_Int : ReactiveImageBase<int>
{
    public IntSpriteDictionary dict;
    protected override TSpriteDictionary<int> dictionary => dict;
}
