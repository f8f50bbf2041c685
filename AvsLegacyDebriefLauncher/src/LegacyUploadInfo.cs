/*
 * Serializable record pairing one final session id with a list of video session ids.
 */
using System;
using System.Collections.Generic;

namespace AvsLegacyDebriefLauncher
{
    [System.Serializable()]
    public class LegacyUploadInfo
    {
        public string FinalSessionId = "";
        public List<string> VideoSessionIdList = new List<string>();
    }
}
