/*
 * Shows a rolling average frame rate, using a ring buffer of recent unscaled frame times capped at
 * 120 entries. It also shows the version and a 1/0 flag for whether a user-initiated placement is
 * being processed. Nothing updates in release builds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Britevex
{
    public class IfFpsDisplay : Windler
    {
        private static int maxSampleCount = 120;

        private int currentSampleCount;
        private int sampleIndexBegin;
        private int sampleIndexEnd;
        private float sampleSum;
        private float[] samples;
        private Text fpsGuiText;

        protected override void Awake()
        {
            base.Awake();

            sampleIndexBegin = 0;
            sampleIndexEnd = 0;
            sampleSum = 0;
            samples = new float[maxSampleCount];

            fpsGuiText = GetComponent<Text>();
            fpsGuiText.text = string.Empty;
        }

        private void Update()
        {
            if (G.IsRelease)
            {
                return;
            }

            // The new frame time is added to the sum before trimming but written into the buffer
            // after it, so trimming only removes older entries.
            sampleSum += Time.unscaledDeltaTime;
            currentSampleCount++;

            // Oldest samples are dropped while the count reaches 120, or while the window exceeds
            // two seconds and more than one sample remains. At 60 FPS the count cap binds first,
            // leaving about 119 frames (about 1.98 s).
            while (currentSampleCount >= maxSampleCount || (sampleSum > 2.0f && currentSampleCount > 1))
            {
                sampleSum -= samples[sampleIndexBegin];
                sampleIndexBegin = (sampleIndexBegin + 1) % maxSampleCount;
                currentSampleCount--;
            }

            samples[sampleIndexEnd] = Time.unscaledDeltaTime;
            sampleIndexEnd = (sampleIndexEnd + 1) % maxSampleCount;

            // This is the count divided by the total time; for example, 119 samples summing to
            // 1.98 s give about 60.10 FPS.
            double fps = 1.0 / ((double)sampleSum / currentSampleCount);
            string fpsString = string.Format("FPS:{0:F2} (v{1}) {2}", fps, G.Version, G.Esm.IsProcessingShowUserInitiatedPlacement ? 1 : 0);

            fpsGuiText.text = fpsString;
        }

    }
}
