/// <summary>
/// Curve shapes for graph math: linear, exponential or inverse exponential.
/// </summary>
public enum GraphMathType
{
    Linear,
    Exponential,
    ExponentialInverse
}
