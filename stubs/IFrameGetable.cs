/*
 * Stand-in for OblaLia.CommunicationClassLibrary: a receiver of captured frames, whose GetFrames
 * is the frame-received handler.
 */
namespace OblaLia.CommunicationClassLibrary
{
    public interface IFrameGetable<T>
    {
        void GetFrames(object sender, FrameReceivedEventArgs<T> e);
    }
}
