/*
 * Builds a chain of bone matrices that bends a field mesh in response to music visualization data.
 * The constructor sizes the bone arrays from the stage's field parameters, and CreateField gives
 * each bone a rest translation and a link offset. Each Update reads the camera's Z and lets
 * ParceVisualizer choose up/down and left/right directions from audio averages. It then gives a
 * small rotation to the bone about 15 units past the camera, fades older rotations back toward
 * Identity, and chains rotations and offsets into per-bone matrices. The results are exposed both
 * as Matrix values and as packed three-Vector4 rows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Media;
using Abi_2_Library.Stage;
using Abi_2_Library.Utility;
using Hound.Debug;
using Hound.Graphics;
using Hound.Graphics.SceneGraph;
using Hound.Input;

namespace Abi_2.Stage
{
    public class FieldBoneNode : SceneGraphNode
    {
        private const float scaley = 1.5f;              //高さの調整用
        /// <summary>
        /// Limits in degrees on the accumulated up/down (VLimit) and left/right (HLimit) turn. The
        /// check happens before adding, so with steps of 2 the angle stops at 26 after 13 steps.
        /// </summary>
        private static float VLimit = 25f;
        private static float HLimit = 25f;

        /// <summary>
        /// Degrees added per newly assigned bone rotation; each bone gets at most one step per
        /// axis.
        /// </summary>
        private static float AngleVariation = 2f;       //このノードは毎フレームの振動処理を無くしているので
                                                        //目に見えて動きのわかる振動になる

        private Stage stage;
        private Abi_2_Library.Stage.FieldCreationParameters paramater;

        /// <summary>
        /// Per bone, the cumulative chain transform: this bone's rotation and offset times the
        /// previous bone's entry.
        /// </summary>
        private Matrix[] BoneCalcList;
        /// <summary>
        /// Per-bone rotation; Identity means not yet assigned, which Update treats as the signal to
        /// assign one.
        /// </summary>
        private Matrix[] BoneRotList;
        private BoneInfo[] BoneInfoList;

        private TimeRuler timeRuler;

        /// <summary>
        /// Packs an affine Matrix into three Vector4s, each holding one column (M1x..M4x), so a dot
        /// product with (x, y, z, 1) yields one transformed coordinate; the fourth column is
        /// dropped.
        /// </summary>
        public struct VERTEXBUFFER1
        {
            public Vector4 Matrix1;
            public Vector4 Matrix2;
            public Vector4 Matrix3;

            public VERTEXBUFFER1(Matrix matrix)
            {
                Matrix1 = new Vector4();
                Matrix1.X = matrix.M11;
                Matrix1.Y = matrix.M21;
                Matrix1.Z = matrix.M31;
                Matrix1.W = matrix.M41;
                Matrix2 = new Vector4();
                Matrix2.X = matrix.M12;
                Matrix2.Y = matrix.M22;
                Matrix2.Z = matrix.M32;
                Matrix2.W = matrix.M42;
                Matrix3 = new Vector4();
                Matrix3.X = matrix.M13;
                Matrix3.Y = matrix.M23;
                Matrix3.Z = matrix.M33;
                Matrix3.W = matrix.M43;
            }
        }

        public Abi_2_Library.Media.VisualizationData VisualizationData { get; set; }
        private struct VisualizerParceInfo
        {
            public int uplevel;     //1.上方向　-1.下方向
            public int LRlevel;     //1.右方向　-1.左方向
            /// <summary>
            /// Calls left before ParceVisualizer may pick new directions; set to 120 whenever it
            /// picks.
            /// </summary>
            public int rotlockcount;
            /// <summary>
            /// Accumulated turn in degrees, bounded by the VLimit/HLimit checks in Update.
            /// </summary>
            public float upangle;
            public float lrangle;
        }
        private VisualizerParceInfo VisualizerInfo = new VisualizerParceInfo();
        /// <summary>
        /// First bone index Update recomputes; entries of BoneCalcList below it are reused as they
        /// stand.
        /// </summary>
        private int calcboneoffset;
        private VERTEXBUFFER1[] bonevertex;
        private Matrix[] bonematrixlist;
        public VERTEXBUFFER1[] BoneVertex { get { return bonevertex; } }
        public Matrix[] BoneMatrixList { get { return bonematrixlist; } }

        public FieldBoneNode(SceneGraphManager manager, Stage stage)
            : base(manager)
        {
            this.stage = stage;
            this.paramater = stage.StageData.FieldParameters;

            // With LineSegment 10 and BoneInterval 2, 10/3 gives 3 and the remainder 1 raises it
            // to 4 bones.
            int boneNum = paramater.LineSegment;
            int intervalNum = (paramater.BoneInterval + 1);
            int arrayNum = boneNum / intervalNum;           //ボーン数/インターバルでボーン配列数
            if (boneNum%intervalNum >= 1) arrayNum += 1;    //余があるなら配列数を１つ増やす

            bonevertex = new VERTEXBUFFER1[arrayNum];
            bonematrixlist = new Matrix[arrayNum];
            BoneCalcList = new Matrix[arrayNum];
            BoneRotList = new Matrix[arrayNum];
            BoneInfoList = new BoneInfo[arrayNum];

            // Identity rotations matter, because Update only assigns a rotation to a bone whose
            // entry is still Identity.
            for (int i = 0; i < BoneVertex.Length; i++)
            {
                BoneVertex[i] = new VERTEXBUFFER1(Matrix.Identity);
                bonematrixlist[i] = Matrix.Identity;
                BoneCalcList[i] = Matrix.Identity;
                BoneRotList[i] = Matrix.Identity;
            }

            CreateField();
        }

        /// <summary>
        /// Makes the next Update rebuild the chain from bone 0 rather than from the camera's bone.
        /// </summary>
        public void Reset()
        {
            calcboneoffset = 0;
        }

        private void CreateField()
        {
            // Length of one bone segment along Z; for example BoneInterval 2 and RingInterval 4
            // give 12.
            float ringInterval = (paramater.BoneInterval + 1) * paramater.RingInterval;
            for (int i = 0; i < bonevertex.Length; i++)
            {
                //１つのボーンに対して
                //移動用の行列を作成。
                //ボーンは角度を計算した後で移動させ、配置している為直前の配置を考慮して移動させる。
                
                BoneInfoList[i] = new BoneInfo();
                // Shifts the bone's rest point at z = i*ringInterval to the origin, so its
                // rotation pivots there; the summed offsets in BoneCalcList cancel it again when
                // no bone is rotated.
                BoneInfoList[i].PositonMatrix = Matrix.CreateTranslation(0, 0, -(i * ringInterval));
                if (i >= 1)
                {
                    // dist always equals ringInterval; bone 0 has no offset, so the chain starts
                    // at the origin.
                    float dist = i * ringInterval - (i - 1) * ringInterval;     //ringintervaと同じだけど
                    BoneInfoList[i].OffsetMatrix = Matrix.CreateTranslation(0, 0, dist);
                }
                else
                {
                    BoneInfoList[i].OffsetMatrix = Matrix.Identity;
                }
            }
        }

        /// <summary>
        /// Averages the frequency and sample values. When the lock counter has run out, treble at
        /// or above 0.1 selects up and below selects down, a negative or positive sample average
        /// selects left or right, and an average of exactly zero keeps the previous side. With
        /// empty lists the averages are NaN, no comparison holds and the counter is left as it is.
        /// </summary>
        private void ParceVisualizer()
        {
            if (VisualizationData != null)
            {
                float treble = 0; //高音
                for (int i = 0; i < VisualizationData.Frequencies.Count; i++)
                {
                    treble += VisualizationData.Frequencies[i];
                }
                treble = treble / VisualizationData.Frequencies.Count;

                float balance = 0; //左右
                for (int i = 0; i < VisualizationData.Samples.Count; i++)
                {
                    balance += VisualizationData.Samples[i];
                }
                balance = balance / VisualizationData.Samples.Count;

                if (VisualizerInfo.rotlockcount <= 0)
                {
                    //値が大きいので上に
                    if (treble >= 0.1f)
                    {
                        VisualizerInfo.rotlockcount = 120;
                        VisualizerInfo.uplevel = 1;
                    }
                    else if (treble < 0.1f)
                    {
                        VisualizerInfo.rotlockcount = 120;
                        VisualizerInfo.uplevel = -1;
                    }

                    //左右
                    if (balance < 0f)
                    {
                        VisualizerInfo.rotlockcount = 120;
                        VisualizerInfo.LRlevel = -1;
                    }
                    else if (balance > 0f)
                    {
                        VisualizerInfo.rotlockcount = 120;
                        VisualizerInfo.LRlevel = 1;
                    }
                }
                else
                {
                    VisualizerInfo.rotlockcount--;
                    
                }
            }
        }

        protected override void Update(SceneGraphNode parent, GameTime gametime)
        {
            float cameraPosition = 0f;

            if (SceneGraphManager.CurrentCamera != null)
            {
                //geometryの原点はステージの中心なので
                //カメラの位置は「geometryの原点からどれだけスライドしてるか」を
                //カメラ自身の写したい場所により調整したいのだが

                //カメラの場所をつなげられない状態なのでモドキです
                cameraPosition = SceneGraphManager.CurrentCamera.LookAt.Position.Z;
            }

            ParceVisualizer();

            //カメラの前後数個を計算 val<val<val
            float ringInterval = (paramater.BoneInterval + 1) * paramater.RingInterval; //1個のボーンの長さ
            // Indices come from truncating Z by the segment length: Z 50 with ringInterval 12
            // gives cameraIndex 4 and behindIndex 65/12 = 5.
            int cameraIndex = (int)(cameraPosition / ringInterval);                     //カメラがどのボーンにいるか
            int aheadIndex = (int)((cameraPosition - 5) / ringInterval);                //カメラより手前の個数
            int behindIndex = (int)((cameraPosition + 15) / ringInterval);
            if (aheadIndex < 0) aheadIndex = 0;
            // Clamped only at the top, so the last bone becomes the target once the camera nears
            // the end of the field.
            if (behindIndex >= BoneRotList.Length) behindIndex = BoneRotList.Length - 1;

            // Only a bone whose rotation is still exactly Identity gets a new step, so a bone
            // keeps the rotation it was first given.
            if(BoneRotList[behindIndex] == Matrix.Identity)
            {
                Matrix rotup = Matrix.Identity;
                Matrix rotLR = Matrix.Identity;

                if (VisualizerInfo.uplevel > 0 && VisualizerInfo.upangle < VLimit)
                {
                    VisualizerInfo.upangle += AngleVariation;
                    rotup = Matrix.CreateRotationX(MathHelper.ToRadians(AngleVariation));
                }
                else if (VisualizerInfo.uplevel < 0 && VisualizerInfo.upangle > -VLimit)
                {
                    VisualizerInfo.upangle -= AngleVariation;
                    rotup = Matrix.CreateRotationX(MathHelper.ToRadians(-AngleVariation));
                }

                if (VisualizerInfo.LRlevel > 0 && VisualizerInfo.lrangle < HLimit)
                {
                    VisualizerInfo.lrangle += AngleVariation;
                    rotLR = Matrix.CreateRotationY(MathHelper.ToRadians(AngleVariation));
                }
                else if (VisualizerInfo.LRlevel < 0 && VisualizerInfo.lrangle > -HLimit)
                {
                    VisualizerInfo.lrangle -= AngleVariation;
                    rotLR = Matrix.CreateRotationY(MathHelper.ToRadians(-AngleVariation));
                }

                // XNA multiplies row vectors on the left, so the X-axis pitch is applied before
                // the Y-axis yaw.
                BoneRotList[behindIndex] = rotup * rotLR;
            }

            //僕が検索できる範囲だとEaseOutでは[局所的に徐々に]マッピング出来ないようで
            //なのでちょっと理論立てて動いてはいるけど実装的には泥臭いやつです

            float tmp = 1;
            // Blends older rotations back toward Identity by linear matrix interpolation. The bone
            // 120 behind gets weight 1 on Identity and is fully reset, each nearer bone gets 0.01
            // less, and the bone 70 behind gets about half. After about 100 steps the loop stops,
            // leaving the nearest 20 or so bones untouched. Indices below 0 are skipped but still
            // use up a step, and because this runs every frame the pull compounds.
            for (int i = behindIndex - 120; i < behindIndex; i++)
            {
                if (i >= 0)
                {
                    BoneRotList[i] = (BoneRotList[i] * (1-tmp)) + (Matrix.Identity*tmp);
                }
                tmp -= 0.01f;
                if (tmp <= 0)
                {
                    break;
                }
            }

            // Rebuilds from calcboneoffset up to but not including behindIndex; each bone reads
            // BoneCalcList[i-1], so entries below calcboneoffset must already hold valid results.
            for (int i = calcboneoffset; i < behindIndex; i++)
            {
                Matrix twistMat = Matrix.Identity;
                if (i >= 1)
                {
                    twistMat = BoneCalcList[i-1];
                }
                // Rotation first, then the link offset, then everything the earlier bones did, so
                // a bend at one bone carries all later bones with it.
                BoneCalcList[i] = BoneRotList[i] * BoneInfoList[i].OffsetMatrix * twistMat;
                // With all rotations Identity, BoneCalcList[i] is a translation by i*ringInterval
                // and this product is Identity, so an unbent field leaves vertices where they are.
                BoneMatrixList[i] = BoneInfoList[i].PositonMatrix * BoneCalcList[i];

                BoneVertex[i] = new VERTEXBUFFER1(BoneMatrixList[i]);
            }
            // The next frame starts at the camera's bone; bones behind it keep their last
            // matrices.
            calcboneoffset = cameraIndex;

            base.Update(parent, gametime);


        }

        private struct BoneInfo
        {
            public Matrix PositonMatrix;
            public Matrix OffsetMatrix;
        }

    }

}
