/*
 * Static helpers for hit-testing the pointer against UI, assigning layers and compact number
 * formatting; the formatting code reuses one shared StringBuilder.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Text;

public class Utils
{
    static string[] naming = new string[] { "k", "m", "b", "t", "a", "b", "c", "d", "aa", "bb", "cc", "dd" };
    public static StringBuilder SharedStringBuilder = new StringBuilder(4096, 32768);

    /// <summary>
    /// Raycasts through the event system at the mouse position and returns true if any hit object
    /// is on the layer named "UI".
    /// </summary>
    public static bool IsUIObject(EventSystem current)
    {
        PointerEventData pointerData = new PointerEventData(current);
        pointerData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        current.RaycastAll(pointerData, results);

        if (results.Count > 0)
        {
            foreach (RaycastResult res in results)
            {
                string layer = LayerMask.LayerToName(res.gameObject.layer);
                if (layer == "UI")
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        // Passing true includes inactive children, and the list also holds go's own transform.
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// Divides by 1000 once per step, taking the next suffix each time, up to the table's length;
    /// e.g. 2,500,000 gives 2,500 then 2.5, so newVal is 2.5 and "m" is returned.
    /// </summary>
    public static string GetFormattedValue(double val, ref double newVal)
    {
        if (val < 1000)
        {
            newVal = (float)val;
            return string.Empty;
        }

        string ret = string.Empty;
        for(int i = 0; val >= 1000 && i < naming.Length; ++i)
        {
            val /= 1000;
            ret = naming[i];
        }

        newVal = val;

        return ret;
    }

    /// <summary>
    /// Hands out the one shared builder after clearing it, so a caller must finish with it before
    /// anything else takes it; its maximum capacity is 32768 chars.
    /// </summary>
    public static StringBuilder EmptyStringBuilder {
        get {
            StringBuilder sb = SharedStringBuilder;
            sb.Length = 0;
            return sb;
        }
    }

    public static string FormatSigDigits(double n, int digits = 3)
    {
        if (n < 1000)
        {
            return n.ToString();
        }

        StringBuilder sb = EmptyStringBuilder.Append(n);
        int start = 0;
        if (sb[0] == '-')
            ++start;

        int last = -1;
        // Inserts a dot every digits characters from the right; e.g. 1234567 becomes 1.234.567
        // with last 1, cut to 4 chars as 1.23, then M is appended. Likewise 123456 becomes 123.456
        // with last 3, cut to 123, then K is appended.
        for (int i = sb.Length - digits; i > start; i -= digits)
        {
            sb.Insert(i, '.');
            last = i;
        }

        sb.Length = (last == digits) ? digits : digits + 1;
        sb.Append(n >= 1000000.0 ? 'M' : 'K');
        return sb.ToString();
    }
}
