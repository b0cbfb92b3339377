/*
 * Holds the state of one play session: mode, difficulty, stage number, score, per-stage ranks and
 * open flags. It registers itself as a game service when constructed, so other components fetch
 * the single instance by its type, as the stage select window does. Its Update only forwards to
 * the base component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Hound.Text;
using static Abi_2.Stage.Visualizer;

namespace Abi_2.PlayGame
{
    /// <summary>
    /// １プレイにおける情報を管理します。
    /// ステージクリアのオブジェクトやリザルトへの受け渡しとしても使用されます。
    /// </summary>
    public class GameInfoService : GameComponent
    {
        /// <summary>
        /// Length of StageRank, OpenStage and NetworkOpenStage; PlayedVisualizerType does not use
        /// it and has four entries.
        /// </summary>
        public const int StageNum = 10;


        /// <summary>
        /// 現在のゲームモード。
        /// </summary>
        public GameMode GameMode { get; set; }
        /// <summary>
        /// ゲームを続けて遊ぶのか管理
        /// </summary>
        public string ActiveStage { get; set; }
        
        /// <summary>
        /// ゲームの難易度
        /// </summary>
        public GameDifficultyType Difficulty { get; set; }

        /// <summary>
        /// セーブファイルを変更する時のフラグ
        /// </summary>
        public bool UseSave { get; set; }


        
        /// <summary>
        /// 現在のステージ番号です。
        /// オプション→ステージ→ランキング→リザルトの流れで引き継がれます。
        /// </summary>
        public int StageNo { get; set; }
        /// <summary>
        /// 現在のスコアの“合計値”です。
        /// オプション→ステージ→リザルトの流れで引き継がれます。
        /// </summary>
        public long TotalScore { get; set; }
        /// <summary>
        /// 1プレイ中に獲得したレギュラーのソウルの総数を格納する。
        /// ソウルオーブ一つにつき、１ずつ足される。
        /// オプション→ステージ→リザルトの流れで引き継がれます。
        /// </summary>
        public int MaxSS { get; set; }
        /// <summary>
        /// 各ステージのランク
        /// オプション→ステージ→リザルトの流れで引き継がれます。
        /// </summary>       
        public StageRankType[] StageRank { get; private set; }
        /// <summary>
        /// テキストリスト
        /// </summary>
        public LocalizedTextDictionary TextList { get; set; }
        /// <summary>
        /// 各ステージのプレイ可能フラグ
        /// </summary>       
        public bool[] OpenStage { get; private set; }
        /// <summary>
        /// ランキングで解放するステージ
        /// </summary>
        public bool[] NetworkOpenStage { get; private set; }
        /// <summary>
        /// アバターの設定を保存する変数
        /// </summary>
        public AvatarDescription NetworkAvatarDescription { get; set; }
        /// <summary>
        /// XboxLiveに接続する処理が終わったときにtrueになる変数
        /// </summary>
        public bool IsReturnXboxLiveScene { get; set; }

        /// <summary>
        /// ステージセレクトを１０ステージずつ選択する際に使用する値を保存する変数
        /// </summary>
        public int StageGroup { get; set; }


        /// <summary>
        /// 遊んだステージ毎のビジュアライザー設定タイプを保存
        /// </summary>
        public VisualizerType[] PlayedVisualizerType { get; private set; }


        /// <summary>
        /// コンストラクタです。
        /// ゲームの全体で必要な初期化処理を行います。
        /// </summary>
        /// <param name="game"></param>
        public GameInfoService(Game game)
            : base(game)
        {
            // Registration happens before any property is set. The XNA service container holds one
            // provider per type, so constructing a second instance on the same Game throws here.
            game.Services.AddService(typeof(GameInfoService), this);


            GameMode = GameMode.Unknown;
            Difficulty = GameDifficultyType.Normal;
            StageNo = 0;
            // Every stage starts unranked.
            StageRank = new StageRankType[StageNum]; for (int i = 0; i < StageRank.Length; i++) { StageRank[i] = StageRankType.Unknown; }
            // Local play starts with no stage open, while the ranking set on the next line starts
            // with every stage open.
            OpenStage = new bool[StageNum]; for (int i = 0; i < OpenStage.Length; i++) { OpenStage[i] = false; }
            NetworkOpenStage = new bool[StageNum]; for (int i = 0; i < NetworkOpenStage.Length; i++) { NetworkOpenStage[i] = true; }

            IsReturnXboxLiveScene = false;

            StageGroup = 0;

            PlayedVisualizerType = new VisualizerType[4];
            for (int i = 0; i < PlayedVisualizerType.Length; i++) { PlayedVisualizerType[i] = VisualizerType.Max; }
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }        
    }
}
