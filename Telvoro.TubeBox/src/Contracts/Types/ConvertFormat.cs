namespace Telvoro.TubeBox.Contracts.Types
{
    /// <summary>
    /// A format a download or a file can be converted into.
    /// </summary>
    public class ConvertFormat
    {
        public string DisplayName { get; set; }

        public string FileExtension { get; set; }

        public TargetType TargetType { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
