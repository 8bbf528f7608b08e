namespace Telvoro.TubeBox.Contracts.Types
{
    public enum DownloadEntryState
    {
        /// <summary>
        /// Idle is 0, so an unset field of this type reads Idle.
        /// </summary>
        Idle,
        Downloading,
        Converting,
        Succeed,
        Failed,
        Cancelled,
        SelectedForConvertOnly
    }
}
