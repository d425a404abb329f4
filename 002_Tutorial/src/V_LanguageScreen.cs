/*
 * Screen with only a prefab reference and no behaviour of its own.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class V_LanguageScreen : V_UIScreen
{
    public GameObject prefab;
}
