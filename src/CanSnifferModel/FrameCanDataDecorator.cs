/*
 * Wraps a CAN data frame and adds named properties to it; a capture keeps the receive time there
 * under "T" as a TimeSpan.
 */
using System.Collections.Generic;

namespace Calmelia.CanSnifferModel
{
    public class FrameCanDataDecorator : FrameCanData
    {
        private Dictionary<string, object> additionalProperties = new Dictionary<string, object>();

        public FrameCanDataDecorator(FrameCanData frame)
            : base(frame.Data, frame.Header, frame.Remote)
        {
        }

        public Dictionary<string, object> AdditionalProperties
        {
            get
            {
                return additionalProperties;
            }
        }
    }
}
