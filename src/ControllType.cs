/// <summary>
/// Two control schemes, which the host parses by name from "load".
/// </summary>
public enum ControllType
{
    Keyboard,
    Mobile
}
