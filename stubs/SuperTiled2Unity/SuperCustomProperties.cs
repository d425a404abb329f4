// Stand-in for SuperTiled2Unity's custom properties: the Tiled properties an imported object carries, looked up by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperTiled2Unity
{
    [Serializable]
    public class CustomProperty
    {
        public string m_Name;
        public string m_Value;

        public bool GetValueAsBool() => bool.TryParse(m_Value, out var value) ? value : m_Value == "1";
    }

    public class SuperCustomProperties : MonoBehaviour
    {
        public List<CustomProperty> m_Properties = new List<CustomProperty>();

        public bool TryGetCustomProperty(string name, out CustomProperty property)
        {
            property = m_Properties.Find(p => p.m_Name == name);
            return property != null;
        }
    }
}
