// Engine stand-in: the particle system's values that are a constant, a range, a curve or two curves,
// and its colours that are one colour, two colours, a gradient or two gradients.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            /// <summary>
            /// This stub's curve holds no AnimationCurve, unlike Unity's, which also has curveMin
            /// and curveMax, so a Curve or TwoCurves mode here has only curveMultiplier behind it.
            /// </summary>
            private ParticleSystemCurveMode _mode;
            private float _constantMin;
            private float _constantMax;
            private float _curveMultiplier;

            public MinMaxCurve(float constant)
                : this()
            {
                _mode = ParticleSystemCurveMode.Constant;
                _constantMax = constant;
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
            /// <summary>
            /// This stub's gradient keeps no mode, unlike Unity's, whose colour constructor sets
            /// ParticleSystemGradientMode.Color.
            /// </summary>
            private Color _colorMin;
            private Color _colorMax;

            public MinMaxGradient(Color color)
                : this()
            {
                _colorMax = color;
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

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}
