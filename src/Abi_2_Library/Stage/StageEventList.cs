// A stage's chart (content asset "Stage/<StageData.PlacementData>"): its timed events, its panels and its score panels, read with XmlSerializer.
//
// <StageEventList xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
//   <EventList>                                                   sorted by Time (ms of song position)
//     <StageEvent xsi:type="StageEvent_Tempo"><Time>0</Time><Type>Tempo</Type><Value>120</Value></StageEvent>
//     <StageEvent xsi:type="StageEvent_WireColor"><Time>5000</Time><Type>WireColor</Type>
//       <Color><R>255</R><G>0</G><B>0</B><A>255</A></Color></StageEvent>
//   </EventList>
//   <SepList>
//     <SepDefinition><position>10</position><angle>90</angle><color>Red</color></SepDefinition>
//   </SepList>
//   <ScoreList>                                                   the score panels
//     <ScoreDefinition><ring>40</ring><angle>0</angle><color>Blue</color></ScoreDefinition>
//   </ScoreList>
// </StageEventList>
namespace Abi_2_Library.Stage
{
    public class StageEventList
    {
        public StageEvent[] EventList = new StageEvent[0];
        public SepDefinition[] SepList = new SepDefinition[0];
        public ScoreDefinition[] ScoreList = new ScoreDefinition[0];
    }
}
