/*
 * Keeps a UI Text showing the translation of its stored key in the current language. Localize runs
 * on Awake, whenever Text is set, and on each language-change event; while enabled, the component
 * also relays font texture rebuilds. For Arabic, the string is converted for right-to-left
 * display. It is word-wrapped when ArabicWidth is set, and alignment can be forced to the right.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    [RequireComponent(typeof(Text))]
    public class TextLocalizer : MonoBehaviour
    {
        /// <summary>
        /// Cast from a raw value; every RTL conversion in this class uses this value.
        /// </summary>
        private const RTLService.RTL.NumberFormat ArabicNumberFormat = (RTLService.RTL.NumberFormat)2;

        [SerializeField]
        public float ArabicWidth;
        [SerializeField]
        public bool IsArabicRightAlignment;

        [SerializeField]
        private string text;

        // cache
        private Text textUI;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Localize();
            }
        }

        public Text TextUi
        {
            get
            {
                // Fetched once and cached; RequireComponent ensures a Text exists on the same
                // object.
                if (textUI == null)
                {
                    textUI = GetComponent<Text>();
                }
                return textUI;
            }
        }

        private void Awake()
        {
            Localize();
        }

        private void OnEnable()
        {
            // Handlers are active only while the component is enabled and are removed in
            // OnDisable, so a disabled component ignores language changes until it is enabled and
            // the language changes again.
            G.GameEventSystem.RegisterHandler(typeof(GeFontTextureRebuilt), OnGeFontTextureRebuilt);
            G.GameEventSystem.RegisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeFontTextureRebuilt), OnGeFontTextureRebuilt);
            G.GameEventSystem.UnregisterHandler(typeof(GeLanguageChanged), OnGeLanguageChanged);
        }

        private void OnGeFontTextureRebuilt(GameEvent obj)
        {
            TextUi.FontTextureChanged();
        }

        private void OnGeLanguageChanged(GameEvent obj)
        {
            Localize();
        }

        public void Localize()
        {
            // Outside play mode, nothing is touched, so the editor keeps the Text as it was set in
            // the editor.
            if (Application.isPlaying == false) { return; }

            string translation = G.StringBag.Translate(Text, G.MainContext.Language);

            // The font is swapped for each language before the text is set.
            TextUi.font = G.ResourceManager.LoadFont(G.MainContext.Language);
            if (G.MainContext.Language == Language.Arabic)
            {
                if (ArabicWidth > 0)
                {
                    bool isBold = false;
                    bool hasColor = false;
                    // Bold is only detected here; it affects only the whole-string wrap path, not
                    // the color path.
                    if (translation.IndexOf("<b>") >= 0)
                    {
                        isBold = true;
                    }

                    // Only the first color span is handled. The text is split into head, opening
                    // tag, body and tail; each text part is converted on its own, and the tags are
                    // put back around the body.
                    int colorStart = translation.IndexOf("<color=");
                    if (colorStart >= 0)
                    {
                        hasColor = true;
                        string head = translation.Substring(0, colorStart);
                        int tagEnd = translation.IndexOf(">", colorStart) + 1;
                        string colorTag = translation.Substring(colorStart, tagEnd - colorStart);
                        string body = translation.Substring(tagEnd, translation.IndexOf("</color>") - tagEnd);
                        // A closing </color> must follow the opening tag, or these Substring calls
                        // throw.
                        string tail = translation.Substring(translation.IndexOf("</color>") + "</color>".Length);
                        head = RTLService.RTL.ConvertWordWrap(head, ArabicWidth, null, ArabicNumberFormat, false);
                        body = RTLService.RTL.ConvertWordWrap(body, ArabicWidth, null, ArabicNumberFormat, false);
                        tail = RTLService.RTL.ConvertWordWrap(tail, ArabicWidth, null, ArabicNumberFormat, false);
                        translation = string.Format("{0}{1}{2}</color>{3}", head, colorTag, body, tail);
                        // Collapses doubled CRLF line breaks into single ones.
                        translation = translation.Replace("\r\n\r\n", "\r\n");
                    }

                    if (!hasColor)
                    {
                        TextUi.text = RTLService.RTL.ConvertWordWrap(translation, ArabicWidth, null, ArabicNumberFormat, isBold);
                    }
                    else
                    {
                        TextUi.text = translation;
                    }
                }
                else
                {
                    // Without a width, the whole string is converted unwrapped.
                    TextUi.text = RTLService.RTL.Convert(translation, ArabicNumberFormat, true);
                }

                if (IsArabicRightAlignment)
                {
                    // Keeps the vertical anchor and moves any horizontal one to the right; for
                    // example, MiddleCenter becomes MiddleRight.
                    switch (TextUi.alignment)
                    {
                        case TextAnchor.UpperLeft:
                        case TextAnchor.UpperCenter:
                        case TextAnchor.UpperRight:
                            TextUi.alignment = TextAnchor.UpperRight;
                            break;
                        case TextAnchor.MiddleLeft:
                        case TextAnchor.MiddleCenter:
                        case TextAnchor.MiddleRight:
                            TextUi.alignment = TextAnchor.MiddleRight;
                            break;
                        case TextAnchor.LowerLeft:
                        case TextAnchor.LowerCenter:
                        case TextAnchor.LowerRight:
                            TextUi.alignment = TextAnchor.LowerRight;
                            break;
                    }
                }
            }
            else
            {
                TextUi.text = translation;
            }
        }
    }
}
