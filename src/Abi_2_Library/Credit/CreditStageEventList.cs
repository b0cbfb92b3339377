// The credit stage's chart (content asset "Credit/<StageData.PlacementData>"), read with XmlSerializer.
//
// <CreditStageEventList xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
//   <FadeStartTime>90000</FadeStartTime>                          ms: the credits end once the song passes it
//   <EventList>
//     <CreditStageEvent xsi:type="CreditStageEvent_Tempo"><Time>0</Time><Type>TempoChange</Type><Value>120</Value></CreditStageEvent>
//     <CreditStageEvent xsi:type="CreditStageEvent_WireColor"><Time>5000</Time><Type>WireColor</Type>
//       <Color><R>0</R><G>0</G><B>255</B><A>255</A></Color></CreditStageEvent>
//   </EventList>
//   <SepList><CreditSepDefinition><position>10</position><angle>90</angle><color>White</color></CreditSepDefinition></SepList>
//   <ScoreList><CreditScoreDefinition><String>Credit_Staff01</String><color>BACK_BLUE</color></CreditScoreDefinition></ScoreList>
// </CreditStageEventList>
namespace Abi_2_Library.Credit
{
    public class CreditStageEventList
    {
        public float FadeStartTime;
        public CreditStageEvent[] EventList = new CreditStageEvent[0];
        public CreditSepDefinition[] SepList = new CreditSepDefinition[0];
        /// <summary>The credit strings (text key and background colour).</summary>
        public CreditScoreDefinition[] ScoreList = new CreditScoreDefinition[0];
    }
}
