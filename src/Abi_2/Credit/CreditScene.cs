/*
 * Runs the credits as a stage scene. Initialize loads the stage data named by GameInfo.ActiveStage
 * through a ContentManager owned by the scene, builds a Stage from it with controller use turned
 * off, adds the stage and a fade-in component to the scene's Components, and registers the
 * visualizer factories by name. Update pauses and resumes the shared MediaPlayer while the
 * platform Guide overlay is open. Once the stage reports Exited, Update fades out and then
 * switches to a RankingScene. Dispose releases the fade, the stage and the assets loaded through
 * the scene's own ContentManager.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Abi_2_Library.Media;
using Abi_2_Library.Stage;

using Abi_2.PlayGame;
using Abi_2.Utility;

namespace Abi_2.Credit
{
    public class CreditScene : Hound.Scene.Scene
    {
        #region フィールド

        private Hound.Audio.AudioManager audioManager;

        /// <summary>
        /// プレイゲームステージ
        /// </summary>
        private Stage stage;

        /// <summary>
        /// メディアプレーヤ
        /// </summary>
        private MediaPlayer mediaplayer;

        /// <summary>
        /// コンテンツマネージャ
        /// </summary>
        private ContentManager Content;

        /// <summary>
        /// フェードエフェクト
        /// </summary>
        private FadeComponent fade;

        /// <summary>
        /// ゲーム情報
        /// </summary>
        private GameInfoService GameInfo;

        /// <summary>
        /// 次のシーン
        /// </summary>
        private Hound.Scene.Scene NextScene;

        /// <summary>
        /// ガイドが表示されているかどうか
        /// </summary>
        private bool GuideVisible = false;

        #endregion

        // ------------------------------------------------------------------------------------------

        #region コンストラクタ

        public CreditScene(Hound.Scene.SceneManager manager)
            : base(manager)
        {
        }

        #endregion

        // ------------------------------------------------------------------------------------------

        #region 基底クラスの実装

        protected override void Initialize()
        {
            // Initialize throws at once if no AudioManager service is registered, so the scene
            // cannot start without one.
            audioManager = Game.Services.GetService(typeof(Hound.Audio.AudioManager)) as Hound.Audio.AudioManager;
            if (audioManager == null)
            {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }

            // A separate ContentManager lets Dispose unload everything this scene loaded without
            // touching assets held by Game.Content.
            Content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            // メディアプレーヤ登録
            mediaplayer = Game.Services.GetService(typeof(MediaPlayer)) as MediaPlayer;

            // ゲーム情報登録
            GameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;

            // The load below reads the path back from GameInfo.ActiveStage, so it has to be
            // assigned first.
            GameInfo.ActiveStage = "Credit/CreditStage";

            if (mediaplayer == null)
            {
                throw new InvalidOperationException("MediaPlayerがサービスに登録されていません。");
            }

            // ステージデータ読み込み
            StageData stagedata = Content.Load<StageData>(GameInfo.ActiveStage);

            // ゲーム中のキー、パッドコントローラ初期化
            stagedata.GameLevel = (int)GameInfo.Difficulty;
            // The difficulty enum is copied into the data as an int level, and controller use is
            // switched off before the Stage is built from this data.
            stagedata.UseController = false;

            stage = new Stage(Game, stagedata);
            Components.Add(stage);

            // The fade begins as a fade-in. Update later reuses this same component for the
            // fade-out before the scene changes.
            fade = new FadeComponent(Game);
            fade.FadeType = FadeType.FadeIn;
            Components.Add(fade);

            // Each name is paired with a static factory that matches the CreateFunction delegate.
            // The stage receives these factories after it has been added to Components.
            stage.AddVisualizer("TestVisualizer3", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.TestVisualizer3.CreateVisualizer));

            stage.AddVisualizer("BoneVisualizer", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.Bone.BoneVisualizer.CreateVisualizer));
            stage.AddVisualizer("HexaVisualizer", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.Hexa.HexaVisualizer.CreateVisualizer));
            stage.AddVisualizer("MirrorBallVisualizer", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.MirrorBall.MirrorBallVisualizer.CreateVisualizer));
            stage.AddVisualizer("ButterflyVisualizer", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.Butterfly.ButterflyVisualizer.CreateVisualizer));
            stage.AddVisualizer("LaserVisualizer", new Abi_2.Stage.Visualizer.CreateFunction(Visualizer.Laser.LaserVisualizer.CreateVisualizer));
        }

        protected override void Dispose()
        {
            // The fade is removed from Components before it is disposed, and each field is nulled
            // so that a later call skips it.
            if (fade != null)
            {
                Components.Remove(fade);
                fade.Dispose();
                fade = null;
            }

            if (stage != null)
            {
                stage.Dispose();
                stage = null;
            }

            // Unload releases every asset loaded through this manager, including the stage data,
            // before the manager itself is disposed.
            if (Content != null)
            {
                Content.Unload();
                Content.Dispose();
            }
        }

        protected override void Update(GameTime gametime)
        {
            // GuideVisible holds the overlay state from the previous frame, so Pause runs once
            // when the Guide opens and Resume runs once when it closes, not on every frame.
            if (Guide.IsVisible)
            {
                //  ポーズしていない場合
                if (!GuideVisible)
                {

                    GuideVisible = true;
                    mediaplayer.Pause();
                }
            }
            else
            {
                if (GuideVisible)
                {
                    GuideVisible = false;
                    mediaplayer.Resume();
                }
            }

            // フェードしていない、ステージがプレイ終了
            if (!fade.IsFade && stage != null && stage.State == StageState.Exited)
            {
                // Leaving the credits takes two passes. On the first frame after the stage exits
                // with no fade running, NextScene is created and a fade-out starts from level 0.
                // While that fade runs, the outer condition is false. On a later frame, once the
                // fade has finished, the non-null NextScene selects ChangeScene.
                if (NextScene == null)
                {
                    if (stage.State == StageState.Exited)
                    {
                        // ランキング表示に遷移
                        NextScene = new Abi_2.Ranking.RankingScene(SceneManager, true);

                        fade.FadeType = FadeType.FadeOut;
                        fade.FadeLevel = 0.0f;
                    }
                }
                else
                {
                    SceneManager.ChangeScene(NextScene);
                }
            }
        }

        protected override void Draw(GameTime gametime)
        {
        }
        #endregion
    }
}
