// The stages that stage select offers (content asset "Stage/StageList"), by group, read with XmlSerializer.
//
// <StageList>
//   <GroupList>
//     <Group><Stage>Stage01</Stage><Stage>Stage02</Stage>...</Group>      each loads "Stage/<name>"
//   </GroupList>
// </StageList>
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Abi_2_Library.Stage
{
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
