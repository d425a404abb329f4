/*
 * Supplies bool-keyed sprite and sprite-state dictionaries to the base, so true and false each get
 * their own sprite and Selectable sprite state.
 */
using PribeTor;

public class ReactiveSpriteState_Bool : ReactiveSpriteStateBase<bool>
{
    public BoolSpriteDictionary spriteDictionary;
    public BoolSpriteStateDictionary spriteStateDictionary;

    protected override TSpriteDictionary<bool> spriteDict => spriteDictionary;
    protected override TSpriteStateDictionary<bool> spriteStateDict => spriteStateDictionary;
}
