/*
 * Fades a UIWidget's alpha. It uses the timing from UIAnimationBase, blending From.x to To.x
 * through Curve on each frame after the delay.
 */
using System;
using UnityEngine;

public class UIAnimationAlpha : UIAnimationBase
    {
    public enum ObjectType
    {
        UIWidget,

    }

    public ObjectType Type;

    public float StartAlpha = 0;
    object m_object;

    /// <summary>
    /// Runs from the base OnEnable, so the widget shows StartAlpha during the whole Delay. A
    /// UIWidget component must be present on this object.
    /// </summary>
    public override void OnStart()
        {
        base.OnStart();
        // ObjectType has a single member, so this branch runs whenever Type keeps its only value.
        if(Type==ObjectType.UIWidget)
            {
            UIWidget tmpWidget = gameObject.GetComponent<UIWidget>();
            tmpWidget.alpha = StartAlpha;
            m_object = tmpWidget;
            }

        }

    protected override void OnUpdate()
        {
        var t = EvaluteT();
        var value = Curve.Evaluate(t);
        // Only the x component is used as alpha. For example, with From.x 0, To.x 1 and a curve
        // value of 0.25, alpha is 0.25.
        var alpha = From * (1 - value) + To * value;

        if (Type == ObjectType.UIWidget)
            {
            UIWidget tmp = m_object as UIWidget;
            tmp.alpha = alpha.x;

            }
        }
    }
