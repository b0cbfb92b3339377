namespace Abi_2_Library.Stage
{
    /// <summary>
    /// A stage's settings (content assets "Stage/" + its name, and "Credit/CreditStage"), read with
    /// XmlSerializer.
    /// </summary>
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
