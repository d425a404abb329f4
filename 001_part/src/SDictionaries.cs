/*
 * Each class fixes both type arguments of the serializable dictionary base, so it can be named as
 * a field type. The three sprite dictionaries share one generic layer over Sprite values and
 * differ only in key type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The serialized dictionaries the reactive views name: one closed class per key and value type.
[Serializable] public class TSpriteDictionary<T> : SPSTools.SerializableDictionary<T, Sprite> {}
/// <summary>
/// The same kind of layer for SpriteState values, which hold a selectable's sprites per interaction
/// state; only the bool-keyed form is closed below.
/// </summary>
[Serializable] public class TSpriteStateDictionary<T> : SPSTools.SerializableDictionary<T, SpriteState> {}
[Serializable] public class BoolSpriteDictionary : TSpriteDictionary<bool> {}
[Serializable] public class IntSpriteDictionary : TSpriteDictionary<int> {}
[Serializable] public class StringSpriteDictionary : TSpriteDictionary<string> {}
[Serializable] public class BoolSpriteStateDictionary : TSpriteStateDictionary<bool> {}
[Serializable] public class StringStringDictionary : SPSTools.SerializableDictionary<string, string> {}
[Serializable] public class StringColorDictionary : SPSTools.SerializableDictionary<string, Color> {}
[Serializable] public class StringGameObjectDictionary : SPSTools.SerializableDictionary<string, GameObject> {}
