/*
 * Supplies a bool-keyed sprite dictionary to the image renderer base.
 */
using PribeTor;

public class ReactiveImage_Bool : ReactiveImageBase<bool>
{
    public BoolSpriteDictionary dict;
    protected override TSpriteDictionary<bool> dictionary => dict;
}
