/*
 * Drives a single modal message box over a description label, with either one OK button or a
 * Yes/No pair. Awake stores the scene instance in s_instance, hides it and wires the button
 * handlers. The static ActiveFrame overloads copy text, type and callbacks into that instance,
 * then either refresh it in place or open it. Opening and closing scale the buttons' parent with
 * an iTween animation, and closing deactivates the object only when the shrink tween completes.
 * The label pivot is a static setting that persists across calls until DeActive resets it.
 */
using System;
using UnityEngine;

namespace JallaTor.UI
{
    public class MsgBox : MonoBehaviour
    {
        public UIEventListener BtnOkListener;
        public UIEventListener BtnYesListener;
        public UIEventListener BtnNoListener;
        public UILabel LabDescLabel;
        public UILabel LabTitleLabel;

        public static string DefaultOK = "好的";
        public static string DefaultTitle = "提示";

        /// <summary>
        /// Static, so a pivot set by the seven-argument ActiveFrame also applies to later boxes
        /// until DeActive puts it back to Left.
        /// </summary>
        private static UIWidget.Pivot _pivot = UIWidget.Pivot.Left;

        public delegate void MsgEvent();

        public enum MsgType { MSG_OK, MSG_YESNO }

        /// <summary>
        /// Set in Awake; ActiveFrame returns null while it is unset.
        /// </summary>
        public static MsgBox s_instance;

        private string _desc;
        private string _yesText;

        private MsgType _msgType;
        private MsgEvent _onOK;
        private MsgEvent _onCancel;
        private bool _actived;

        public MsgBox()
        {
        }

        public void Awake()
        {
            // Hidden at once; it becomes visible only through Active.
            s_instance = this;
            NGUITools.SetActive(gameObject, false);

            UIPanel panel = gameObject.GetComponent<UIPanel>();
            if (!panel.enabled)
                panel.enabled = true;

            Init();
        }

        public bool Actived
        {
            get { return _actived; }
        }
        /// <summary>
        /// 激活窗口，并且刷新内容
        /// </summary>
        public void Active()
        {
            _actived = true;
            NGUITools.SetActive(gameObject, true);
            Refresh();
            ScaleObj(BtnOkListener.transform.parent.gameObject, true, null);
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void DeActive()
        {
            // Cleared immediately, so ActiveFrame calls that follow, including calls made from the
            // button callbacks, take the Active path.
            _actived = false;

            _pivot = UIWidget.Pivot.Left;
            ScaleObj(BtnOkListener.transform.parent.gameObject, false, (go) =>
            {
                NGUITools.SetActive(gameObject, false);
            });

        }

        public static MsgBox ActiveOK(string desc, MsgEvent onOK)
        {
            return ActiveFrame(desc, MsgType.MSG_OK, onOK, null);
        }

        public static MsgBox ActiveYesNo(string desc, MsgEvent onYes, MsgEvent onCancel)
        {
            return ActiveFrame(desc, MsgType.MSG_YESNO, onYes, onCancel);
        }

        public static MsgBox ActiveFrame(string desc, MsgType msgType, MsgEvent onOK, MsgEvent onCancel, string yesText, bool deActiveOnOK, UIWidget.Pivot pivot)
        {
            _pivot = pivot;

            return ActiveFrame(desc, msgType, onOK, onCancel, yesText, deActiveOnOK);
        }

        public static MsgBox ActiveFrame(string desc, MsgType msgType, MsgEvent onOK, MsgEvent onCancel, string yesText = null, bool deActiveOnOK = true)
        {
            MsgBox instance = s_instance;
            if (instance != null)
            {
                // Replaces the two-character sequence backslash-n with a real newline, so
                // configured text can carry line breaks.
                instance._desc = desc.Replace("\\n", "\n");
                instance._msgType = msgType;
                instance._onOK = onOK;
                instance._onCancel = onCancel;
                instance._yesText = yesText;
                instance._deActiveOnOK = deActiveOnOK;             

                // An already open box only swaps its content, without replaying the open
                // animation.
                if (instance.Actived)
                    instance.Refresh();
                else
                    instance.Active();
            }

            return instance;
        }

        public void Init()
        {
            // OK and Yes share the same _onOK handler; each closes first only when _deActiveOnOK
            // is true, then invokes the callback.
            BtnOkListener.onClick = delegate(GameObject go)
            {
                if (_deActiveOnOK)
                    this.DeActive();

                if (this._onOK != null)
                    this._onOK();
            };

            BtnYesListener.onClick = delegate(GameObject go)
            {
                if (_deActiveOnOK)
                    this.DeActive();

                if (this._onOK != null)
                    this._onOK();
            };

            // No always closes, whatever _deActiveOnOK says.
            BtnNoListener.onClick = delegate(GameObject go)
            {
                this.DeActive();

                if (this._onCancel != null)
                    this._onCancel();
            };

            if (LabTitleLabel)
                LabTitleLabel.text = DefaultTitle;
        }

        public void SetTitle(string title)
        {
            if (LabTitleLabel)
                LabTitleLabel.text = title;
        }

        public void Refresh()
        {
            LabDescLabel.pivot = _pivot;
            LabDescLabel.text = _desc;
            SetLabPos();

            NGUITools.SetActive(BtnOkListener.gameObject, _msgType == MsgType.MSG_OK);
            NGUITools.SetActive(BtnYesListener.gameObject, _msgType == MsgType.MSG_YESNO);
            NGUITools.SetActive(BtnNoListener.gameObject, _msgType == MsgType.MSG_YESNO);

            // The label of whichever confirm button is visible gets _yesText, or DefaultOK when
            // that is null or empty.
            UILabel btnLab = (_msgType == MsgType.MSG_OK ? BtnOkListener : BtnYesListener).GetComponentInChildren<UILabel>();
            btnLab.text = string.IsNullOrEmpty(_yesText) ? DefaultOK : _yesText; 

        }
        private void SetLabPos()
        {
            // Only the Left and Center pivots move the label; any other pivot leaves its position
            // unchanged.
            switch (_pivot)
            {
                case UIWidget.Pivot.Left:
                    LabDescLabel.transform.localPosition = new Vector3(-209, 5, -1);
                    break;
                case UIWidget.Pivot.Center:
                    LabDescLabel.transform.localPosition = Vector3.zero;
                    break;
            }
        }

        private void ScaleObj(GameObject go, bool toOne, UIEventListener.VoidDelegate onCompleted)
        {
            // A missing object still runs onCompleted immediately, so DeActive's deactivation
            // still happens.
            if (!go)
            {
                if (onCompleted != null)
                    onCompleted(go);
                return;
            }
            
            // The starting scale is forced first, so each open grows from zero and each close
            // shrinks from full size over 0.2 seconds.
            go.transform.localScale = toOne ? Vector3.zero : Vector3.one;

            var itweenArgs = iTween.Hash("time", 0.2, "scale", toOne ? Vector3.one : Vector3.zero, "easetype", toOne ? iTween.EaseType.easeOutBack : iTween.EaseType.easeInBack);
            if (onCompleted != null)
            {
                // A temporary helper component receives iTween's completion message, runs
                // onCompleted and then removes itself.
                itweenArgs.Add("oncomplete", "oncomplete");
                var itweenScript = go.AddComponent<JallaTor.Common.itweenCompleteScript>();
                itweenScript.onTweenCompleted = delegate(GameObject g)
                {
                    onCompleted(go);
                    GameObject.Destroy(itweenScript);
                };
            }
            
            iTween.ScaleTo(go, itweenArgs);
        }

        /// <summary>
        /// Defaults to true; ActiveFrame overwrites it on every call.
        /// </summary>
        private bool _deActiveOnOK = true;
    }
}
