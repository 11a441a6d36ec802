using System.Windows.Controls;

namespace GlobalPlayer
{
    /// <summary>
    /// a place holder control that can show the video
    /// </summary>
    public interface IVideoPlayerUserControl
    {
        Panel VideoPlaceHolder { get; }

        void setVisible(bool visible);
    }
}
