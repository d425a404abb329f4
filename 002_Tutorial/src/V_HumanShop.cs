/*
 * Declares an empty MonoBehaviour that holds no state or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class V_HumanShop : MonoBehaviour
{
}
