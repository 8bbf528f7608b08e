namespace Telvoro.TubeBox.Contracts.Types
{
    /// <summary>
    /// The device category a convert format is made for.
    /// </summary>
    public enum TargetType
    {
        Undefined,
        Computer,
        Mobile,
        Tablet,
        GameConsole,
        Audio
    }
}
