// Engine stand-in: the particle system's values that are a constant, a range, a curve or two curves,
// and its colours that are one colour, two colours, a gradient or two gradients.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode _mode;
            private float _constantMin;
            private float _constantMax;
            private float _curveMultiplier;
            private AnimationCurve _curveMin;
            private AnimationCurve _curveMax;

            public MinMaxCurve(float constant)
                : this()
            {
                _mode = ParticleSystemCurveMode.Constant;
                _constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
                : this()
            {
                _mode = ParticleSystemCurveMode.TwoConstants;
                _constantMin = min;
                _constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
                : this()
            {
                _mode = ParticleSystemCurveMode.Curve;
                _curveMultiplier = multiplier;
                _curveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
                : this()
            {
                _mode = ParticleSystemCurveMode.TwoCurves;
                _curveMultiplier = multiplier;
                _curveMin = min;
                _curveMax = max;
            }

            public ParticleSystemCurveMode mode
            {
                get { return _mode; }
                set { _mode = value; }
            }

            /// <summary>The same value as constantMax.</summary>
            public float constant
            {
                get { return _constantMax; }
                set { _constantMax = value; }
            }

            public float constantMin
            {
                get { return _constantMin; }
                set { _constantMin = value; }
            }

            public float constantMax
            {
                get { return _constantMax; }
                set { _constantMax = value; }
            }

            public float curveMultiplier
            {
                get { return _curveMultiplier; }
                set { _curveMultiplier = value; }
            }

            /// <summary>The same curve as curveMax.</summary>
            public AnimationCurve curve
            {
                get { return _curveMax; }
                set { _curveMax = value; }
            }

            public AnimationCurve curveMin
            {
                get { return _curveMin; }
                set { _curveMin = value; }
            }

            public AnimationCurve curveMax
            {
                get { return _curveMax; }
                set { _curveMax = value; }
            }

            /// <summary>What a module's ...Multiplier reads and writes: the constant, or the curves' multiplier.</summary>
            internal float Multiplier
            {
                get { return IsConstant ? _constantMax : _curveMultiplier; }
                set
                {
                    if (IsConstant)
                    {
                        _constantMax = value;
                    }
                    else
                    {
                        _curveMultiplier = value;
                    }
                }
            }

            private bool IsConstant
            {
                get { return _mode == ParticleSystemCurveMode.Constant || _mode == ParticleSystemCurveMode.TwoConstants; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode _mode;
            private Color _colorMin;
            private Color _colorMax;
            private Gradient _gradientMin;
            private Gradient _gradientMax;

            public MinMaxGradient(Color color)
                : this()
            {
                _mode = ParticleSystemGradientMode.Color;
                _colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
                : this()
            {
                _mode = ParticleSystemGradientMode.TwoColors;
                _colorMin = min;
                _colorMax = max;
            }

            public MinMaxGradient(Gradient gradient)
                : this()
            {
                _mode = ParticleSystemGradientMode.Gradient;
                _gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
                : this()
            {
                _mode = ParticleSystemGradientMode.TwoGradients;
                _gradientMin = min;
                _gradientMax = max;
            }

            public ParticleSystemGradientMode mode
            {
                get { return _mode; }
                set { _mode = value; }
            }

            /// <summary>The same colour as colorMax.</summary>
            public Color color
            {
                get { return _colorMax; }
                set { _colorMax = value; }
            }

            public Color colorMin
            {
                get { return _colorMin; }
                set { _colorMin = value; }
            }

            public Color colorMax
            {
                get { return _colorMax; }
                set { _colorMax = value; }
            }

            /// <summary>The same gradient as gradientMax.</summary>
            public Gradient gradient
            {
                get { return _gradientMax; }
                set { _gradientMax = value; }
            }

            public Gradient gradientMin
            {
                get { return _gradientMin; }
                set { _gradientMin = value; }
            }

            public Gradient gradientMax
            {
                get { return _gradientMax; }
                set { _gradientMax = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }
    }
}
