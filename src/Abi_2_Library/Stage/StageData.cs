// A stage's settings (content assets "Stage/<name>" and "Credit/CreditStage"), read with XmlSerializer.
//
// <StageData>
//   <ID>1</ID>  <Title>Stage01_Title</Title>  <Profile>Stage01_Profile</Profile>
//   <Jacket>jacket01</Jacket>  <QRCode>qr01</QRCode>  <TitleTex>title01</TitleTex>
//   <SongName>Song01</SongName>  <WatchBgm>watch01</WatchBgm>  <PlacementData>Stage01_Chart</PlacementData>
//   <Visualizer>TestVisualizer3</Visualizer>  <GameLevel>0</GameLevel>  <GameOverTrackCount>4</GameOverTrackCount>
//   <UseController>true</UseController>  <OffMainPart>false</OffMainPart>
//   <TrialSinglePlay>true</TrialSinglePlay>  <TrialMultiPlay>false</TrialMultiPlay>
//   <FieldParameters>
//     <RingInterval>0.5</RingInterval> <BoneInterval>3</BoneInterval> <LineSegment>20</LineSegment>
//     <RingSegment>8</RingSegment> <LineSkipIntervar>1</LineSkipIntervar> <RingSkipInterval>1</RingSkipInterval>
//   </FieldParameters>
// </StageData>
namespace Abi_2_Library.Stage
{
    public class StageData
    {
        /// <summary>1-based stage number (row of the common data's YellowSEPSE).</summary>
        public int ID;
        /// <summary>Text key of the stage's title.</summary>
        public string Title;
        /// <summary>Text key of the stage's profile.</summary>
        public string Profile;
        public string Jacket;
        public string QRCode;
        public string TitleTex;
        /// <summary>Name of the song in the media player's song list.</summary>
        public string SongName;
        /// <summary>Cue played as the stage's preview in stage select.</summary>
        public string WatchBgm;
        /// <summary>Asset name (under the stage's folder) of the chart, a StageEventList.</summary>
        public string PlacementData;
        /// <summary>Name of the visualizer; empty picks one at random.</summary>
        public string Visualizer;
        public bool TrialSinglePlay;
        public bool TrialMultiPlay;
        public bool OffMainPart;
        public int GameOverTrackCount;
        public FieldCreationParameters FieldParameters;

        public int GameLevel { get; set; }
        public bool UseController { get; set; }
    }
}
