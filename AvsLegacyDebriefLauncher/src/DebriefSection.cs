/*
 * Plain data record for one debrief section: its index and timestamp, flags for which of the
 * monitor, webcam and four AVS sources were used, and the AVS2 session id and target address,
 * which Program's test mode reads back from each loaded section.
 */
using System;

namespace AvsLegacyDebriefLauncher
{
    public class DebriefSection
    {
        public DebriefSection()
        {
            Index = 0;
            Timestamp = 0;

            MonitorUsed = false;
            WebCamUsed = false;
            Avs1Used = false;
            Avs2Used = false;
            Avs3Used = false;
            Avs4Used = false;

            Avs2SessionGuid = "";
            Avs2TargetAddress = "";
        }

        public int Index { get; set; }
        public int Timestamp { get; set; }

        public bool MonitorUsed { get; set; }
        public bool WebCamUsed { get; set; }
        public bool Avs1Used { get; set; }
        public bool Avs2Used { get; set; }
        public bool Avs3Used { get; set; }
        public bool Avs4Used { get; set; }

        public string Avs2SessionGuid { get; set; }
        public string Avs2TargetAddress { get; set; }
    }
}
