// Stand-in for Unity's UI slider: a value clamped to 0..maxValue, as Unity's is.

namespace UnityEngine.UI;

public class Slider : Component
{
    private float current;
    public float maxValue = 1;

    public float value { get => current; set => current = Mathf.Clamp(value, 0, maxValue); }
}
