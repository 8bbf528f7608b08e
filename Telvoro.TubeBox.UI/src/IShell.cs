namespace Telvoro.TubeBox.UI
{
    /// <summary>
    /// The main window's model; the bootstrapper shows it at start.
    /// </summary>
    public interface IShell
    {
    }
}
