/*
 * Sends a signal in the Window category whose stream name is the enum member's name, with an
 * optional message.
 */
namespace Doozy.Runtime.Signals
{
    public partial class Signal
    {
        public static bool Send(StreamId.Window id, string message = "")
        {
            return SignalsService.SendSignal(nameof(StreamId.Window), id.ToString(), message);
        }
    }

    public partial class StreamId
    {
        public enum Window
        {
            ArenaStartGameScreen,
            ArenaActionPhaseScreen,
            ArenaEndGameScreen,
            /// <summary>
            /// Every UIWindow also listens on this stream and hides itself if it is shown.
            /// </summary>
            CLOSE,
            PopupMessage
        }
    }
}
