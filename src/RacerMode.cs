/// <summary>
/// Two named modes, Realistic and Simple, valued 0 and 1.
/// </summary>
public enum RacerMode
{
    Realistic,
    Simple
}
