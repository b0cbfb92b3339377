/*
 * Draws and animates a stage's SEP entries as a child of a FieldBoneNode. The constructor copies
 * every entry of stage.EventList.SepList into SEPList. Update moves entries in order into the
 * fixed-size TempList window, then updates, culls and links them against the camera's near and far
 * planes. It packs the enabled entries into InstanceBuffer and advances the AnimetionList slots
 * that SetEffect claims. Draw uploads the packed entries together with the parent's bone vertices
 * in pass 2, and in pass 5 draws the plate model once for each running slot. Pass 2 only shows
 * what the last Update packed, because it zeroes primitivecount afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound.Utility;
using Hound.Graphics;
using Hound.Graphics.SceneGraph;
using Abi_2_Library.Graphics;

namespace Abi_2.Credit
{

    public class SepNode : SceneGraphNode
    {
        const float sepangle = 22.5f;

        private GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Layout of one entry in vertex stream 0, matching the first six entries of element: five
        /// Vector4 values at offsets 0 to 64 and a Color at 80, for an 84-byte stride.
        /// </summary>
        private struct VERTEXBUFFER0 // 頂点ストリーム0 (ＰＴＶ・ＰＴＶ・ＰＴＶ・ＰＴＶ・ＰＴＶＣ)
        {
            public Vector4 PTV0;
            public Vector4 PTV1;
            public Vector4 PTV2;
            public Vector4 PTV3;
            public Vector4 PTV4;
            public Color Color;
        }

        Stage stage;

        ContentManager content;

        Texture2D effecttexture;

        VertexElement[] element;

        /// <summary>
        /// CPU copy of stream 0 with one entry per enabled SEP, packed from index 0. Only the first
        /// primitivecount entries are from the latest Update; later ones hold older data.
        /// </summary>
        VERTEXBUFFER0[] InstanceBuffer;

        private WritableVertexBuffer vertexBuffer;

        /// <summary>
        /// Stream 1 data, refilled from the parent's BoneVertex on every pass-2 draw.
        /// </summary>
        private WritableVertexBuffer bonevertexBuffer;

        VertexDeclaration SepVertexDeclaration;

        private int vertexStride0;

        private int vertexStride1;


        /// <summary>
        /// Every SEP of the stage, in the order they are placed into TempList; sepcorsor indexes
        /// the next one to hand out.
        /// </summary>
        SEP[] SEPList;

        public SEP[] SepTempList
        {
            get { return TempList; }
        }

        /// <summary>
        /// Window of maxsize slots holding the SEPs in play. A slot is null when free, and it can
        /// keep a disabled SEP while that SEP's IsCatch is set.
        /// </summary>
        SEP[] TempList;

        /// <summary>
        /// Index into SEPList of the next SEP to place. Once it reaches SEPList.Length, nothing
        /// more is placed until Reset.
        /// </summary>
        int sepcorsor = 0;

        /// <summary>
        /// Count of packed entries in InstanceBuffer. Update sets it and the pass-2 draw zeroes it.
        /// </summary>
        int primitivecount;

        /// <summary>
        /// Matrices handed to the draw event as BoneList and shared by every mesh and slot. A
        /// skinned plate model may have at most 10 SkinAttachData entries.
        /// </summary>
        Matrix[] worldmat = new Matrix[10];

        /// <summary>
        /// Absolute bind-pose bone transforms of the plate model, refreshed at the start of each
        /// pass-5 draw.
        /// </summary>
        Matrix[] worldTransforms; // ボーン行列

        Model model; // エフェクトモデル

        AnimationPlayer Animationplayer;

        AnimationClip AnimetionClip;

        int maxsize = 50;

        /// <summary>
        /// Ten slots, so at most ten plate animations run at once; SetEffect takes the first free
        /// one.
        /// </summary>
        AnimetionParam[] AnimetionList = new AnimetionParam[10];


        public class PartEffectParam
        {
            public Texture2D Texture;
            public Vector3 DiffuseColor;
            public Vector3 EmissiveColor;
            public Vector3 SpecularColor;
            public float SpecularPower;
        }

        /// <summary>
        /// State of one plate animation slot. StartTime is a delay that counts down before Timer
        /// advances, and EndTime is compared with Timer. Positon and Angle are copied from Target
        /// on each frame the slot runs.
        /// </summary>
        public class AnimetionParam
        {
            public bool isEnable;
            public TimeSpan Timer;
            public Matrix[] worldTransforms;
            public float Positon;
            public float Angle;
            public TimeSpan StartTime;
            public TimeSpan EndTime;
            public SEP Target;
            public int AnimeCount;
        }

        /// <summary>
        /// Requires a non-null stage. Everything sized from it (maxsize, the bone count, SEPList)
        /// is fixed for the node's life, and Reset reuses the same sizes.
        /// </summary>
        public SepNode(SceneGraphManager manager, Stage stage) : base(manager)
        {
            if (stage == null) throw new ArgumentNullException("stage");

            this.GraphicsDevice = manager.GraphicsDevice;

            this.stage = stage;

            // Replaces the default of 50; InstanceBuffer, TempList and the stream-0 buffer are all
            // sized from this value.
            this.maxsize = stage.CommonData.MaxSep;

            content = new ContentManager(manager.Game.Services);
            content.RootDirectory = manager.Game.Content.RootDirectory;

            // エフェクトで使用するテクスチャを組み込みます。
            effecttexture = content.Load<Texture2D>(@"Effect/panel_effect");

            // Stream 0 carries five Vector4 texture coordinates (usage indices 0 to 4) and a color
            // per entry, matching VERTEXBUFFER0. Stream 1 carries three Vector4 values (usage
            // indices 5 to 7) per bone.
            this.element = new VertexElement[]{ // 頂点フォーマット情報を用意します。
                new VertexElement(0,  0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(0, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
                new VertexElement(0, 48, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3),
                new VertexElement(0, 64, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 4),
                new VertexElement(0, 80, VertexElementFormat.Color,   VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(1, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 5),
                new VertexElement(1, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 6),
                new VertexElement(1, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 7),
                };

            this.SepVertexDeclaration = new VertexDeclaration(this.GraphicsDevice, element);
            // The strides come from the declaration: 84 bytes for stream 0 and 48 bytes for stream
            // 1. They size the buffers here and bind the streams in Draw.
            this.vertexStride0 = SepVertexDeclaration.GetVertexStrideSize(0);
            this.vertexStride1 = SepVertexDeclaration.GetVertexStrideSize(1);

            InstanceBuffer = new VERTEXBUFFER0[maxsize];
            TempList = new SEP[maxsize];

            this.vertexBuffer = new WritableVertexBuffer(this.GraphicsDevice, vertexStride0 * this.maxsize, 3);

            int boneall = stage.StageData.FieldParameters.LineSegment;
            int boneinterval = stage.StageData.FieldParameters.BoneInterval+1;
            // Integer division. With LineSegment 100 and BoneInterval 4, every fifth segment has a
            // bone, giving 100 / 5 = 20 bones of 48 bytes each.
            int bonenum = boneall / boneinterval;
            this.bonevertexBuffer = new WritableVertexBuffer(this.GraphicsDevice, bonenum * vertexStride1, 3);
            SEP.Reset();
            SEPList = new SEP[stage.EventList.SepList.Length];
            for(int i=0;i<SEPList.Length;i++)
            {
                SEPList[i] = new SEP(stage.EventList.SepList[i],stage);
                // Truncating division by RingInterval: a position of 12.5 with RingInterval 2
                // gives boneindex 6.
                SEPList[i].boneindex = (int)(stage.EventList.SepList[i].position / stage.StageData.FieldParameters.RingInterval);
                SEPList[i].isEnable = true;
            }

            LoadEffectModel();

        }

        /// <summary>
        /// Loads the plate model and the clip named plate, copies each part's effect settings into
        /// its Tag for pass 5, then gives each animation slot its own bone transform array.
        /// </summary>
        private void LoadEffectModel()
        {
            model = content.Load<Model>(@"Effect/plate");

            Animationplayer = new AnimationPlayer(model);

                Model AnimeModel = content.Load<Model>(@"Effect/plate_Anime");

                // The Tag of plate_Anime must hold AnimationData containing a clip named plate;
                // otherwise the next line throws.
                AnimationData data = AnimeModel.Tag as AnimationData;
                AnimetionClip = data.AnimationClips["plate"];
                AnimetionClip.Decompose();
                AnimetionClip.OptimizeModel(model);

                worldTransforms = new Matrix[model.Bones.Count];

            // すべてのメッシュパーツを走査して、それぞれのエフェクトパラメータを読み込みしておきます。
            foreach (ModelMesh mesh in model.Meshes) {
                for (int i = 0; i < mesh.MeshParts.Count; i++) {
                    ModelMeshPart part = mesh.MeshParts[i];

                    // パートのエフェクトパラメータを読み込み、格納しておきます。
                    PartEffectParam partEffectParam = new PartEffectParam();
                    // Pass 5 reads this object back from part.Tag to choose the texture for each
                    // part.
                    part.Tag = partEffectParam;

                    // ここで読み込むのは、BasicEffectのみです。
                    BasicEffect effect = (BasicEffect)part.Effect;
                    partEffectParam.Texture = effect.Texture;
                    partEffectParam.DiffuseColor = effect.DiffuseColor;
                    partEffectParam.EmissiveColor = effect.EmissiveColor;
                    partEffectParam.SpecularColor = effect.SpecularColor;
                    partEffectParam.SpecularPower = effect.SpecularPower;
                }
            }
            // Each slot needs its own array, because the animation player writes into it per slot
            // and pass 5 reads all slots in one draw.
            for (int i = 0; i < AnimetionList.Length; i++ )
            {
                AnimetionList[i] = new AnimetionParam();
                AnimetionList[i].isEnable = false;
                AnimetionList[i].Timer = TimeSpan.Zero;
                AnimetionList[i].worldTransforms = new Matrix[model.Bones.Count];
            }

        }

        /// <summary>
        /// Restarts the stage. The cursor and count return to zero, TempList becomes an empty
        /// window, SEPList is rebuilt with new SEP objects, and every animation slot is cleared.
        /// </summary>
        public void Reset()
        {
            sepcorsor = 0;
            primitivecount = 0;
            TempList = new SEP[maxsize];
            for (int i = 0; i < SEPList.Length; i++)
            {
                SEPList[i] = new SEP(stage.EventList.SepList[i], stage);
                SEPList[i].boneindex = (int)(stage.EventList.SepList[i].position / stage.StageData.FieldParameters.RingInterval);
                SEPList[i].isEnable = true;
            }
            for (int i = 0; i < AnimetionList.Length; i++)
            {
                AnimetionList[i] = new AnimetionParam();
                AnimetionList[i].isEnable = false;
                AnimetionList[i].Timer = TimeSpan.Zero;
                AnimetionList[i].worldTransforms = new Matrix[model.Bones.Count];
            }
        }

        /// <summary>
        /// Releases the buffers, declaration and texture made here, plus the private
        /// ContentManager, which also unloads the plate models. Each field is nulled, so a repeated
        /// call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.vertexBuffer != null)
                {
                    this.vertexBuffer.Dispose();
                    this.vertexBuffer = null;
                }

                if (this.bonevertexBuffer != null)
                {
                    this.bonevertexBuffer.Dispose();
                    this.bonevertexBuffer = null;
                }

                if (this.SepVertexDeclaration != null)
                {
                    this.SepVertexDeclaration.Dispose();
                    this.SepVertexDeclaration = null;
                }

                if (effecttexture != null)
                {
                    this.effecttexture.Dispose();
                    this.effecttexture = null;
                }

                if (content != null)
                {
                    content.Unload();
                    content.Dispose();
                    this.content = null;
                }

            }

            base.Dispose(disposing);
        }


        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            // The node only works under a FieldBoneNode; the pass-2 draw also reads the parent's
            // BoneVertex.
            var node = parent as FieldBoneNode;
            if (node == null) throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");

            // Near and Far are world Z values: the camera's Z plus its near and far plane
            // distances. Without a camera both stay 0, so every SEP below position 1 is disabled
            // and none is linked.
            float CameraPos = 0;
            float Near = 0;
            float Far = 0;
            if (this.SceneGraphManager.CurrentCamera != null)
            {
                CameraPos = this.SceneGraphManager.CurrentCamera.Position.Position.Z;
                Near = this.SceneGraphManager.CurrentCamera.NearPlaneDistance + CameraPos;
                Far = this.SceneGraphManager.CurrentCamera.FarPlaneDistance + CameraPos;
            }
            base.Update(parent, gametime);

            // First pass over the window: update live SEPs, free finished ones, and refill empty
            // slots from SEPList in order.
            for (int i = 0; i < TempList.Length; i++)
            {
                if (TempList[i] != null && TempList[i].isEnable)
                {
                    TempList[i].Update(this, gametime);
                    // Only SEPs strictly between Near + 1 and Far take part in linking. SEPs at or
                    // beyond Far, or exactly at Near + 1, stay enabled without linking.
                    if (TempList[i].position > Near + 1 && TempList[i].position < Far)
                    {
                        // Linking is tried only for a SEP with no group and no link candidate yet,
                        // and the whole window is passed in to search.
                        if (TempList[i].GroupID == -1 && TempList[i].linkCandidate == null)
                        {
                            TempList[i].CheckLink(TempList);
                        }
                    } else
                        if (TempList[i].position < Near+1)
                        {
                            // Falling behind the near edge disables the SEP; its slot is freed on
                            // a later frame once IsCatch is false.
                            TempList[i].isEnable = false;
                        }
                } else
                    if (TempList[i] != null && !TempList[i].IsCatch)
                    {
                        // A disabled SEP whose IsCatch is set keeps its slot, so it blocks
                        // refilling for as long as it stays caught.
                        TempList[i] = null;
                    }

                // A freed or never-used slot is refilled in the same frame, but the new SEP is
                // first updated on the next call. Example: with maxsize 3 and five SEPs, the first
                // call fills slots 0 to 2 with SEPs 0 to 2, and sepcorsor becomes 3.
                if (TempList[i] == null && sepcorsor < SEPList.Length)
                {
                    TempList[i] = SEPList[sepcorsor];
                    sepcorsor++;
                }
            }

            // Second pass: pack every enabled SEP into InstanceBuffer from index 0, so pass 2 gets
            // a gap-free list of primitivecount entries. SEPs disabled in the first pass are
            // already left out.
            primitivecount = 0;
            for (int i = 0; i < maxsize; i++)
            {
                if (TempList[i] != null && TempList[i].isEnable)
                {
                    // One bone covers BoneInterval + 1 rings. With BoneInterval 4 and RingInterval
                    // 2 the distance is 10, so position 35 maps to bone 3, and position -15 gives
                    // -1, which is clamped to 0.
                    float intervaldistance = (stage.StageData.FieldParameters.BoneInterval + 1) * stage.StageData.FieldParameters.RingInterval;
                    int BoneNum = (int)(TempList[i].position / intervaldistance);
                    if(BoneNum<0) BoneNum = 0;
                    InstanceBuffer[primitivecount] = new VERTEXBUFFER0();
                    // Stream-0 values: position in PTV0.Z, the angle converted from degrees to
                    // radians in PTV1.W, the bone number in PTV2.X, and the two UV offset sets in
                    // PTV3 and PTV4.
                    InstanceBuffer[primitivecount].PTV0 = new Vector4(0, 1, TempList[i].position, 0);
                    InstanceBuffer[primitivecount].PTV1 = new Vector4(0, 0, 1, MathHelper.ToRadians(TempList[i].angle));
                    InstanceBuffer[primitivecount].PTV2 = new Vector4(BoneNum, 0, 1, 0);
                    InstanceBuffer[primitivecount].PTV3 = new Vector4(TempList[i].UVOffset, TempList[i].UVOffset2.X, TempList[i].UVOffset2.Y);
                    InstanceBuffer[primitivecount].PTV4 = new Vector4(TempList[i].UVOffset1_2, TempList[i].UVOffset2_2.X, TempList[i].UVOffset2_2.Y);
                    InstanceBuffer[primitivecount].Color = TempList[i].color;
                    primitivecount++;
                }
            }

            // Advance every running plate animation. During the delay only StartTime counts down,
            // and even the frame that takes it to zero or below does nothing else. With a 100 ms
            // delay and 16 ms frames, the clip starts on the eighth frame.
            for (int i = 0; i < AnimetionList.Length; i++ )
            {
                if (AnimetionList[i].isEnable)
                {
                    if (AnimetionList[i].StartTime.TotalMilliseconds > 0)
                    {
                        AnimetionList[i].StartTime -= gametime.ElapsedGameTime;
                    }
                    else
                        if (AnimetionList[i].Target != null)
                        {
                            AnimetionList[i].Timer += gametime.ElapsedGameTime;
                            // The plate follows its target each frame, placed 0.5 lower in Z than
                            // the target's position.
                            AnimetionList[i].Positon = AnimetionList[i].Target.position -0.5f;
                            AnimetionList[i].Angle = AnimetionList[i].Target.angle;
                            // AnimeCount runs 1 to 30 and then wraps to 0 instead of reaching 31.
                            // Pass 5 hands it to the draw event.
                            AnimetionList[i].AnimeCount++;
                            if (AnimetionList[i].AnimeCount > 30)
                            {
                                AnimetionList[i].AnimeCount = 0;
                            }
                            // Writes this slot's animated bone transforms for the current Timer,
                            // which is passed by reference.
                            Animationplayer.Update(AnimetionClip, ref AnimetionList[i].Timer, AnimetionList[i].worldTransforms);
                            // The slot ends when the plate falls behind Near, the target is
                            // disabled, or Timer passes EndTime. Clearing IsEffect lets SetEffect
                            // start a new effect on that target.
                            if (AnimetionList[i].Positon < Near || !AnimetionList[i].Target.isEnable || AnimetionList[i].EndTime.TotalMilliseconds < AnimetionList[i].Timer.TotalMilliseconds)
                            {
                                AnimetionList[i].isEnable = false;
                                AnimetionList[i].Target.IsEffect = false;
                            }
                        }
                }
            }
        }


        /// <summary>
        /// Pass 2 draws the SEP entries packed by the last Update, pass 5 draws the plate for each
        /// running slot, and any other pass only reaches the base draw.
        /// </summary>
        protected override void Draw(SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
        {
            if (pass == 2 && primitivecount>0)
            {

                var bonenode = parent as FieldBoneNode;
                if (bonenode == null) throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");
                // drawevent must be a StageDrawEvent for both texture slots to be set.
                StageDrawEvent stagedrawevent = drawevent as StageDrawEvent;
                stagedrawevent.Texture = effecttexture;
                stagedrawevent.Texture2 = effecttexture;
                drawevent.World = Matrix.Identity;
                drawevent.CommitChanges();

                // Both buffers are flipped before writing, and the offsets returned by SetData
                // become the stream offsets, so each stream is bound to the data just written.
                this.vertexBuffer.Flip();
                this.bonevertexBuffer.Flip();

                int instanceoffset = this.vertexBuffer.SetData(InstanceBuffer);
                int offset = this.bonevertexBuffer.SetData(bonenode.BoneVertex);

                GraphicsDevice.VertexDeclaration = SepVertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(this.vertexBuffer.VertexBuffer, instanceoffset, this.vertexStride0);
                GraphicsDevice.Vertices[1].SetSource(this.bonevertexBuffer.VertexBuffer, offset, this.vertexStride1);

                // Two triangles are requested per packed entry. primitivecount is then zeroed, so
                // a second pass-2 draw before the next Update draws nothing.
                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, 2 * primitivecount);
                primitivecount = 0;

            } else
            if (pass == 5)
            {
                StageDrawEvent e = drawevent as StageDrawEvent;
            //何でもいいので、今回のモデルを描画するのに適切な
            //GraphicsDevice インスタンスを手に入れておきます。
                GraphicsDevice device = drawevent.GraphicsDevice;

                // Bind-pose absolute transforms, used as the first factor of each skinned matrix
                // below.
                model.CopyAbsoluteBoneTransformsTo(worldTransforms);

                for (int j = 0; j < AnimetionList.Length; j++)
                {
                    if (AnimetionList[j].isEnable)
                    {
                        // Slots still in their delay are skipped, matching Update, which animates
                        // a slot only once StartTime is at or below zero.
                        if (AnimetionList[j].StartTime.TotalMilliseconds <= 0)
                        {
                            foreach (ModelMesh mesh in model.Meshes)
                            {
                                // このメッシュによって描画される、すべてのプリミティブ（三角形）のもとになる
                                // インデックスが格納されているインデックスバッファをデバイスにセットしておきます。
                                // これらは一つのメッシュにつき常に一つしかないので、
                                // シェーダ切替の影響を受けないように、パーツごとのforループの外に記述しておきます。
                                device.Indices = mesh.IndexBuffer;

                                PartEffectParam[] partEffectParams = (PartEffectParam[])mesh.Tag;

                                // Matrices apply left to right: the plate is moved to the slot's
                                // Z, then rotated about the Z axis by the target's angle, which is
                                // given in degrees.
                                Matrix nearworld = Matrix.CreateTranslation(0, 0, AnimetionList[j].Positon);
                                Matrix pos_mat = Matrix.CreateRotationZ(MathHelper.ToRadians(AnimetionList[j].Angle));
                                // 今回の描画を完了するのに必要な、各メッシュに対する本来の座標から
                                // ”スキンメッシュ”がおかれているワールド座標へ変換する行列を取得しておきます。
                                if (model.Tag != null)
                                {
                                    List<SkinAttachData> skin = (List<SkinAttachData>)model.Tag;
                                    for (int i = 0; i < skin.Count; i++)
                                    {
                                        worldmat[i] = worldTransforms[mesh.ParentBone.Index] * skin[i].inverseBindPose * AnimetionList[j].worldTransforms[skin[i].index] * nearworld * (pos_mat );
                                    }
                                }
                                else
                                {
                                    worldmat[0] = (AnimetionList[j].worldTransforms[mesh.ParentBone.Index] * nearworld * (pos_mat ));
                                }
                                e.BoneList = worldmat;
                                e.World = Matrix.Identity;

                                // 得られたメッシュは、複数のパートに分割されています。
                                // こちらも影響を受けるシェーダが同じものを連続して描画することで、
                                // シェーダの切り替えの回数を抑えて効率的な描画を行います。
                                for (int k = 0; k < mesh.MeshParts.Count; k++)
                                {
                                    // 描画に関するパラメータが格納されているパートを取得しておきます。
                                    ModelMeshPart part = mesh.MeshParts[k];
                                    PartEffectParam partEffectParam = (PartEffectParam)part.Tag;

                                    e.Texture = partEffectParam.Texture;
                                    // The count is committed with every part, so all parts of one
                                    // slot use the same frame of the cycle.
                                    e.AnimetionCount = AnimetionList[j].AnimeCount;

                                    //変換行列などの値を更新するメソッドです。
                                    e.CommitChanges();

                                    // モデルを描画します。
                                    if (part.NumVertices > 0)
                                    {
                                        device.VertexDeclaration = part.VertexDeclaration;
                                        device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                    }
                                }
                            }
                        }
                    }
                }
           
            }
            // The base draw runs for every pass, including 2 and 5.
            base.Draw(parent, gametime, drawevent, pass);
        }

        /// <summary>
        /// Starts a plate animation on target after starttime milliseconds; it ends once its own
        /// timer, which starts after the delay, passes endtime milliseconds. target must not be
        /// null, and a target that already has an effect is ignored. If all ten slots are busy the
        /// request is dropped and IsEffect stays false. Example: 500 and 1000 wait half a second,
        /// then play for up to one second.
        /// </summary>
        public void SetEffect(SEP target,int starttime,int endtime)
        {
            if (target.IsEffect)
            {
                return;
            }
            for(int i=0;i<AnimetionList.Length;i++)
            {
                if(!AnimetionList[i].isEnable)
                {
                    AnimetionList[i].Target = target;
                    AnimetionList[i].isEnable = true;
                    AnimetionList[i].Timer = TimeSpan.Zero;
                    AnimetionList[i].StartTime = new TimeSpan(0,0,0,0,starttime);
                    AnimetionList[i].EndTime = new TimeSpan(0,0,0,0,endtime);
                    AnimetionList[i].AnimeCount = 0;
                    AnimetionList[i].Target.IsEffect = true;
                    return;
                }
            }
        }
    }
}
