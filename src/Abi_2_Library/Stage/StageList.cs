using System.Collections.Generic;
using System.Xml.Serialization;

namespace Abi_2_Library.Stage
{
    /// <summary>
    /// The stages that stage select offers (content asset "Stage/StageList"), by group, read with
    /// XmlSerializer; each stage name loads "Stage/" + that name.
    /// </summary>
    public class StageList
    {
        public StageGroupList GroupList = new StageGroupList();
    }

    public class StageGroupList
    {
        [XmlElement("Group")]
        public List<StageGroup> Group = new List<StageGroup>();
    }

    public class StageGroup
    {
        [XmlElement("Stage")]
        public List<string> Stage = new List<string>();
    }
}
