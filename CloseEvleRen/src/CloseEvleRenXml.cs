/*
 * Holds the scan settings that XmlSerializer writes with defaults and reads back.
 */
namespace CloseEvleRen {
    public class CloseEvleRenXml {
        public bool DebugKey { get; set; }
        public int CloseTime { get; set; } = 1;
        public int DelayTime { get; set; } = 500;
    }
}
