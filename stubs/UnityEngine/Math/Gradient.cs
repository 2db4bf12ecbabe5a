// Engine stand-in: colour gradient blending its colour and alpha keys linearly.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also sets keys through SetKeys, colorKeys and alphaKeys, which this stub lacks; its
    /// keys start as opaque white at 0 and 1.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys;
        private GradientAlphaKey[] _alphaKeys;

        public Gradient()
        {
            _colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            _alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public Color Evaluate(float time)
        {
            Color color = EvaluateColor(time);
            color.a = EvaluateAlpha(time);
            return color;
        }

        private Color EvaluateColor(float time)
        {
            if (_colorKeys.Length == 0)
            {
                return Color.white;
            }
            if (time <= _colorKeys[0].time)
            {
                return _colorKeys[0].color;
            }
            for (int i = 1; i < _colorKeys.Length; i++)
            {
                if (time <= _colorKeys[i].time)
                {
                    GradientColorKey start = _colorKeys[i - 1];
                    GradientColorKey end = _colorKeys[i];
                    return Color.Lerp(start.color, end.color, Mathf.InverseLerp(start.time, end.time, time));
                }
            }
            return _colorKeys[_colorKeys.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            if (_alphaKeys.Length == 0)
            {
                return 1f;
            }
            if (time <= _alphaKeys[0].time)
            {
                return _alphaKeys[0].alpha;
            }
            for (int i = 1; i < _alphaKeys.Length; i++)
            {
                if (time <= _alphaKeys[i].time)
                {
                    GradientAlphaKey start = _alphaKeys[i - 1];
                    GradientAlphaKey end = _alphaKeys[i];
                    return Mathf.Lerp(start.alpha, end.alpha, Mathf.InverseLerp(start.time, end.time, time));
                }
            }
            return _alphaKeys[_alphaKeys.Length - 1].alpha;
        }
    }
}
