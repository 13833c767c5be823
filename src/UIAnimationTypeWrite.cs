/*
 * Keeps the object at StartScale during the delay. It then restores full scale and adds a
 * TypewriterEffect one time, and destroys that effect when the animation ends. Each new enable
 * runs the sequence again.
 */
using System;
using UnityEngine;

public class UIAnimationTypeWrite : UIAnimationBase
    {
    public Vector3 StartScale = Vector3.zero;

    TypewriterEffect m_typeWrite;

    public override void OnStart()
        {
        base.OnStart();

        transform.localScale = StartScale;

        // Resetting here lets the effect be added again after each enable.
        m_updated = false;
        }

    bool m_updated = false;
    protected override void OnUpdate()
        {
        // OnUpdate runs on every frame after the delay, and this guard limits the setup to that
        // first frame.
        if (m_updated) return;
        m_updated = true;

        //init
        transform.localScale = Vector3.one;
        m_typeWrite = gameObject.AddComponent<TypewriterEffect>();
        }

    protected override void OnEnd()
        {
        // End also runs on disable, so the effect is removed and a fresh one is added on the next
        // enable.
        UnityEngine.Object.Destroy(m_typeWrite);
        m_typeWrite = null;
        }
    }
