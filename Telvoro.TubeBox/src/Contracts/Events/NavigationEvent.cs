namespace Telvoro.TubeBox.Contracts.Events
{
    /// <summary>
    /// Asks the shell to show a page: Search, Linkgrabber, Downloads or Convert.
    /// </summary>
    public class NavigationEvent
    {
        public NavigationEvent(string navigateTo)
        {
            NavigateTo = navigateTo;
        }

        public string NavigateTo { get; private set; }
    }
}
