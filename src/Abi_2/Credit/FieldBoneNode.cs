/*
 * Builds a chain of bone matrices spaced along negative Z and bends its far end in response to
 * music visualisation data, packing each bone matrix into three Vector4 columns for BoneVertex.
 * The constructor sizes every array from the stage's field parameters and places the bones. Each
 * Update reads the camera's Z, derives a window of bone indices, picks tilt directions from
 * averaged frequencies and samples, and adds a small rotation step at the window's far bone. It
 * then relaxes older rotations toward identity and re-accumulates the chain from calcboneoffset.
 * Reset makes the next Update recompute from bone 0.
 */
using Abi_2_Library.Media;
using Abi_2_Library.Stage;
using Hound.Graphics.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Abi_2.Credit
{
	public class FieldBoneNode : SceneGraphNode
	{
		const float scaley = 1.5f;
		/// <summary>
		/// VLimit and HLimit bound the accumulated tilt in degrees; AngleVariation is the degrees
		/// added per step.
		/// </summary>
		const float VLimit = 25;
		const float HLimit = 25;
		const float AngleVariation = 2;

		private Stage stage;
		private FieldCreationParameters paramater;
		/// <summary>
		/// BoneCalcList holds each bone's accumulated chain transform, and BoneRotList holds each
		/// bone's own rotation step.
		/// </summary>
		private Matrix[] BoneCalcList;
		private Matrix[] BoneRotList;
		private BoneInfo[] BoneInfoList;
		/// <summary>
		/// The first bone recomputed by the next Update; each Update sets it to the bone under the
		/// camera.
		/// </summary>
		private int calcboneoffset;

		private VERTEXBUFFER1[] bonevertex;
		private Matrix[] bonematrixlist;
		public VERTEXBUFFER1[] BoneVertex { get { return bonevertex; } }
		public Matrix[] BoneMatrixList { get { return bonematrixlist; } }

		private VisualizerParceInfo VisualizerInfo = new VisualizerParceInfo();
		public VisualizationData VisualizationData { get; set; }

		public FieldBoneNode(SceneGraphManager manager, Stage stage)
			: base(manager)
		{
			this.stage = stage;
			this.paramater = stage.StageData.FieldParameters;
			int totalpos = paramater.LineSegment;
			int layerpos = paramater.BoneInterval + 1;

			// Ceiling division: LineSegment 100 with BoneInterval 4 gives 100/5 = 20 bones;
			// LineSegment 101 gives 21.
			int layercount = totalpos / layerpos;
			if (((totalpos % layerpos) >= 1)) layercount++;
			bonevertex = new VERTEXBUFFER1[layercount];
			bonematrixlist = new Matrix[layercount];
			BoneCalcList = new Matrix[layercount];
			BoneRotList = new Matrix[layercount];
			BoneInfoList = new BoneInfo[layercount];

			// All matrices start as identity, and Update treats an identity rotation at the
			// window's far bone as not yet assigned.
			for (int i = 0; i < BoneVertex.Length; i++)
			{
				bonevertex[i] = new VERTEXBUFFER1(Matrix.Identity);
				bonematrixlist[i] = Matrix.Identity;
				BoneCalcList[i] = Matrix.Identity;
				BoneRotList[i] = Matrix.Identity;
			}

			CreateField();
		}

		public void Reset()
		{
			calcboneoffset = 0;
		}

		private void CreateField()
		{
			// Z distance between consecutive bones, e.g. BoneInterval 4 and RingInterval 0.5 give
			// 2.5.
			float interval = (paramater.BoneInterval + 1) * paramater.RingInterval;
			for (int ring = 0; ring < bonevertex.Length; ring++)
			{
				this.BoneInfoList[ring] = new BoneInfo();
				this.BoneInfoList[ring].PositonMatrix = Matrix.CreateTranslation(0, 0, -(ring * interval));

				if (ring >= 1)
				{
					// This difference always equals interval, so every bone after the first is
					// offset one interval from its parent; bone 0 has no offset.
					float passiveoffset = (ring * interval) - ((ring - 1) * interval);
					BoneInfoList[ring].OffsetMatrix = Matrix.CreateTranslation(0, 0, passiveoffset);
				}
				else
				{
					BoneInfoList[ring].OffsetMatrix = Matrix.Identity;
				}
			}
		}

		private void ParceVisualizer()
		{
			if (VisualizationData != null)
			{
				// Averages all frequency values and all sample values into one number each.
				float freq = 0;
				for (int i = 0; i < VisualizationData.Frequencies.Count; i++)
				{
					freq += VisualizationData.Frequencies[i];
				}
				freq = freq / VisualizationData.Frequencies.Count;

				float sample = 0;
				for (int i = 0; i < VisualizationData.Samples.Count; i++)
				{
					sample += VisualizationData.Samples[i];
				}
				sample = sample / VisualizationData.Samples.Count;

				// Once chosen, a direction is held for 120 Updates before the data is read again.
				if (VisualizerInfo.rotlockcount <= 0)
				{
					if (freq >= 0.1f)
					{
						VisualizerInfo.rotlockcount = 120;
						VisualizerInfo.uplevel = 1;
					}
					else if (freq < 0.1f)
					{
						VisualizerInfo.rotlockcount = 120;
						VisualizerInfo.uplevel = -1;
					}

					// A zero average sample leaves LRlevel at its previous value.
					if (sample < 0)
					{
						VisualizerInfo.rotlockcount = 120;
						VisualizerInfo.LRlevel = -1;
					}
					else if (sample > 0)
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

		protected override void Update(Hound.Graphics.SceneGraph.SceneGraphNode parent, GameTime gametime)
		{
			float camerapos = 0;
			if (base.SceneGraphManager.CurrentCamera != null)
			{
				camerapos = base.SceneGraphManager.CurrentCamera.LookAt.Position.Z;
			}
			ParceVisualizer();

			float totalinterval = ((paramater.BoneInterval + 1) * paramater.RingInterval);
			// E.g. totalinterval 2.5 and camera Z 10 give center 4, min (int)(5/2.5) = 2 and max
			// (int)(25/2.5) = 10.
			int center = (int)(camerapos / totalinterval);
			int min = (int)((camerapos - 5) / totalinterval);
			int max = (int)((camerapos + 15) / totalinterval);

			if (min < 0) min = 0;
			// Clamps max to the last bone so it can index the arrays.
			if (max >= BoneRotList.Length) max = BoneRotList.Length - 1;

			// If the tilt is already at its limit, both steps stay identity and the product stays
			// identity, so this bone is tried again next Update.
			if (BoneRotList[max] == Matrix.Identity)
			{
				Matrix matrixverticallylow, matrixhorizontallylow;
				matrixverticallylow = Matrix.Identity;
				matrixhorizontallylow = Matrix.Identity;

				if (VisualizerInfo.uplevel > 0)
				{
					if (VisualizerInfo.upangle < VLimit)
					{
						// upangle tracks the running tilt and stops growing once it is at least
						// 25: 0, 2, …, 24, 26.
						VisualizerInfo.upangle += AngleVariation;
						matrixverticallylow = Matrix.CreateRotationX(MathHelper.ToRadians(AngleVariation));
					}
				}
				else if (VisualizerInfo.uplevel < 0)
				{
					if(VisualizerInfo.upangle > -VLimit)
					{
						VisualizerInfo.upangle -= AngleVariation;
						matrixverticallylow = Matrix.CreateRotationX(MathHelper.ToRadians(-AngleVariation));
					}
				}

				if (VisualizerInfo.LRlevel > 0)
				{
					if (VisualizerInfo.lrangle < HLimit)
					{
						VisualizerInfo.lrangle += AngleVariation;
						matrixhorizontallylow = Matrix.CreateRotationY(MathHelper.ToRadians(AngleVariation));
					}
				}
				else if (VisualizerInfo.LRlevel < 0)
				{
					if (VisualizerInfo.lrangle > -HLimit)
					{
						VisualizerInfo.lrangle -= AngleVariation;
						matrixhorizontallylow = Matrix.CreateRotationY(MathHelper.ToRadians(-AngleVariation));
					}
				}

				BoneRotList[max] = matrixverticallylow * matrixhorizontallylow;
			}

			float rotratio = 1;
			// Blends the rotations of up to 120 bones before max toward identity, with weight 1 at
			// max−120 falling by 0.01 per bone; the loop stops near weight 0, so about the last 20
			// bones before max keep their rotation. Repeating this every Update decays older bends
			// over time.
			for (int i = max - 120; i < max; i++)
			{
				if (i >= 0)
				{
					BoneRotList[i] = BoneRotList[i] * (1f - rotratio);
					BoneRotList[i] += (Matrix.Identity * rotratio);
				}
				rotratio -= 0.01f;
				if (rotratio <= 0) break;
			}

			// Each bone's transform is its own rotation, then its offset, then the parent's
			// accumulated transform. Bones behind calcboneoffset keep their last values, and the
			// loop stops before max.
			for (int i = calcboneoffset; i < max; i++)
			{
				Matrix padding = Matrix.Identity;
				if (i >= 1)
				{
					padding = BoneCalcList[i - 1];
				}
				BoneCalcList[i] = BoneRotList[i] * BoneInfoList[i].OffsetMatrix * padding;

				// Places the bone at its rest position and then applies the accumulated chain.
				bonematrixlist[i] = BoneInfoList[i].PositonMatrix * BoneCalcList[i];
				bonevertex[i] = new VERTEXBUFFER1(bonematrixlist[i]);
			}
			calcboneoffset = center;

			base.Update(parent, gametime);
		}

		public struct VERTEXBUFFER1
		{
			/// <summary>
			/// Stores the matrix's first three columns, (M11, M21, M31, M41) and so on; the fourth
			/// column is dropped.
			/// </summary>
			public VERTEXBUFFER1(Matrix matrix)
			{
				this.Matrix1 = new Vector4();
				this.Matrix1.X = matrix.M11;
				this.Matrix1.Y = matrix.M21;
				this.Matrix1.Z = matrix.M31;
				this.Matrix1.W = matrix.M41;

				this.Matrix2 = new Vector4();
				this.Matrix2.X = matrix.M12;
				this.Matrix2.Y = matrix.M22;
				this.Matrix2.Z = matrix.M32;
				this.Matrix2.W = matrix.M42;

				this.Matrix3 = new Vector4();
				this.Matrix3.X = matrix.M13;
				this.Matrix3.Y = matrix.M23;
				this.Matrix3.Z = matrix.M33;
				this.Matrix3.W = matrix.M43;
			}
			public Vector4 Matrix1;
			public Vector4 Matrix2;
			public Vector4 Matrix3;
		};

		struct BoneInfo
		{
			public Matrix PositonMatrix;
			public Matrix OffsetMatrix;
		};

		struct VisualizerParceInfo
		{
			public int uplevel;
			public int LRlevel;
			public int rotlockcount;
			public float upangle;
			public float lrangle;
		};
	}
}
