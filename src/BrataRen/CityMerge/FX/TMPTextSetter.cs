/*
 * Forwards a string to the assigned TextMeshPro component, replacing whatever text it showed.
 */
using UnityEngine;
using TMPro;

namespace BrataRen.CityMerge.FX
{
    public class TMPTextSetter: MonoBehaviour
    {
        public TextMeshPro text;
        
        public void SetText(string fxText)
        {
            text.text = fxText;
        }
    }
}
