namespace Telvoro.TubeBox.UI.Models
{
    /// <summary>
    /// The state of a file in the convert list; ConverterModel.Status holds its name.
    /// </summary>
    public enum ConverterState
    {
        Waiting,
        Converting,
        Finished,
        Failed,
        Cancelled
    }
}
