/*
 * Shows the result-screen rank for each player score. Each score is compared against the stage's
 * threshold table to pick a rank from S to D, and a better rank is written back to the shared game
 * info. A rank model with a move clip and a loop clip is then loaded for each player. LoadContent
 * builds a private scene graph with a draw event, model nodes and a fixed camera, but leaves it
 * hidden and disabled until Start sets a flag that the next Update acts on. UnloadContent disposes
 * everything LoadContent created and unloads the private content manager.
 */
using System;
using Abi_2;
using Abi_2.GameResult;
using Abi_2.PlayGame;
using Hound;
using Hound.Graphics.SceneGraph;
using Hound.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Graphics;
using Abi_2_Library.Stage;

namespace Abi_2.GameResult
{
    /// <summary>
    /// ランク関連まとめ
    /// </summary>
    public class RankViewComponent : HierarchicalDrawableComponent
    {
        /// <summary>
        /// Order matters: a value is both the index of the first threshold a score reaches and the
        /// row of the asset table in LoadModelandAnimation, so S is index 0 and D is index 4.
        /// </summary>
        private enum RankType
        {
            S,
            A,
            B,
            C,
            D,
        }

        /// <summary>
        /// Holds a mesh part's original BasicEffect settings; LoadModelandAnimation stores one
        /// instance in each part's Tag.
        /// </summary>
        public class PartEffectParam
        {
            public Texture2D Texture;
            public Vector3 DiffuseColor;
            public Vector3 EmissiveColor;
            public Vector3 SpecularColor;
            public float SpecularPower;
        }

        StageCommonData commondata;

        /// <summary>
        /// Index 0 is the first player's node; index 1 is created only in multiplayer mode, so
        /// otherwise it stays null, which UnloadContent checks for.
        /// </summary>
        ResultModelNode[] modelnodes = new ResultModelNode[2];
        Model[] rankmodel = new Model[2];

        /// <summary>
        /// For each player, element 0 is the move clip and element 1 the loop clip.
        /// </summary>
        AnimationClip[][] animationlist = new AnimationClip[2][];

        GameInfoService gameinfo;

        ContentManager content;

        SceneGraphManager SceneGraph;
        ResultDrawEvent DrawEvent;

        /// <summary>
        /// The default two slots are used only in bonus mode; otherwise the constructor replaces
        /// this array with the caller's, whose length sets how many ranks LoadContent computes.
        /// </summary>
        int[] TotalScore = new int[2];

        SceneGraphCamera MainCamera;

        RankType[] rank = new RankType[2];

        /// <summary>
        /// Set by Start and never cleared; Update reads it every frame.
        /// </summary>
        bool isStart;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="game">Gameインスタンス</param>
        public RankViewComponent(Game game,int[] score,bool isbonus)
            : base(game)
        {
            // Bonus mode ignores score and gives both slots 50000, which then go through the same
            // threshold lookup in LoadContent.
            if (isbonus)
            {
                TotalScore[0] = 50000;
                TotalScore[1] = 50000;
                return;
            }
            // The caller's array is kept by reference, not copied.
            TotalScore = score;
        }

        /// <summary>
        /// コンポーネントの初期化
        /// </summary>
        public override void Initialize()
        {
            gameinfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if (gameinfo == null)
            {
                throw new Exception("GameInfoServiceが取得できませんでした。");
            }
            
            base.Initialize();
        }
        /// <summary>
        /// リソースの読み込み
        /// </summary>
        protected override void LoadContent()
        {
            // A private ContentManager, so UnloadContent can release this screen's assets without
            // touching Game.Content.
            content = new ContentManager(Game.Services);
            content.RootDirectory = Game.Content.RootDirectory;
            // 共通リソースの読み込み
            commondata = content.Load<StageCommonData>("Stage/Stage_Data");

            // Thresholds for the current stage and difficulty, indexed the same way as RankType.
            int[] stagerank = commondata.StageRunkTable[gameinfo.StageNo][(int)(gameinfo.Difficulty)];
            for (int i = 0; i < TotalScore.Length; i++)
            {
                for (int index = 0; index < stagerank.Length; index++)
                {
                    // The first threshold the score reaches wins, so the table is read from S
                    // downward. With thresholds {40000,30000,20000,10000,0}, a score of 25000
                    // stops at index 2, rank B. If no threshold is reached, rank[i] keeps its
                    // default, S.
                    if (stagerank[index] <= TotalScore[i])
                    {
                        rank[i] = (RankType)index;
                        int currentrank=(int)gameinfo.StageRank[gameinfo.StageNo];
                        // The stored stage rank is overwritten only when it is Unknown or the new
                        // index is lower, that is better. With a stored A (1), a new B (2) leaves
                        // it unchanged. Because it is re-read for each score, in multiplayer the
                        // better of the two ranks remains.
                        if (currentrank != (int)StageRankType.Unknown)
                        {
                            if (index >= currentrank)
                            {
                                break;
                            }
                        }
                        gameinfo.StageRank[gameinfo.StageNo]=(StageRankType)index;
                        break;
                    }
                }
            }
            // Both slots are loaded even in single mode; CreateModelNode uses slot 1 only for
            // multiplayer.
            LoadModelandAnimation(0,rank);
            LoadModelandAnimation(1, rank);

            SceneGraph = new SceneGraphManager(Game);
            Components.Add(SceneGraph);
            // Kept hidden and disabled until Start has been called and Update runs.
            SceneGraph.Visible = false;
            SceneGraph.Enabled = false;

            DrawEvent = new ResultDrawEvent(Game);
            SceneGraph.AddDrawEvent(DrawEvent);

            CreateModelNode();

            // メインカメラ作成
            MainCamera = new SceneGraphCamera(SceneGraph);
            MainCamera.AspectRatio = 4.0f/3.0f;
            MainCamera.NearPlaneDistance = 0.005f;
            MainCamera.FarPlaneDistance = 1000.0f;
            MainCamera.Position = new SceneGraphNode(SceneGraph);
            MainCamera.LookAt = new SceneGraphNode(SceneGraph);
            SceneGraph.AddNode(MainCamera);
            SceneGraph.AddNode(MainCamera.Position);
            SceneGraph.AddNode(MainCamera.LookAt);

            // ダミーから位置を取る
            for (int i = 0; i < rankmodel[0].Bones.Count; i++)
            {
                // The bone serves only as a marker: finding it triggers fixed coordinates, and its
                // own transform is never read. Without these bones, the Position and LookAt nodes
                // are left as created.
                if (rankmodel[0].Bones[i].Name == "Dummy_Camera")
                {
                    MainCamera.Position.Position = new Vector3(0.0f, -6.91f, -275.56f);
                }
                else if (rankmodel[0].Bones[i].Name == "Dummy_Target_Camera")
                {
                    MainCamera.LookAt.Position = new Vector3(0.0f, -6.91f, 0.0f);
                }

            }
            SceneGraph.CurrentCamera = MainCamera;            
            base.LoadContent();
        }
        private void LoadModelandAnimation(int index,RankType[] rank)
        {
            // Columns are model asset, move clip and loop clip. Every row uses the same RankA clip
            // names, and each clip is looked up in AnimationClips under the same name as its
            // asset.
            string[,] path = new string[,] 
            { 
                { "RankS","RankA_Anime_move","RankA_Anime_loop"}, 
                { "RankA","RankA_Anime_move","RankA_Anime_loop"}, 
                { "RankB","RankA_Anime_move","RankA_Anime_loop"}, 
                { "RankC","RankA_Anime_move","RankA_Anime_loop"}, 
                { "RankD","RankA_Anime_move","RankA_Anime_loop"} 
            };
            rankmodel[index] = content.Load<Model>("RankModel/" + path[(int)rank[index],0]);
            Model model;
            AnimationData animationdata;

            model = content.Load<Model>("RankModel/" + path[(int)rank[index],1]);
            animationdata = model.Tag as AnimationData;
            animationlist[index] = new AnimationClip[2];
            animationlist[index][0] = animationdata.AnimationClips[path[(int)rank[index],1]];
            animationlist[index][0].Decompose();
            // Both clips are prepared against the rank model itself, not against the model they
            // were loaded from.
            animationlist[index][0].OptimizeModel(
                rankmodel[index]);

            model = content.Load<Model>("RankModel/" + path[(int)rank[index],2]);
            animationdata = model.Tag as AnimationData;
            animationlist[index][1] = animationdata.AnimationClips[path[(int)rank[index],2]];
            animationlist[index][1].Decompose();
            animationlist[index][1].OptimizeModel(
                rankmodel[index]);

            // 全パーツに対してアニメーションキー情報を元にポーズを変更しているので
            // メッシュパーツごとのオリジナルのパラメータは保存しておく
            foreach (ModelMesh mesh in rankmodel[index].Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    PartEffectParam param = new PartEffectParam();
                    meshPart.Tag = param;

                    // The cast throws if a part uses an effect other than BasicEffect.
                    BasicEffect effect = (BasicEffect)meshPart.Effect;
                    param.Texture = effect.Texture;
                    param.DiffuseColor = effect.DiffuseColor;
                    param.EmissiveColor = effect.EmissiveColor;
                    param.SpecularColor = effect.SpecularColor;
                    param.SpecularPower = effect.SpecularPower;
                }
            }        
        }

        private void CreateModelNode()
        {
            // シーングラフにアニメーションするしないモデルノードの追加
            modelnodes[0] = new ResultModelNode(SceneGraph, rankmodel[0],animationlist[0]);
            SceneGraph.AddNode(modelnodes[0]);
            
            // In multiplayer the two models sit apart horizontally at the same height; a lone
            // model is placed at -100 on x and slightly higher, at -40.
            if (gameinfo.GameMode == GameMode.Multi)
            {
                modelnodes[1] = new ResultModelNode(SceneGraph, rankmodel[1], animationlist[1]);
                SceneGraph.AddNode(modelnodes[1]);
                modelnodes[0].Position = new Vector3(80.0f, -50.0f, 0.0f);
                modelnodes[1].Position = new Vector3(-100.0f, -50.0f, 0.0f);
            }
            else
            {
                modelnodes[0].Position = new Vector3(-100.0f, -40.0f, 0.0f);
            }
        }

        protected override void UnloadContent()
        {
            // Each field is null-checked and then cleared, so a repeated call does nothing more.
            if (SceneGraph != null)
            {
                SceneGraph.Dispose();
                SceneGraph = null;
            }

            if (DrawEvent != null)
            {
                DrawEvent.Dispose();
                DrawEvent = null;
            }
            if (MainCamera != null)
            {
                // The Position and LookAt nodes are disposed before the camera itself; they were
                // added to the scene graph as separate nodes.
                MainCamera.Position.Dispose();
                MainCamera.Position = null;
                MainCamera.LookAt.Dispose();
                MainCamera.LookAt= null;
                MainCamera.Dispose();
                MainCamera = null;
            }
            if (modelnodes[0] != null)
            {
                modelnodes[0].Dispose();
                modelnodes[0]=null;
            }
            if (modelnodes[1] != null)
            {
                modelnodes[1].Dispose();
                modelnodes[1]=null;
            }
            if (content != null)
            {
                // ContentManagerが他に読み込んだリソースを開放
                content.Unload();
                content.Dispose();
                content = null;
            }            
            base.UnloadContent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// フレーム更新
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Visibility is set again every frame once started; nothing here hides the scene graph
            // again.
            if (isStart)
            {
                SceneGraph.Visible = true;
                SceneGraph.Enabled = true;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public void Start()
        {
            // Takes effect on the next Update rather than immediately.
            isStart = true;
        }
    }
}
