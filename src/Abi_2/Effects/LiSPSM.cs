/*
 * Builds a light-space perspective shadow map. SetAABB stores the eight corners of the shadow
 * casters' box. Each Update stores the camera and light, sets CameraFar to the farthest box corner
 * along the view direction, and runs CalcLightTrans. CalcLightTrans turns the camera's view volume
 * into world-space corners and passes them to CalcLispMatrix, which sets LightView and
 * LightProjection: a light-aligned view, a perspective along that view's Y axis, then a fit to the
 * resulting bounds. GetShadowMapMatrix combines both with a clip-to-texture mapping for sampling
 * GetTexture. Within a frame, call SetAABB before Update and Update before GetShadowMapMatrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Hound.Utility;
using Abi_2_Library.Graphics;

namespace Abi_2.Effects
{
	/// <summary>
	/// ライト空間透視シャドウマップ(LiSPSM)を管理するクラス
	/// </summary>
	class LiSPSM : IDisposable
	{
	    private GraphicsDevice graphicsDevice;
		private RenderSurface backBuffer;
		/// <summary>
		/// Filled by SetAABB. Corner i takes max.X when bit 0 of i is set, max.Z for bit 1 and
		/// max.Y for bit 2, so index 0 is the min corner and 7 the max corner.
		/// </summary>
		private Vector3[] aabb;								// 影を生成するオブジェクトのバウンディングボックスの座標
#region 2013/02/15追加
        private VectorList calcLightTransList;				// LightViewを算出するためのリスト
		private VectorList calcLispMatrixList;				// LispMatrixを算出するためのリスト
		private Vector3[] calcLightTransAabb;				// ライトトランスを算出するのに必要なVector3。CalcLightTransSSMで使う
		private Vector3 camEye;								// カメラの視点
		private Vector3 camAt;								// カメラの注視点
		private Vector3 camUp;								// カメラの上向きのベクトル
		/// <summary>
		/// Normalized in Update; CalcLispMatrix uses it with lightDir to build the light view's up
		/// vector.
		/// </summary>
		private Vector3 camDir;								// カメラの視線方向ベクトル
		/// <summary>
		/// Stored as passed, not normalized; the light view looks from camEye toward camEye +
		/// lightDir.
		/// </summary>
		private Vector3 lightDir;							// ライトの視線ベクトル
#endregion
		public float CameraNear { get; set; }					// カメラのニアクリップ面
		/// <summary>
		/// The constructor does not set it, so it stays 0 until the first Update recomputes it from
		/// the box.
		/// </summary>
		public float CameraFar { get; set; }					// カメラのファークリップ面
		public float LightNear { get; set; }					// 光源のニアクリップ面
		public float LightFar { get; set; }					// 光源のファークリップ面

		/// <summary>
		/// Set by CalcLispMatrix: the look-at from the camera eye along the light, followed by the
		/// Y shift that moves the box's near side to n.
		/// </summary>
		public Matrix LightView { get; private set; }					// fLightView
		/// <summary>
		/// Set by CalcLispMatrix as the Y perspective followed by the fit to [-1,1] in X and Y and
		/// [0,1] in Z.
		/// </summary>
		public Matrix LightProjection { get; private set; }			// fLightProjection

		public float fOffset { get; set; }						// Lispに使うオフセット
		public float fGradient { get; set; }					// 実験用の傾き

		public Vector3[] AABB
		{
			get { return aabb; }
			set { aabb = value; }
		}

		public VectorList CalcLightTransList
		{
			get { return calcLightTransList; }
			set { calcLightTransList = value; }
		}

		public VectorList CalcLispMatrixList
		{
			get { return calcLispMatrixList; }
			set { calcLispMatrixList = value; }
		}

		public Vector3[] CalcLightTransAabb
		{
			get { return calcLightTransAabb; }
			set { calcLightTransAabb = value; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="gp"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
        public LiSPSM(GraphicsDevice gp, int width, int height)
		{
            graphicsDevice = gp;

			fOffset = 0.01f;
			fGradient = 0.01f;
			CameraNear = 1.0f;
			LightNear = 1.0f;
			LightFar = 1000.0f;
			aabb = new Vector3[8];
			calcLightTransList = new VectorList();
			calcLispMatrixList = new VectorList();
			calcLightTransAabb = new Vector3[8];

            // A single-channel float colour format with 24-bit depth and 8-bit stencil; its Width
            // and Height also give the aspect ratio used in CalcLightTrans.
            backBuffer = new RenderSurface(gp, width, height, SurfaceFormat.Single, DepthFormat.Depth24Stencil8);
		}

		public void Dispose()
		{
            // backBuffer is nulled after disposal, so a second Dispose does nothing.
            if (backBuffer != null) {
                backBuffer.Dispose();
                backBuffer = null;
            }
		}

		/// <summary>
		/// LiSPSMの更新処理
		/// 毎フレーム呼んでください。
		/// </summary>
		public void Update( Vector3 camEye, Vector3 camAt, Vector3 camUp, Vector3 lightDir )
		{
			this.camEye = camEye;
			this.camAt = camAt;
			this.camUp = camUp;
			this.lightDir = lightDir;

			// camDir must be refreshed before CalcLightTrans, because CalcLispMatrix builds the
			// light's up vector from it.
			camDir = Vector3.Normalize(camAt - camEye);
			// CameraFar must be set before CalcLightTrans, which uses it as the far plane of the
			// view volume.
			CameraFar = CalcCamFar( aabb, 8, camEye, camAt );
			CalcLightTrans();
		}

		/// <summary>
		/// シャドウマップを描画
		/// </summary>
		public void Begin()
		{
            backBuffer.Begin();
		}

		/// <summary>
		/// レンダリング終了
		/// </summary>
		public void End()
		{
            backBuffer.End();
		}

		/// <summary>
		/// シャドウマップのマトリックスを取得
		/// </summary>
		/// <returns>シャドウマップマトリックス</returns>
		public Matrix GetShadowMapMatrix()
		{
			// Row-vector mapping from clip space to texture space, applied before the divide by w:
			// u = 0.5x + 0.5w and v = -0.5y + 0.5w. After division x = -1 gives u = 0 and y = 1
			// gives v = 0, so the top of clip space is row 0; Z passes through.
			Matrix smToTex = new Matrix( 
				0.5f, 0.0f, 0.0f, 0.0f,
				0.0f, -0.5f, 0.0f, 0.0f,
				0.0f, 0.0f, 1.0f, 0.0f,
				0.5f, 0.5f, 0.0f, 1.0f
				);
			// XNA multiplies row vectors, so points go through LightView first, then
			// LightProjection, then the texture mapping.
			return LightView * LightProjection * smToTex;
		}

        public Texture2D GetTexture()
        {
            return backBuffer.GetTexture();
        }

		/// <summary>
		/// 影を投影するオブジェクトの最大値と最小値をセット
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		public void SetAABB( Vector3 min, Vector3 max )
		{
			aabb[0] = new Vector3( min.X, min.Y, min.Z );
			aabb[1] = new Vector3( max.X, min.Y, min.Z );

			aabb[2] = new Vector3( min.X, min.Y, max.Z );
			aabb[3] = new Vector3( max.X, min.Y, max.Z );

			aabb[4] = new Vector3( min.X, max.Y, min.Z );
			aabb[5] = new Vector3( max.X, max.Y, min.Z );

			aabb[6] = new Vector3( min.X, max.Y, max.Z );
			aabb[7] = new Vector3( max.X, max.Y, max.Z );
		}

		/// <summary>
		/// カメラ Far を求める
		/// </summary>
		/// <param name="boxPoss">バウンディングボックスの8頂点座標</param>
		/// <param name="numPos">頂点数 8固定</param>
		/// <param name="eye">カメラの視点</param>
		/// <param name="at">カメラの注視点</param>
		/// <returns>カメラのファークリップ面</returns>
		private float CalcCamFar( Vector3[] boxPoss, int numPos, Vector3 eye, Vector3 at )
		{
			// 視線ベクトル
			Vector3 view = Vector3.Normalize( at - eye );

			// Starting at 0 means corners behind the eye never lower the result, and a box wholly
			// behind the eye yields 0. Example: eye at the origin looking down +Z with corners at
			// Z = -2 and Z = 40 gives 40.
			float fMax = 0;
			// numPos must not exceed boxPoss.Length; Update passes 8 for the eight-corner aabb.
			for( int i=0; i<numPos; i++ ){
				// 視線ベクトルとboxPoss[i]の内積 
				float work = Vector3.Dot( view, boxPoss[i] - eye );

				// 視線ベクトルとBoxPoss[i]との内積演算を行い、最大点を求める。
				fMax = Math.Max( fMax, work );
			}
			return fMax;
		}

        /// <summary>
        /// 上ベクトルの算出
        /// </summary>
        /// <param name="view">カメラの視線ベクトル</param>
        /// <param name="light">照明の視線ベクトル</param>
        /// <returns></returns>
        public Vector3 CalcUpVector(Vector3 view, Vector3 light)
        {
            Vector3 r, u;

            // r is perpendicular to both directions, so u = light × r lies in their shared plane,
            // perpendicular to light and on the view side. If view and light are parallel, both
            // crosses are zero and Normalize divides by a zero length.
            r = Vector3.Cross(view, light);
            u = Vector3.Cross(light, r);

            return Vector3.Normalize(u);
        }

		/// <summary>
		/// 最小値、最大値に線形にフィットするスケーリング行列を求める。
		/// </summary>
		/// <param name="min">射影空間でのバウンディングボックスの最小値</param>
		/// <param name="max">射影空間でのバウンディングボックスの最大値</param>
		/// <returns>フィットさせるスケールマトリクス</returns>
		public Matrix ScaleMatrixToFit( Vector3 min, Vector3 max )
		{
			// Row-vector form x' = 2x/(max-min) - (max+min)/(max-min) maps X and Y from [min,max]
			// to [-1,1], and Z maps to [0,1]. Example: min.X 2 and max.X 6 give 2·0.5 - 2 = -1 and
			// 6·0.5 - 2 = 1. An axis with max equal to min divides by zero.
			return new Matrix
			{
				M11 = 2.0f / (max.X - min.X), M21 = 0.0f, M31 = 0.0f, M41 = -(max.X + min.X) / (max.X - min.X),
				M12 = 0.0f, M22 = 2.0f / (max.Y - min.Y), M32 = 0.0f, M42 = -(max.Y + min.Y) / (max.Y - min.Y),
				M13 = 0.0f, M23 = 0.0f, M33 = 1.0f / (max.Z - min.Z), M43 = -min.Z / (max.Z - min.Z),
				M14 = 0.0f, M24 = 0.0f, M34 = 0.0f, M44 = 1.0f,
			};
		}


		/// <summary>
		/// 8つのXYZから、指定のフラスタム(任意の形の視錐台)を作る。
		/// </summary>
		/// <param name="vertices">8つ固定</param>
		/// <param name="view">カメラビュー変換行列</param>
		/// <param name="eye">カメラの視点</param>
		/// <param name="near">カメラのニアクリップ面</param>
		/// <param name="far">カメラのファークリップ面</param>
		/// <param name="fov">カメラの視野角</param>
		/// <param name="aspect">カメラのアスペクト比</param>
		/// <param name="scale"></param>
		public void CalcFrustumVertices( Vector3[] vertices, Matrix view, Vector3 eye, float near, float far, float fov, float aspect, float scale )
		{
			// For a view matrix, the first three columns hold the camera's right, up and forward
			// axes in world space.
			Vector3 xa = new Vector3( view.M11, view.M21, view.M31 );
			Vector3 ya = new Vector3( view.M12, view.M22, view.M32 );
			Vector3 za = new Vector3( view.M13, view.M23, view.M33 );
			
			// Half height of each plane's rectangle is tan(fov/2) times its distance; half width
			// is that times aspect.
			float fHNear = (float)Math.Tan( fov * 0.5f ) * near;
			float fWNear = fHNear * aspect;

			float fHFar = (float)Math.Tan( fov * 0.5f ) * far;
			float fWFar = fHFar * aspect;

			// カメラから近距離面，遠距離面の中点へのベクトル
			Vector3 camNearCenter = eye + za * near;
			Vector3 camFarCenter = eye + za * far;

			// 近平面の左下
			vertices[0] = camNearCenter - xa * fWNear - ya * fHNear;
			// 近平面の左上
			vertices[1] = camNearCenter - xa * fWNear + ya * fHNear;
			// 近平面の右上
			vertices[2] = camNearCenter + xa * fWNear + ya * fHNear;
			// 近平面の右下
			vertices[3] = camNearCenter + xa * fWNear - ya * fHNear;

			// 遠平面の左下
			vertices[4] = camFarCenter - xa * fWFar - ya * fHFar;
			// 遠平面の左上
			vertices[5] = camFarCenter - xa * fWFar + ya * fHFar;
			// 遠平面の右上
			vertices[6] = camFarCenter + xa * fWFar + ya * fHFar;
			// 遠平面の右下
			vertices[7] = camFarCenter + xa * fWFar - ya * fHFar;

			// この錐台の中心を求める
			Vector3 center = new Vector3( 0, 0, 0 );

			// Corners are then scaled about their centroid: scale 1 leaves them as built, and 1.2
			// moves each corner 20% farther from the center.
			for(int i = 0; i < 8; i++ ) {
				center += vertices[i];
			}
			center /= 8.0f;

			for( int i = 0; i < 8; i++ )
				vertices[i] = (vertices[i] - center) * scale + center;
		}

		/// <summary>
		/// 視体積の境界面算出
		/// </summary>
		/// <param name="list">8つの頂点を求めるリスト</param>
		/// <param name="view">ビュー行列</param>
		/// <param name="fov">カメラの縦方向視野角</param>
		/// <param name="aspect">アスペクト比</param>
		/// <param name="near">カメラのニアクリップ面位置</param>
		/// <param name="far">カメラのファークリップ面位置</param>
		public void CalcPointsOfViewBolume( VectorList list, Matrix view, float fov, float aspect, float near, float far )
		{
			list.Clear();

			float t = (float)Math.Tan( fov / 2.0f );

			// *ビュー座標系
			float hn = t * near;
			float hf = t * far;

			Vector3	v;
			// Corners are built in view space, where +Z points forward from the eye. Each plane is
			// visited as (+x,+y), (-x,+y), (-x,-y), (+x,-y), flipping one sign per step. Example:
			// fov 30° and near 1 give a half height of tan 15° ≈ 0.268.
			v.X = hn * aspect;		v.Y = hn;			v.Z = near;		list.Add( v );
			v.X = -v.X;				v.Y = v.Y;			v.Z = v.Z;		list.Add( v );
			v.X = v.X;				v.Y = -v.Y;			v.Z = v.Z;		list.Add( v );
			v.X = -v.X;				v.Y = v.Y;			v.Z = v.Z;		list.Add( v );

			v.X = hf * aspect;		v.Y = hf;			v.Z = far;		list.Add( v );
			v.X = -v.X;				v.Y = v.Y;			v.Z = v.Z;		list.Add( v );
			v.X = v.X;				v.Y = -v.Y;			v.Z = v.Z;		list.Add( v );
			v.X = -v.X;				v.Y = v.Y;			v.Z = v.Z;		list.Add( v );

			// *ワールド座標系
			Matrix invView = Matrix.Invert( view );
			// The inverse view takes the view-space corners back to world space.
			list.Transform( invView );
		}


		/// <summary>
		/// LispMatrixを算出
		/// </summary>
		/// <param name="list">LightViewやfLightViewを求めるのに利用するリスト</param>
		public void CalcLispMatrix( VectorList list )
		{
			list.Copy( CalcLispMatrixList );

			Vector3 min, max;
			Vector3 u;	// ライトビューを作るために必要な上向きのベクトル

			u = CalcUpVector( camDir, lightDir );
			// u is perpendicular to lightDir, so the look-at accepts it as up, and the light
			// view's +Y then follows the part of the camera direction across the light.
			LightView = D3DXUtil.MatrixLookAtLH( camEye, camEye + lightDir, u );

			// ライトから見たバウンディングボックスの8つの頂点を求める
			CalcLispMatrixList.Transform( LightView );

			// 光の方向から見たバウンディングボックスを求める
			CalcLispMatrixList.GetAABB( out min, out max );

			// AABB  0~1obj
			float ZNear = max.Y - min.Y;
			// The near plane n sits 10% of the Y extent beyond min.Y when the box lies wholly
			// ahead (min.Y > 0), otherwise at 25% of the extent; f = n + extent.
			float n = min.Y > 0 ? min.Y + ZNear * 0.1f : ZNear * 0.25f;
			float f = n + ZNear;
			// Example: min.Y -5 and max.Y 15 give extent 20, n 5, f 25 and dist -10, so the
			// translation by +10 moves Y from -5..15 to 5..25.
			float dist = min.Y - n;

			// P 行列
			Matrix pmat = Matrix.Identity;
			// With M24 = 1 and M44 = 0 the output w equals y, and y' = f(y - n)/(f - n), so after
			// division y = n maps to 0 and y = f maps to 1.
			pmat.M22 = f / ( f - n );
			pmat.M42 = -f * n / ( f - n );
			pmat.M24 = 1;
			pmat.M44 = 0;

			// ビューにトランスレート、Pを乗算
			Matrix ptrans = Matrix.CreateTranslation( 0, -dist, 0 );
			// The shift is folded into LightView, so LightView followed by LightProjection
			// reproduces translate, then pmat, then fit.
			LightView *= ptrans;
			ptrans = ptrans * pmat;

			// 線形アラインメント
			CalcLispMatrixList.Transform( ptrans );
			// The bounds of the projected corners set the fit, stretching them over the full
			// shadow-map range.
			CalcLispMatrixList.GetAABB( out min, out max );
			LightProjection = ScaleMatrixToFit( min, max );
			// In XNA row order, pmat is applied first, then the fit.
			LightProjection = pmat * LightProjection;
		}


		public void CalcLightTrans()
		{
			// Left-handed look-at, matching the +Z-forward corners built by
			// CalcPointsOfViewBolume.
			Matrix Ctrans = D3DXUtil.MatrixLookAtLH( camEye, camAt, camUp );
			CalcLightTransList.Clear();					// 頂点計算用のリスト初期化

			// ビューボリューム算出
			CalcPointsOfViewBolume( CalcLightTransList, Ctrans, MathHelper.ToRadians(30.0f), (float)backBuffer.Width / (float)backBuffer.Height, CameraNear, CameraFar );

			// LiSP射影行列
			CalcLispMatrix( CalcLightTransList );
		}

	}
}
