/*
 * Streams SEP objects from the stage's event list into a fixed-size active window, and draws them
 * as instanced geometry plus up to ten animated effect models. The constructor builds a two-stream
 * vertex declaration and loads the effect model: stream 0 holds per-instance data and stream 1
 * holds the parent FieldBoneNode's bone vertices. Each Update refills the window from SEPList in
 * order, retires SEPs behind the near plane, packs enabled ones into InstanceBuffer and advances
 * effect timers. Draw then uploads and draws that data in pass 2 and renders running effects in
 * pass 5. Both Update and Draw require a FieldBoneNode parent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Hound.Utility;
using Hound.Graphics.SceneGraph;
using Abi_2_Library.Graphics;
using Abi_2_Library;
using Abi_2_Library.Stage;


namespace Abi_2.Stage
{
	public class SepNode : SceneGraphNode
	{
		private const float sepangle = 22.5f;
		private GraphicsDevice GraphicsDevice;

		private Stage stage;
		private ContentManager content;
        /// <summary>
        /// Capacity of the active window and the instance buffer; the constructor replaces the
        /// default 50 with the stage's MaxSep.
        /// </summary>
        private int maxsize = 50;


        /// <summary>
        /// Returns the live window array itself, so callers see the same slots Update changes;
        /// Reset replaces the array, so a reference taken earlier goes stale.
        /// </summary>
        public SEP[] SepTempList {get { return TempList; }}

		private Texture2D effecttexture;
        private VertexElement[] element ;
        /// <summary>
        /// Scratch bone matrices handed to the draw event in pass 5; with ten entries, a skin
        /// attach list longer than ten would index past the end.
        /// </summary>
        private Matrix[] worldmat = new Matrix[10];
        /// <summary>
        /// Fixed pool of ten effect slots; SetEffect claims the first disabled one, and Update
        /// frees a slot when its effect ends.
        /// </summary>
        private AnimetionParam[] AnimetionList = new AnimetionParam[10];

        //ブロック情報変数
        private VERTEXBUFFER0[] InstanceBuffer;
        /// <summary>
        /// Draw calls Flip before each upload and passes the offset SetData returns to SetSource as
        /// the stream start.
        /// </summary>
        private WritableVertexBuffer vertexBuffer;
        private WritableVertexBuffer bonevertexBuffer;

		private VertexDeclaration SepVertexDeclaration;

        /// <summary>
        /// Byte sizes of one vertex in each stream, taken from the declaration: stream 0 is five
        /// Vector4 plus a Color (84 bytes), stream 1 is three Vector4 (48 bytes).
        /// </summary>
        private int vertexStride0;
        private int vertexStride1;



        /// <summary>
        /// Every SEP of the stage in event-list order; sepcorsor indexes the next one not yet moved
        /// into TempList.
        /// </summary>
        private SEP[] SEPList;
        /// <summary>
        /// Active window of maxsize slots; a null slot is free and is refilled from SEPList during
        /// Update.
        /// </summary>
        private SEP[] TempList;
        private int sepcorsor = 0;
        /// <summary>
        /// Number of instances packed by the last Update; Draw draws two triangles per instance and
        /// then zeroes it.
        /// </summary>
        private int primitivecount = 0;

        //アニメーション用
        private Matrix[] worldTransforms;
        private Model model;
        private Abi_2_Library.Graphics.AnimationPlayer Animationplayer;
        private Abi_2_Library.Graphics.AnimationClip AnimetionClip;

		public SepNode(SceneGraphManager manager, Stage stage)
			: base(manager)
		{
			if(stage == null)
				throw new ArgumentNullException("stage");
			
			this.GraphicsDevice = manager.GraphicsDevice;
			this.stage = stage;
            this.maxsize = stage.CommonData.MaxSep;

			// A private ContentManager ties the texture and models to this node, so Dispose can
			// unload them without unloading the game's shared content.
			this.content = new ContentManager(
				manager.Game.Services);
            this.content.RootDirectory = manager.Game.Content.RootDirectory;

            //エフェクト画像を読み込み
            effecttexture = content.Load<Texture2D>("Effect/panel_effect");

            //頂点ストリーム
            this.element = new VertexElement[]{
					new VertexElement(
						0, 0, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
					new VertexElement(
						0, sizeof(float) * 4, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
					new VertexElement(
						0,  sizeof(float) * 8, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
					new VertexElement(
						0,  sizeof(float) * 12, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3),
                             new VertexElement(
						0,  sizeof(float) * 16, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 4),
                              new VertexElement(
						0,  sizeof(float) * 20, VertexElementFormat.Color,
						VertexElementMethod.Default, VertexElementUsage.Color, 0),
                              new VertexElement(
						1,  0, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 5),
                              new VertexElement(
						1,  sizeof(float) * 4, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 6),
                              new VertexElement(
						1,  sizeof(float) * 8, VertexElementFormat.Vector4,
						VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 7),};
			// Stream 0 is five Vector4 texture coordinates (indices 0 to 4, 16 bytes apart) plus a
			// Color at byte 80, in the same order as VERTEXBUFFER0's fields. Stream 1 is
			// coordinates 5 to 7 and receives the parent's BoneVertex data in Draw.
			this.SepVertexDeclaration = new VertexDeclaration(
				GraphicsDevice,element);

            this.vertexStride0 = this.SepVertexDeclaration.GetVertexStrideSize(0);
            this.vertexStride1 = this.SepVertexDeclaration.GetVertexStrideSize(1);


			// Sized like TempList, so packing at most one instance per slot stays within bounds.
			this.InstanceBuffer = new VERTEXBUFFER0[this.maxsize];
            this.TempList = new SEP[maxsize];

            //バッファ生成
            this.vertexBuffer = new WritableVertexBuffer(GraphicsDevice, SepVertexDeclaration.GetVertexStrideSize(0) * maxsize,3);

            int buffersize = stage.StageData.FieldParameters.LineSegment;
            int framesize = stage.StageData.FieldParameters.BoneInterval+1;

            // The bone buffer holds one stream-1 vertex per bone frame. For example, LineSegment
            // 120 with BoneInterval 3 gives framesize 4 and room for 30 vertices; integer division
            // drops any remainder.
            int size = buffersize / framesize;
            this.bonevertexBuffer = new WritableVertexBuffer(GraphicsDevice,size * SepVertexDeclaration.GetVertexStrideSize(1),3);

            //ラインデータ取得
            SEP.Reset();
            this.SEPList = new SEP[stage.EventList.SepList.Length];
            for (int i = 0; i < SEPList.Length; i++)
            {
                this.SEPList[i] = new SEP(stage.EventList.SepList[i],stage);
                // The bone index is the SEP's position over RingInterval, truncated toward zero;
                // for example, position 37.5 with RingInterval 5 gives 7.
                this.SEPList[i].boneindex = (int)(stage.EventList.SepList[i].position / stage.StageData.FieldParameters.RingInterval);
                this.SEPList[i].isEnable = true;
            }

            //Animation_Init
            LoadEffectModel();
		}

        /// <summary>
        /// Loads the effect model and the 'plate' clip from a separate animation model, then
        /// decomposes and optimizes the clip against the model. Records each mesh part's original
        /// BasicEffect settings, then clears all ten animation slots. It throws if the animation
        /// model's Tag is not AnimationData, if the clip is missing, or if a part's effect is not a
        /// BasicEffect.
        /// </summary>
        private void LoadEffectModel()
        {
            //加算ブレンドアルファ描画シェーダーモデルを読み込み
            this.model = content.Load<Model>(@"Effect/plate");
            this.Animationplayer = new AnimationPlayer(model);
            
            //Animeデータロード
            Model ani = content.Load<Model>(@"Effect/plate_Anime");
            AnimationData anidata = ani.Tag as AnimationData;
            this.AnimetionClip = anidata.AnimationClips["plate"];
            
            //アニメーションデータ最適化
            AnimetionClip.Decompose();
            AnimetionClip.OptimizeModel(model);

            //モデルの作成に必要な行列配列の作成
            this.worldTransforms = new Matrix[this.model.Bones.Count];

            //オリジナルのエフェクト情報を保管
            foreach (ModelMesh mesh in this.model.Meshes)
            {
                for(int i=0;i<mesh.MeshParts.Count;i++)
                {
                    ModelMeshPart part = mesh.MeshParts[i];
                    PartEffectParam param = new PartEffectParam();
                    // Pass 5 of Draw reads this Tag back for each part to choose its texture.
                    part.Tag = param;
                    BasicEffect effect = (BasicEffect)part.Effect;

                    param.Texture = effect.Texture;
                    param.DiffuseColor = effect.DiffuseColor;
                    param.EmissiveColor = effect.EmissiveColor;
                    param.SpecularColor = effect.SpecularColor;
                    param.SpecularPower = effect.SpecularPower;
                }
            }
            //アニメパラメータの初期化
            for (int i = 0; i < AnimetionList.Length; i++)
            {
                AnimetionList[i] = new AnimetionParam();
                AnimetionList[i].isEnable = false;
                AnimetionList[i].Timer = new TimeSpan();
                // Each slot gets its own transform array, so effects started at different times
                // animate independently.
                AnimetionList[i].worldTransforms = new Matrix[this.model.Bones.Count];
            }
        }

        /// <summary>
        /// Restores the start-of-stage state: cursor and instance count go to zero, the window
        /// becomes an empty array, SEPs are rebuilt from the event list, and all animation slots
        /// are cleared. Unlike the constructor, it neither calls SEP.Reset nor resizes SEPList, so
        /// it relies on the event list keeping its length.
        /// </summary>
        public void Reset()
        {
            this.sepcorsor = 0;
            this.primitivecount = 0;
            // Replacing the array drops every slot, including SEPs held as caught.
            this.TempList = new SEP[maxsize];
            for (int i = 0; i < SEPList.Length; i++)
            {
                this.SEPList[i] = new SEP(stage.EventList.SepList[i], stage);
                this.SEPList[i].boneindex = (int)(stage.EventList.SepList[i].position / stage.StageData.FieldParameters.RingInterval);
                this.SEPList[i].isEnable = true;
            }
            //アニメパラメータの初期化
            for (int i = 0; i < AnimetionList.Length; i++)
            {
                AnimetionList[i] = new AnimetionParam();
                AnimetionList[i].isEnable = false;
                AnimetionList[i].Timer = new TimeSpan();
                AnimetionList[i].worldTransforms = new Matrix[this.model.Bones.Count];
            }
        }

		/// <summary>
		/// Each field is nulled after release, so a later call skips it; the model and animation
		/// data were loaded through content, so Unload releases them as well.
		/// </summary>
		protected override void Dispose(
			bool disposing)
		{
			if(disposing)
			{
                if (vertexBuffer != null)
                {
                    vertexBuffer.Dispose();
                    this.vertexBuffer = null;
                }
                if (bonevertexBuffer != null)
                {
                    bonevertexBuffer.Dispose();
                    this.bonevertexBuffer = null;
                }
				if(SepVertexDeclaration != null)
				{
					SepVertexDeclaration.Dispose();
					SepVertexDeclaration = null;
				}
				if(effecttexture != null)
				{
					effecttexture.Dispose();
					effecttexture = null;
				}
				if(content != null)
				{
					content.Unload();
					content.Dispose();
					content = null;
				}
			}

			base.Dispose(disposing);
		}

		protected override void Update(SceneGraphNode parent, GameTime gametime)
		{
			FieldBoneNode bonenode = parent as FieldBoneNode;
			if(bonenode == null)
				throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");

            // Without a current camera all three stay 0: SEPs at positions below 1 are disabled,
            // and the rest stay enabled but never get link checks.
            float playerpos = 0;
            float nearplanepos = 0;
            float farplanepos = 0;

            if (SceneGraphManager.CurrentCamera != null)
            {
                playerpos = SceneGraphManager.CurrentCamera.Position.Position.Z;
                // Camera distances become absolute Z positions; for example, camera Z 100 with
                // near 0.5 and far 200 gives 100.5 and 300.
                nearplanepos = SceneGraphManager.CurrentCamera.NearPlaneDistance + playerpos;
                farplanepos = SceneGraphManager.CurrentCamera.FarPlaneDistance + playerpos;
            }

			base.Update(parent, gametime);
                        
            //セプの発生
            for (int i = 0; i < this.TempList.Length; i++)
            {
                SEP sep = this.TempList[i];
                if (sep != null && sep.isEnable)
                {
                    sep.Update(this, gametime);
                    // Link checks run only between one unit past the near plane and the far plane.
                    // They repeat each frame until the SEP has a group or a link candidate.
                    if (sep.position > nearplanepos + 1.0f && sep.position < farplanepos)
                    {
                        //リンク判定
                        if (sep.GroupID == -1 && sep.linkCandidate == null)
                        {
                            //リンク判定情報が未設定
                            sep.CheckLink(this.TempList);
                        }
                    }
                    else if (sep.position < nearplanepos + 1.0f)
                    {
                        // A SEP exactly at near plus one matches neither branch and stays enabled.
                        // One behind it is disabled but keeps its slot until a later pass finds it
                        // not caught.
                        sep.isEnable = false;
                    }
                }
                else if (sep != null && !this.TempList[i].IsCatch)
                {
                    // Disabled SEPs that are caught keep their slot; any other disabled SEP
                    // releases it here.
                    this.TempList[i] = null;
                }

                // A freed slot is refilled at once with the next SEP in event-list order, until
                // the cursor reaches the end. A SEP placed here gets its first Update on the next
                // frame.
                if (this.TempList[i] == null && this.sepcorsor < this.SEPList.Length)
                {
                    this.TempList[i] = this.SEPList[sepcorsor];
                    this.sepcorsor++;
                }
            }

            //頂点バッファ生成
            this.primitivecount = 0;
            // Enabled SEPs are packed densely from index 0, so primitivecount equals the number of
            // enabled slots and gaps in TempList never reach the buffer.
            for (int i = 0; i < this.maxsize; i++)
            {
                if (this.TempList[i] != null && this.TempList[i].isEnable)
                {
                    // linesize is the distance covered by one bone frame and size is the SEP's
                    // frame index. For example, BoneInterval 3 and RingInterval 5 give linesize
                    // 20, so position 45 yields frame 2; negative positions clamp to 0.
                    float linesize = (stage.StageData.FieldParameters.BoneInterval + 1) * stage.StageData.FieldParameters.RingInterval;
                    int size = (int)(this.TempList[i].position / linesize);

                    if (size < 0)
                        size = 0;

                    this.InstanceBuffer[this.primitivecount] = new VERTEXBUFFER0();
                    this.InstanceBuffer[this.primitivecount].PTV0 = new Vector4(0, 1, TempList[i].position, 0.0f);
                    this.InstanceBuffer[this.primitivecount].PTV1 = new Vector4(0, 0, 1, MathHelper.ToRadians(TempList[i].angle));
                    this.InstanceBuffer[this.primitivecount].PTV2 = new Vector4(size, 0, 1, 0);

                    // Each of these packs a Vector2 offset plus the two components of a second
                    // offset into one Vector4, for texture coordinates 3 and 4.
                    this.InstanceBuffer[this.primitivecount].PTV3 = new Vector4(TempList[i].UVOffset, TempList[i].UVOffset2.X, TempList[i].UVOffset2.Y);
                    this.InstanceBuffer[this.primitivecount].PTV4 = new Vector4(TempList[i].UVOffset1_2, TempList[i].UVOffset2_2.X, TempList[i].UVOffset2_2.Y);
                    this.InstanceBuffer[this.primitivecount].Color = TempList[i].color;

                    //グループリンクしている所は色変更
                    if (TempList[i].GetRoot() != null)
                    {
                        // Linked SEPs double each color channel through a left shift cast to byte,
                        // so channels above 127 wrap (200 becomes 144). Alpha is forced to 255.
                        this.InstanceBuffer[this.primitivecount].Color.R = (byte)((TempList[i].color.R << 1));
                        this.InstanceBuffer[this.primitivecount].Color.G = (byte)((TempList[i].color.G<<1));
                        this.InstanceBuffer[this.primitivecount].Color.B = (byte)((TempList[i].color.B<<1));
                        this.InstanceBuffer[this.primitivecount].Color.A = (byte)(255);
                    }

                    this.primitivecount++;
                }
            }

            //エフェクト更新
            for (int i = 0; i < this.AnimetionList.Length; i++)
            {
                // An enabled slot first counts down its start delay, and only then advances its
                // timer and follows its target's position (half a unit nearer) and angle.
                if (this.AnimetionList[i].isEnable)
                {
                    //スタート時間が終わったら実行
                    if (this.AnimetionList[i].StartTime.TotalMilliseconds > 0)
                    {
                        // The delay can end slightly below zero; the animation then starts on the
                        // following frame.
                        this.AnimetionList[i].StartTime -= gametime.ElapsedGameTime;
                    }
                    else
                    {
                        //対象が消えていなかったらエフェクト更新
                        if (this.AnimetionList[i].Target != null)
                        {
                            this.AnimetionList[i].Timer += gametime.ElapsedGameTime;
                            this.AnimetionList[i].Positon = this.AnimetionList[i].Target.position-0.5f;
                            this.AnimetionList[i].Angle = this.AnimetionList[i].Target.angle;
                            // AnimeCount cycles through 0 to 30, one step per frame, and is handed
                            // to the draw event in pass 5.
                            this.AnimetionList[i].AnimeCount++;
                            if (this.AnimetionList[i].AnimeCount > 30)
                                this.AnimetionList[i].AnimeCount = 0;

                            // Writes the clip's bone transforms for the slot's timer into the
                            // slot's own array; the timer is passed by ref, so the player may
                            // change it.
                            Animationplayer.Update(this.AnimetionClip, ref this.AnimetionList[i].Timer,this.AnimetionList[i].worldTransforms);

                            //エフェクト終了判定
                            if (this.AnimetionList[i].Positon < nearplanepos || !this.AnimetionList[i].Target.isEnable || this.AnimetionList[i].EndTime.TotalMilliseconds < this.AnimetionList[i].Timer.TotalMilliseconds)
                            {
                                // The slot ends when the effect falls behind the near plane, its
                                // target is disabled, or the timer passes EndTime. Clearing
                                // IsEffect lets SetEffect attach a new effect to that target.
                                this.AnimetionList[i].isEnable = false;
                                this.AnimetionList[i].Target.IsEffect = false;
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Pass 2 draws the instances packed by the preceding Update, using the parent's bone
		/// vertices as stream 1. Pass 5 draws the model meshes of each running effect. Every pass
		/// also delegates to the base class.
		/// </summary>
		protected override void Draw(
			SceneGraphNode parent, GameTime gametime, IDrawEvent drawevent, int pass)
		{
			if(pass == 2 && this.primitivecount > 0)
			{
				FieldBoneNode bonenode = parent as FieldBoneNode;
				if(bonenode == null)
					throw new InvalidOperationException("このノードはFieldBoneNodeの子以外に設定できません。");
                
                StageDrawEvent stagedrawevent = drawevent as StageDrawEvent;

                // The draw event must be a StageDrawEvent; otherwise this assignment throws.
                stagedrawevent.Texture = effecttexture;
                stagedrawevent.Texture2 = effecttexture;

                drawevent.World = Matrix.Identity;
                drawevent.CommitChanges();

                //エレメントを回避
                vertexBuffer.Flip();
                bonevertexBuffer.Flip();
                // The whole InstanceBuffer is uploaded, but only the first primitivecount entries
                // are drawn.
                int offset0 = this.vertexBuffer.SetData<VERTEXBUFFER0>(InstanceBuffer);
                int offset = bonevertexBuffer.SetData<FieldBoneNode.VERTEXBUFFER1>(bonenode.BoneVertex);

                GraphicsDevice.VertexDeclaration = this.SepVertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(this.vertexBuffer.VertexBuffer,offset0, this.vertexStride0);
                GraphicsDevice.Vertices[1].SetSource(this.bonevertexBuffer.VertexBuffer,offset, this.vertexStride1);
				// Draws two triangles per instance (5 instances give 10), then clears the count. A
				// second pass-2 call before the next Update therefore draws nothing.
				GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, this.primitivecount * 2);
                this.primitivecount = 0;
			}
            else if (pass == 5)
            {
                StageDrawEvent stagedrawevent = drawevent as StageDrawEvent;
                GraphicsDevice device = drawevent.GraphicsDevice;

                // The model's absolute bone transforms are computed once per pass and shared by
                // every slot.
                this.model.CopyAbsoluteBoneTransformsTo(worldTransforms);
                for (int k = 0; k < AnimetionList.Length; k++)
                {
                    // Slots still counting down their start delay are skipped.
                    if (this.AnimetionList[k].isEnable && AnimetionList[k].StartTime.TotalMilliseconds <= 0)
                    {
                        //モデルメッシュ０
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            device.Indices = mesh.IndexBuffer;
                            PartEffectParam[] param = (PartEffectParam[])mesh.Tag;

                            //ワールド行列再生成
                            Matrix mat1 = Matrix.CreateTranslation(0,0, AnimetionList[k].Positon);
                            // Each effect is moved along Z to the slot's position and then rotated
                            // about Z by its angle, the same rotation EraceSep applies to a SEP
                            // position.
                            Matrix mat2 = Matrix.CreateRotationZ(MathHelper.ToRadians(AnimetionList[k].Angle));

                            //インスタンス描画
                            if (model.Tag != null)
                            {
                                // A non-null model Tag is read as skin attach data. Each entry
                                // combines the mesh's bone transform, its inverse bind pose and
                                // the slot's animated bone before placement. Without it, only
                                // worldmat[0] is filled, from the slot's transform for the mesh's
                                // parent bone.
                                List<SkinAttachData> bonelist = (List<SkinAttachData>)model.Tag;
                                //ワールド変換
                                for (int i = 0; i < bonelist.Count; i++)
                                {
                                    worldmat[i] = worldTransforms[mesh.ParentBone.Index] * bonelist[i].inverseBindPose * this.AnimetionList[k].worldTransforms[bonelist[i].index] * mat1 * mat2;
                                }
                            }
                            else
                            {
                                worldmat[0] = this.AnimetionList[k].worldTransforms[mesh.ParentBone.Index] * mat1 * mat2;
                            }

                            // BoneList gets the shared worldmat array, which is rewritten for each
                            // mesh and slot; CommitChanges below pushes the current values before
                            // each draw.
                            stagedrawevent.BoneList = worldmat;
                            stagedrawevent.World = Matrix.Identity;
                            
                            //描画
                            for (int i = 0; i < mesh.MeshParts.Count; i++)
                            {
                                ModelMeshPart part = mesh.MeshParts[i];
                                PartEffectParam data = (PartEffectParam)part.Tag;

                                stagedrawevent.Texture = data.Texture;
                                stagedrawevent.AnimetionCount = this.AnimetionList[k].AnimeCount;
                                stagedrawevent.CommitChanges();

                                // Parts with no vertices still commit draw-event state but issue
                                // no draw call.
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
			base.Draw(parent, gametime, drawevent, pass);
		}

        /// <summary>
        /// Disables every SEP in SEPList with the given ID that is red, unlinked and not caught,
        /// spawning an explosion sprite at its world position. SEPs still waiting in SEPList are
        /// disabled too, so they are released on their first pass through the window.
        /// </summary>
        public void EraceSep(int id)
        {
            for (int i = 0; i < this.SEPList.Length; i++)
            {
                if (SEPList[i] != null && SEPList[i].GetRoot() == null && SEPList[i].CatchPlayer == null && SEPList[i].ID == id && SEPList[i].ColorType == StageColorType.RED)
                {
                    SEP sep = SEPList[i];
                    
                    // The point (0, 1, position) is rotated about Z by the SEP's angle; for
                    // example, angle 90 gives roughly (-1, 0, position).
                    Vector3 effectpos = new Vector3(0,1,sep.position);
                    Matrix matrotz = Matrix.CreateRotationZ(MathHelper.ToRadians(sep.angle));
                    effectpos = Vector3.Transform(effectpos, matrotz);

                    stage.SpriteEffectManager.SetEffect(effectpos,0,0.1f,"EnemyExplode");
                    sep.isEnable = false;
                }
            }
        }

        /// <summary>
        /// Attaches an effect to the target in the first free slot, with start and end times in
        /// milliseconds. It does nothing if the target already has an effect or all ten slots are
        /// busy. EndTime is compared with a timer that runs only after the delay, so it counts from
        /// the start of the animation.
        /// </summary>
        public void SetEffect(SEP target,int starttime,int endtime)
        {
            if (target.IsEffect)
                return;

            for (int i = 0; i < AnimetionList.Length; i++)
            {
                if (!AnimetionList[i].isEnable)
                {
                    this.AnimetionList[i].Target = target;
                    this.AnimetionList[i].isEnable = true;
                    this.AnimetionList[i].Timer = new TimeSpan();
                    this.AnimetionList[i].StartTime = new TimeSpan(0, 0, 0, 0,starttime);
                    this.AnimetionList[i].EndTime = new TimeSpan(0, 0, 0, 0, endtime);
                    this.AnimetionList[i].AnimeCount = 0;
                    this.AnimetionList[i].Target.IsEffect = true;
                    return;
                }
            }
        }

		/// <summary>
		/// Field order and sizes match stream 0 of the vertex declaration, 84 bytes per instance.
		/// </summary>
		private struct VERTEXBUFFER0
		{
            public Vector4 PTV0;
            public Vector4 PTV1;
            public Vector4 PTV2;
            public Vector4 PTV3;
            public Vector4 PTV4;
            public Color Color;
		}

        /// <summary>
        /// Copy of a mesh part's original BasicEffect settings, stored in the part's Tag by
        /// LoadEffectModel.
        /// </summary>
        public class PartEffectParam
        {
            public Texture2D Texture;       // テクスチャ
            public Vector3 DiffuseColor;    // 拡散光反射色の色成分
            public Vector3 EmissiveColor;   // 自己発光色の色成分
            public Vector3 SpecularColor;   // 鏡面反射色の色成分
            public float SpecularPower;     // 鏡面反射光の強さ
        }

        /// <summary>
        /// State of one effect slot: the enabled flag, the start-delay countdown, the running timer
        /// checked against EndTime, the followed SEP with its copied position and angle, the slot's
        /// bone transforms and the AnimeCount cycle.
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
	}
}
