/*
 * Gives each key and value pairing used by the program a concrete, Serializable subclass of a
 * serializable dictionary base, so the pairing can be named as a field type.
 */
using System;
using UnityEngine;
using SPSTools;

[Serializable]
public class CursorSpriteDictionary : SerializableDictionary<Cursor, Sprite>{}


[Serializable]
public class StringNavigatorDictionary : SerializableDictionary<string, Navigator> {}

[Serializable]
public class StringAnimationCurveDictionary : SerializableDictionary<string, AnimationCurve>{}

[Serializable]
public class AudioGroupAnimationCurveDictionary : SerializableDictionary<UnityEngine.Audio.AudioMixerGroup, AnimationCurve>{}

[Serializable]
public class DirectionV_DoorDictionary : SerializableDictionary<Direction, V_Door>{}

[Serializable]
public class CornerV_TeleportCornerDictionary : SerializableDictionary<Corner, V_TeleportCorner>{}

/// <summary>
/// These three derive from sprite-specific dictionary bases, keyed by team or biome.
/// </summary>
[Serializable]
public class TeamSpriteDictionary : TSpriteDictionary<Team> {}
[Serializable]
public class BiomSpriteDictionary : TSpriteDictionary<Biom> {}
[Serializable]
public class BiomSpriteStateDictionary : TSpriteStateDictionary<Biom> {}

[Serializable]
public class BiomV_RoomDictionary : SPSTools.SerializableDictionary<Biom, V_Room> {}

[Serializable]
public class QuestV_RoomDictionary : SPSTools.SerializableDictionary<Quest, V_Room> {}

/// <summary>
/// Wraps a GameObject array in the dictionary's Storage type, so an array can be a value, as in
/// BiomGameObjectsDictionary below.
/// </summary>
[Serializable]
public class GameObjectArray : SerializableDictionary.Storage<GameObject[]>{}

[Serializable]
public class BiomGameObjectsDictionary : SPSTools.SerializableDictionary<Biom, GameObjectArray> {}
