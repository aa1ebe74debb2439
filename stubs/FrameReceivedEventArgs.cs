/*
 * Stand-in for OblaLia.CommunicationClassLibrary: the frames of one frame-received event.
 */
using System;
using System.Collections.Generic;

namespace OblaLia.CommunicationClassLibrary
{
    public class FrameReceivedEventArgs<T> : EventArgs
    {
        private IEnumerable<T> frames;

        public FrameReceivedEventArgs(IEnumerable<T> frames)
        {
            this.frames = frames;
        }

        public IEnumerable<T> Frames
        {
            get
            {
                return frames;
            }
        }
    }
}
