namespace Telvoro.TubeBox.UI.Contracts
{
    /// <summary>
    /// The link grabber page, as the shell and the other pages look it up.
    /// </summary>
    public interface ILinkgrabberViewModel
    {
    }
}
