namespace SolbeLor.Tools.Common.Interfaces
{
    /// <summary>
    /// An element that can show a balloon tip with some content.
    /// </summary>
    public interface IBalloonTipHost
    {
        bool ShowBalloonTip { get; }

        object BalloonTipContent { get; }
    }
}
