/*
 * Distinguishes asset packs given as a sprite sheet from those given as a folder.
 */
using UnityEngine.AddressableAssets;

public enum AssetPackType {
	SpriteSheet,
	Folder
}
