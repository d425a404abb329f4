/*
 * Non-generic screen base that binds the generic screen to M_UIScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using MEC;
using TMPro;

public class V_UIScreen : V_UIScreen<M_UIScreen>
{

}
