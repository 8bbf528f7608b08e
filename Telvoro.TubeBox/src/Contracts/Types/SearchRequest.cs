namespace Telvoro.TubeBox.Contracts.Types
{
    /// <summary>
    /// What to search for, where, which page (from 1) and with which filters.
    /// </summary>
    public class SearchRequest
    {
        public SearchRequest(string text, IProvider provider, uint page, bool hd, bool is3D)
        {
            Text = text;
            Provider = provider;
            Page = page;
            HD = hd;
            Is3D = is3D;
        }

        public string Text { get; private set; }

        public IProvider Provider { get; private set; }

        public uint Page { get; private set; }

        public bool HD { get; private set; }

        public bool Is3D { get; private set; }
    }
}
