/*
 * Supplies the generic sprite-state base with Biom-keyed sprite and sprite-state dictionaries from
 * its two public fields.
 */
using UnityEngine;

public class ReactiveSpriteState_Biom : ReactiveSpriteStateBase<Biom> {
	public BiomSpriteDictionary		spriteDictionary;
	public BiomSpriteStateDictionary	spriteStateDictionary;
	protected override TSpriteDictionary<Biom>		spriteDict => spriteDictionary;
	protected override TSpriteStateDictionary<Biom>	spriteStateDict => spriteStateDictionary;
}
