/*
 * Scene-graph node that plays a first animation clip on a rank model once, then loops a second
 * clip, and draws the model's meshes with the bone matrices from that playback. Update advances a
 * timer, switches clips when the first one ends and lets the player fill the per-bone transforms.
 * Draw reads those transforms on pass 0, builds world matrices per mesh and hands them, with
 * camera matrices and textures, to a ResultDrawEvent. A Y press on the second gamepad restarts the
 * sequence.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Abi_2_Library.Graphics;
using Hound.Graphics.SceneGraph;

namespace Abi_2.GameResult
{
    public class ResultModelNode : SceneGraphNode
    {
        /// <summary>
        /// アニメーション管理専用のクラス
        /// </summary>
        private AnimationPlayer player;

        /// <summary>
        /// ランク表面用モデル
        /// </summary>
        private Model rankmodel;

        /// <summary>
        /// アニメーション用のモデルを格納したクラス
        /// </summary>
        private AnimationClip[] animationlist;

        /// <summary>
        /// 各ボーンの変換行列
        /// </summary>
        private Matrix[] worldTransforms;

        

        /// <summary>
        /// 現在のモデルのアニメーション
        /// </summary>
        int currentAnimation;
        /// <summary>
        /// Scratch world matrices handed to the draw event; a skinned mesh can have at most 10
        /// attachments, since each fills one slot.
        /// </summary>
        private Matrix[] worldmat = new Matrix[10];

        /// <summary>
        /// 時間管理
        /// </summary>
        TimeSpan Timer;
        /// <summary>
        /// ランクを描画するクラス
        /// </summary>
        /// <param name="manager">シーングラフ</param>
        /// <param name="model">ランクのモデル</param>
        /// <param name="animation">ランクのアニメーション</param>
        public ResultModelNode(SceneGraphManager manager,Model model,AnimationClip[] animation)
            :base(manager)
        {
            //引数がnullならエラー
            if(model==null)
            {
                throw new ArgumentNullException("model");
            }
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }
            // Each clip is checked so a null entry is reported with its index, such as "animation[
            // 2 ]".
            for(int i=0;i<animation.Length;i++)
             {
                 if(animation[i]==null)
                 {
                     throw new ArgumentNullException("animation[ " + i + " ]");
                 }
             }

            this.rankmodel = model;
            this.animationlist = animation;
            
            player=new AnimationPlayer(model);
       
            // The first clip plays once; Update turns looping on only when it moves to the second
            // clip.
            player.IsLoop=false;
            
            // One transform slot per model bone, filled by the player and indexed by bone index in
            // Draw.
            worldTransforms=new Matrix[model.Bones.Count];
            }


        /// <summary>
        /// アンマネージド リソースの解放とマネージド リソースの解放またはリセットに関連付けられているアプリケーション定義のタスクを実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //グラフィックを削除
            base.Dispose(disposing);
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {

            //リセットされたらもう一度描画
            if (GamePad.GetState(PlayerIndex.Two).Buttons.Y == ButtonState.Pressed)
            {
                // Restarts from the first, non-looping clip with a zeroed timer; while Y is held,
                // this happens on every update.
                currentAnimation = 0;
                Timer = TimeSpan.Zero;
                player.IsLoop = false;
            }

            //時間の更新
            Timer += gametime.ElapsedGameTime;
            // Once the timer reaches the current clip's total time, clip 0 hands over to clip 1,
            // which then restarts from zero each time it ends; this needs at least two clips in
            // the array.
            if (animationlist[currentAnimation].Totaltime <= Timer)
            {
                if (currentAnimation == 0 )
                {
                    
                    currentAnimation = 1;
                    player.IsLoop = true;
                    Timer = TimeSpan.Zero;
                }
                else
                {
                    Timer = TimeSpan.Zero;
                }
            }

            //アニメーションの更新
            player.Update(animationlist[currentAnimation], ref Timer, worldTransforms);
            
            base.Update(parent, gametime);
        }

        /// <summary>
        /// 描画
        /// </summary>
        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            // Only pass 0 draws the model; other passes only reach the base call.
            if (pass == 0)
            {
                // Its properties carry the matrices and textures to the shader for each mesh part.
                ResultDrawEvent draw = drawevent as ResultDrawEvent;
                
                GraphicsDevice device=drawevent.GraphicsDevice;
                
                //モデルのメッシュを1つずつ描画
                foreach (ModelMesh mesh in rankmodel.Meshes)
                {
                    //頂点データをデバイスにセットする
                    device.Indices = mesh.IndexBuffer;
                    //強角形の時は描画しない
                    if (mesh.ParentBone.Parent.Name != "Sphere01")
                    {
                        RankViewComponent.PartEffectParam[] partParams = (RankViewComponent.PartEffectParam[])mesh.Tag;

                        //布かどうかを判定
                        if (rankmodel.Tag != null)
                        {
                            //スキニング
                            List<SkinAttachData> skinAttach = (List<SkinAttachData>)rankmodel.Tag;
                            // A non-null model tag is treated as a skin attachment list: each
                            // entry's animated bone transform, times its inverse bind pose, times
                            // the node's absolute transform fills worldmat[i], child first and
                            // then parent.
                            for (int i = 0; i < skinAttach.Count; i++)
                            {
                                worldmat[i] = worldTransforms[skinAttach[i].index]
                                    * skinAttach[i].inverseBindPose * AbsoluteTransform; //逆アタッチしてから上位ボーンをかける（子×親）
                            }
                        }
                        else
                        {
                            // Unskinned meshes use only slot 0: the parent bone's animated
                            // transform, then the node's placement.
                            worldmat[0] = worldTransforms[mesh.ParentBone.Index] * AbsoluteTransform;   //接続してからモデル全体の位置をかける（子×親）
                        }


                        // World is set to identity below because the node's placement is already
                        // folded into these bone matrices.
                        draw.BoneList = worldmat;

                        //情報を渡す
                        draw.World = Matrix.Identity;
                        // View and projection come from the manager's current camera at draw time.
                        draw.View = SceneGraphManager.CurrentCamera.View;
                        draw.Projection = SceneGraphManager.CurrentCamera.Projection;
                        //メッシュの構成パーツを順に描画
                        for (int i = 0; i < mesh.MeshParts.Count; i++)
                        {
                            ModelMeshPart meshParts = mesh.MeshParts[i];
                            //テクスチャーをセット
                            RankViewComponent.PartEffectParam partParam = (RankViewComponent.PartEffectParam)(meshParts.Tag);
                            // Each part's texture comes from its tag and is committed before its
                            // draw, so the shader sees this part's texture and not the previous
                            // part's.
                            draw.Texture = partParam.Texture;
                            //パラメーターをシェーダ(グラフィックカードに渡す
                            draw.CommitChanges();
                            //描画
                            if (meshParts.NumVertices > 0)
                            {
                                // Bound per part because parts of one mesh can differ in vertex
                                // layout, stride and offset.
                                device.VertexDeclaration = meshParts.VertexDeclaration;
                                device.Vertices[0].SetSource(mesh.VertexBuffer, meshParts.StreamOffset, meshParts.VertexStride);
                                // Draws PrimitiveCount triangles starting at StartIndex, with
                                // vertex indices offset by BaseVertex.
                                device.DrawIndexedPrimitives(PrimitiveType.TriangleList,meshParts.BaseVertex,0,meshParts.NumVertices,meshParts.StartIndex,meshParts.PrimitiveCount);
                            }
                        }
                        
                    }

                  
                
                }
                
            }
            // Called for every pass, including those where this node draws nothing.
            base.Draw(parent,gametime, drawevent, pass);
        }
    }


}
