namespace Telvoro.TubeBox.UI.Contracts
{
    /// <summary>
    /// The convert page, as the shell and the other pages look it up.
    /// </summary>
    public interface IConvertViewModel
    {
    }
}
