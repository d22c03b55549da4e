/*
 * Pulses the alpha of every box sprite under the attached BoxRootWidgetHandler each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintAnimation : MonoBehaviour
{
    void Update()
    {
        // |sin(πt)| repeats every second; halving caps alpha at 0.5, reached at t=0.5.
        float value = Mathf.Abs(Mathf.Sin(Time.time*Mathf.PI));
        value /= 2;
        List<BoxWidgetHandler> boxWidgets = GetComponent<BoxRootWidgetHandler>().boxWidgets;
        foreach (BoxWidgetHandler item in boxWidgets)
        {
            Color color = item.GetComponent<tk2dSprite>().color;
            color.a = value;
            item.GetComponent<tk2dSprite>().color = color;
        }
    }
}
