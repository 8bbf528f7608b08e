namespace Telvoro.TubeBox.UI.Contracts
{
    /// <summary>
    /// The search page, as the shell and the other pages look it up.
    /// </summary>
    public interface ISearchViewModel
    {
    }
}
