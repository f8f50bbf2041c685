/*
 * XML-serializable session summary under the root element Summary, holding version, start time,
 * elapsed time, restore point, crew, students and comments.
 */
using System;

namespace AvsLegacyDebriefLauncher
{
    [System.Serializable()]
    [System.Xml.Serialization.XmlRoot(ElementName = "Summary")]
    public class SapsSummary
    {
        public double Version;     
        public long SessionStarted;
        public int TimeElapsed;
        public string SavedRestorePoint;
        public string InstructorCrew;
        public string Students;
        public string Comments;
    }
}
