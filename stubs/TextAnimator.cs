// Stand-in for Text Animator (Febucci.UI): a typewriter over the TMP_Text on the same GameObject, with <?event> markers.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
        public delegate void MessageEVent(string message);
        public event MessageEVent onEvent;

        TMP_Text tmp;
        public TMP_Text tmproText => tmp != null ? tmp : (tmp = GetComponent<TMP_Text>());

        // Shows the text at once (hideText false) or hidden, with its tags left out.
        public void SyncText(string text, bool hideText)
        {
            tmproText.text = Parse(text, null);
            tmproText.maxVisibleCharacters = hideText ? 0 : 99999;
        }

        internal void FireEvent(string message) => onEvent?.Invoke(message);

        // Drops every <...> tag. Each <?name> marker is added to events with the count of characters before it.
        internal static string Parse(string text, List<(int index, string name)> events)
        {
            StringBuilder shown = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                int end = text[i] == '<' ? text.IndexOf('>', i + 1) : -1;
                if (end < 0) { shown.Append(text[i]); continue; }
                if (events != null && i + 1 < end && text[i + 1] == '?') events.Add((shown.Length, text.Substring(i + 2, end - i - 2)));
                i = end;
            }
            return shown.ToString();
        }
    }

    // Types text out at charactersPerSecond of unscaled time (so it also types while paused). The whole text goes
    // into the TMP_Text at once and maxVisibleCharacters reveals it. Events fire as the typewriter reaches them.
    public class TextAnimatorPlayer : MonoBehaviour
    {
        public const float charactersPerSecond = 30f;

        public bool hideAppearancesOnSkip;
        public UnityEvent onTextShowed = new UnityEvent();

        TextAnimator anim;
        TextAnimator textAnimator => anim != null ? anim : (anim = GetComponent<TextAnimator>());

        readonly List<(int index, string name)> events = new List<(int, string)>();
        int total, shown, nextEvent, generation;
        double progress;
        bool done = true;

        public void ShowText(string text)
        {
            generation++;
            events.Clear();
            string plain = TextAnimator.Parse(text ?? "", events);
            total = plain.Length;
            shown = nextEvent = 0;
            progress = 0;
            done = false;
            textAnimator.tmproText.text = plain;
            textAnimator.tmproText.maxVisibleCharacters = 0;
        }

        public void SkipTypewriter() => Reveal(total);

        void Update()
        {
            if (done) return;
            progress += Time.unscaledDeltaTime * charactersPerSecond;
            Reveal((int)Math.Min(total, Math.Floor(progress)));
        }

        // Shows up to count characters, firing the events passed on the way in order, then onTextShowed once.
        // A handler may call ShowText (a new generation: this one stops) or SkipTypewriter (it finishes the rest).
        void Reveal(int count)
        {
            if (done) return;
            int gen = generation;
            while (nextEvent < events.Count && events[nextEvent].index <= count)
            {
                var e = events[nextEvent++];
                SetShown(e.index);
                textAnimator.FireEvent(e.name);
                if (gen != generation || done) return;
            }
            SetShown(count);
            if (shown >= total && nextEvent >= events.Count)
            {
                done = true;
                onTextShowed.Invoke();
            }
        }

        void SetShown(int count)
        {
            if (count <= shown) return;
            shown = count;
            textAnimator.tmproText.maxVisibleCharacters = count;
        }
    }
}
