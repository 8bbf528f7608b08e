namespace Telvoro.TubeBox.UI.Base
{
    /// <summary>
    /// How a page shows its result grid.
    /// </summary>
    public enum DataGridViewSwitch
    {
        DetailView
    }
}
