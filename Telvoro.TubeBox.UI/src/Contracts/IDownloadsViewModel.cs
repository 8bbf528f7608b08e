namespace Telvoro.TubeBox.UI.Contracts
{
    /// <summary>
    /// The download queue page, as the shell and the other pages look it up.
    /// </summary>
    public interface IDownloadsViewModel
    {
    }
}
