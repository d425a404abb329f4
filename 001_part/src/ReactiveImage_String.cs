/*
 * Supplies a string-keyed sprite dictionary to the image renderer base.
 */
using PribeTor;

public class ReactiveImage_String : ReactiveImageBase<string>
{
    public StringSpriteDictionary dict;
    protected override TSpriteDictionary<string> dictionary => dict;
}
