/*
 * Scales the transform. It shows StartScale during the delay, then blends From to To by the curve
 * value on each frame.
 */
using UnityEngine;

public class UIAnimationScale : UIAnimationBase
    {
    public Vector3 StartScale = Vector3.zero;

    public override void OnStart()
        {
        base.OnStart();

        transform.localScale = StartScale;
        }

    protected override void OnUpdate()
        {
        base.OnUpdate();

        var t = EvaluteT();
        var value = Curve.Evaluate(t);

        // With From (0,0,0), To (1,1,1) and a curve value of 0.5, the scale becomes (0.5,0.5,0.5).
        var scale = From * (1 - value) + To * value;

        transform.localScale = scale;
        }

    }
