/*
 * Holds one animated particle and the instanced renderer that draws many of them. DrawObject picks
 * a per-type behaviour from a static handler table. Start calls the handler once with a zero delta
 * so it can set up direction, scale, alpha and lifetime. Each Update call then advances time,
 * walks the animation keys, ends the Alive state after AliveTime, runs the handler again, moves
 * the object and turns the current key's pixel rectangle into Uv0 and Uv1. Initialize clears the
 * counters and sets State to Appear, so it comes before Start, and animeKeys must hold at least
 * one key before Update. DrawObjectVertex fixes the per-instance vertex layout, and
 * DrawObjectInstanceManager builds the quad index buffer and feeds matrices and billboard axes to
 * the shader before drawing.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2.Effects;

namespace Abi_2.Visualizer.Butterfly.Objects
{
    //------------------------------------------------------------------------
    //! @class アニメーションキー情報
    //------------------------------------------------------------------------
    class AnimeKey
    {
        /// <summary>
        /// Animation-clock time at which this key is reached; Update scans keys in list order, so
        /// frames should rise along the list.
        /// </summary>
        public float Frame = 0.0f;
        /// <summary>
        /// Source rectangle in texture pixels; Update divides it by 2048 to get UVs.
        /// </summary>
        public Rectangle UvRect = Rectangle.Empty;
        /// <summary>
        /// Only read on the last key: when the clock reaches it, the clock wraps back to the first
        /// key.
        /// </summary>
        public bool Loop = false;
    }

    //------------------------------------------------------------------------
    //! @class インスタンス用頂点情報
    //------------------------------------------------------------------------
    public struct DrawObjectVertex
    {
        /// <summary>
        /// Marshal.SizeOf of the sequential fields below: 3+2+2+1+2+1+1+2 = 14 floats = 56 bytes,
        /// passed to the base manager as the vertex stride.
        /// </summary>
        public static int SizeInBytes { get { return Marshal.SizeOf( typeof(DrawObjectVertex) ); } }

        public Vector3 Position;
        public Vector2 Uv0;
        public Vector2 Uv1;
        public float Layer;
        public Vector2 Size;
        public float RotRadian;
        public float Alpha;
        public Vector2 Scale;

        /// <summary>
        /// Fields are packed into elements whose offsets follow the field order: Position at 0, Uv0
        /// and Uv1 as one Vector4 at 12, Layer and Size as one Vector3 at 28, RotRadian and Alpha
        /// at 40, Scale at 48; reordering or retyping a field shifts these offsets.
        /// </summary>
        public static VertexElement[] VertexElements =
        {
            new VertexElement( 0,   0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement( 0,  12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement( 0,  28, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement( 0,  40, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement( 0,  48, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3),
        };
    }

    //------------------------------------------------------------------------
    //! @class 描画オブジェクト管理
    //------------------------------------------------------------------------
    class DrawObject : IDisposable
    {
        /// <summary>
        /// Per-type behaviour handler taking the object and the delta; a delta of zero selects the
        /// handler's first-time setup branch.
        /// </summary>
        private delegate void Execute( DrawObject p, float d );

        /// <summary>
        /// Phases of the idle squash cycle used by ExecuteFlowerBase while Alive.
        /// </summary>
        protected enum Idoling
        {
            None = 0,

            Idol0,

            Max,
        }

        /// <summary>
        /// Control points shared by all instances and filled by the first constructor; W drives the
        /// X scale and H the Y scale of the flower grow-in.
        /// </summary>
        static Vector2[] FlowerBezierH = null;
        static Vector2[] FlowerBezierW = null;

        /// <summary>
        /// Step used by ExecuteFlowerBase along the direction toward (DepthPosX, DepthPosY,
        /// DepthPosZ); the negative sign moves the object away from that point.
        /// </summary>
        const float DepthMoveSpeed = -0.05f;
        const float DepthPosX = 0;
        const float DepthPosY = 0;
        const float DepthPosZ = -500;

        /// <summary>
        /// Alpha the flower base reaches at the end of its appear fade.
        /// </summary>
        const float FlowerAlpha = 0.2f;

        /// <summary>
        /// Indexed by (int)AnimeType, so each slot's position selects the handler for that type
        /// value; six consecutive slots share ExecuteFlowerBase.
        /// </summary>
        static Execute[] executes =
        {
            ExecuteRipple,
            ExecuteCircle,
            ExecuteFlower,

            ExecuteFlowerBase,
            ExecuteFlowerBase,
            ExecuteFlowerBase,
            ExecuteFlowerBase,
            ExecuteFlowerBase,
            ExecuteFlowerBase,

            ExecuteDotCircle,
            ExecuteKeseran,
            ExecuteSpark,
            ExecuteStar,
        };

        /// <summary>
        /// time sums raw delta since Initialize and drives AliveTime; animeTime is the animation
        /// clock scaled by AnimeSpeed and can wrap; animeKeyIdx is the last key the clock has
        /// passed.
        /// </summary>
        float time = 0.0f;
        float animeTime = 0.0f;
        int animeKeyIdx = 0;

        // 他Fxからの参照用

        public ANIMETYPE AnimeType = ANIMETYPE.Ripple;

        public float Alpha;                     //!< 透過率
        public float AliveTime = 0.0f;          //!< 生存時間

        public float AnimeSpeed;                //!< アニメーション速度

        public Vector3 Move = Vector3.Zero;     //!< 移動量

        public Vector3 PosOfs = Vector3.Zero;   //!< 座標オフセット

        /// <summary>
        /// Update returns this; handlers clear it to end the object, while State only steers fades
        /// and growth.
        /// </summary>
        public bool Alilve = false;             //!< 生存真偽値
        
        /// <summary>
        /// Handlers move State forward; Update itself only turns Alive into Dead once AliveTime is
        /// exceeded.
        /// </summary>
        public STATE State = STATE.Dead;        //!< 状態

        protected Random Rand { get; set; }
        public IList<AnimeKey> animeKeys { private get; set; }

        public Vector3 Position { get; set; }
        public Vector2 Size { get; set; }
        public int Layer { get; set; }
        public Vector2 Uv0 { get; private set; }
        public Vector2 Uv1 { get; private set; }
        public float Frame { get; private set; }

        public float RotationSpeed { get; set; }
        public float RotationRadian { get; set; }

        public Vector2 Scale { get; set; }

        public bool RevH { get; set; }

        /// <summary>
        /// Countdown for the idle cycle in ExecuteFlowerBase.
        /// </summary>
        protected float Timer { get; set; }

        protected Idoling Idol { get; set; }

        /// <summary>
        /// Keeps the given Random for all handlers to draw from; per-object state is reset by
        /// Initialize, not here.
        /// </summary>
        public DrawObject( Random rand )
        {
            this.Rand = rand;

            // Filled only when still null, so later instances reuse the same static arrays.
            if( FlowerBezierH == null )
            {
                FlowerBezierH = new Vector2[4]
                {
                    new Vector2( 0, 0 ),
                    new Vector2( 0.5f, 0.5f ),
                    new Vector2( 0.75f, 1.5f ),
                    new Vector2( 1, 1 ),
                };
            }
            if( FlowerBezierW == null )
            {
                FlowerBezierW = new Vector2[4]
                {
                    new Vector2( 0, 0 ),
                    new Vector2( 0.25f, 1 ),
                    new Vector2( 0.5f, 1.5f ),
                    new Vector2( 1, 1 ),
                };
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Frame sums raw delta from here on and is what handlers test for appear timing.
            this.Frame = 0.0f;
            this.RotationSpeed = 0.0f;
            this.RotationRadian = 0.0f;

            this.Scale = new Vector2( 1.0f );

            this.Alpha = 1.0f;

            // Every handler's Appear branch starts from here; Alilve stays false until Start.
            this.State = STATE.Appear;

            this.Alilve = false;

            // Default clock rate; some handlers override it in their setup branch.
            this.AnimeSpeed = 1.0f;

            this.AliveTime = 0.0f;

            this.Move = Vector3.Zero;

            this.time = 0;
            this.animeTime = 0;
            this.animeKeyIdx = 0;

            this.RevH = false;

            this.Idol = Idoling.None;
        }

        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// スタート
        /// </summary>
        public void Start()
        {
            // Zero delta runs the setup branch, which sets the type's random direction, lifetime,
            // scale or alpha.
            executes[(int)AnimeType]( this, 0 );

            Alilve = true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="d">delta時間.</param>
        /// <returns>生存真偽値.</returns>
        public bool Update( float d )
        {
            // Objects not alive are skipped and report false.
            if( !Alilve ) return false;

            time += d;

            // Both start at the last reached key; with a single key neither the clock nor the
            // index moves.
            AnimeKey prevKey = animeKeys[animeKeyIdx];
            AnimeKey curKey = animeKeys[animeKeyIdx];

            if( animeKeys.Count > 1 )
            {
                // The clock advances by delta times AnimeSpeed, so speed 0 freezes the current key
                // and 2 runs twice as fast.
                animeTime += d * AnimeSpeed;
                // Scans forward from the last reached key: each key at or below the clock becomes
                // prevKey, and the first key at or above it stops the scan. E.g. frames 0,100,200
                // and clock 150: keys 0 and 1 are passed, key 2 stops it, so prevKey is key 1 and
                // animeKeyIdx becomes 1.
                for( int i = animeKeyIdx; i < animeKeys.Count; i++ )
                {
                    if( animeTime >= animeKeys[i].Frame )
                    {
                        prevKey = animeKeys[i];
                        animeKeyIdx = i;
                    }
                    if( animeTime <= animeKeys[i].Frame )
                    {
                        curKey = animeKeys[i];
                        break;
                    }
                }
            
                // ループ補正
                if( animeKeyIdx == (animeKeys.Count-1) && prevKey.Loop )
                {
                    // E.g. last key at 200 with Loop and clock 210: the clock becomes 10 and this
                    // tick shows the first key's rectangle.
                    animeTime -= prevKey.Frame;
                    animeKeyIdx = 0;

                    prevKey = animeKeys[animeKeyIdx];
                }
            }

            // 生存時間対応（一度Aliveに遷移後有効）
            if( State == STATE.Alive && AliveTime > 0.0f && time >= AliveTime )
            {
                // time counts from Initialize, not from entering Alive, so time spent in Appear
                // counts toward AliveTime; an AliveTime of 0 turns this off. Dead only starts the
                // handler's fade or end.
                State = STATE.Dead;
            }

            // 実行
            executes[(int)AnimeType]( this, d );

            // Runs after the handler, so handlers see last tick's position and Frame; Move is per
            // unit of delta.
            Position += Move * d;

            Rectangle rect = prevKey.UvRect;
            // Pixel rectangle to UV over 2048 pixels; e.g. X 512, Width 256 gives U from 0.25 to
            // 0.375.
            Uv0 = new Vector2( rect.X / 2048.0f, rect.Y / 2048.0f );
            Uv1 = new Vector2( (rect.X+rect.Width) / 2048.0f, (rect.Y+rect.Height) / 2048.0f );
        
            Frame += d;

            // RotationSpeed is per unit of delta; none of the handlers here set it, so it stays 0
            // after Initialize unless set from outside.
            RotationRadian += RotationSpeed * d;

            // Reflects any clearing the handler did this tick.
            return Alilve;
        }

        /// <summary>
        /// 波紋
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteRipple( DrawObject p, float d )
        {
        }

        /// <summary>
        /// サークル
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteCircle( DrawObject p, float d )
        {
            // Setup: z is a random fraction clamped to at least 0.25, so the XY angle lies between
            // 90 and 360 degrees; e.g. a draw of 0.1 gives angle π/2 and Move (0, 0.005, 0.005).
            // The Z part equals the XY speed, so the object also drifts toward +Z.
            if( d == 0 )
            {
                float z = (float)Math.Max( 0.25, p.Rand.NextDouble() );

                float y = (float)Math.Sin( Math.PI * 2 * z );
                float x = (float)Math.Cos( Math.PI * 2 * z );

                float moveLength = 0.005f;
                p.Move = new Vector3( x, y, 1.0f ) * moveLength;

                p.Scale = new Vector2( 0.0f );

                return;
            }

            if( p.State == STATE.Appear )
            {
                // Grows 0.003 per call, not scaled by delta, so about 334 calls reach full size
                // and switch to Alive.
                p.Scale = new Vector2( MathHelper.Min( 1, p.Scale.X+0.003f ), MathHelper.Min( 1, p.Scale.Y+0.003f ) );
               
                if( p.Scale.X >= 1 && p.Scale.Y >= 1 ) p.State = STATE.Alive;
            }
            
            // Ends the object outright, with no fade, once it drifts past Z 100.
            if( p.Position.Z > 100.0f )
            {
                p.Alilve = false;
            }
        }

        /// <summary>
        /// 花吹雪
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteFlower( DrawObject p, float d )
        {
            if( d == 0 )
            {
                p.Scale = new Vector2( 0.0f );

                p.Alpha = 0.0f;

                p.AliveTime = 10000.0f;   // 赤外線対応→消失対応するまでは10秒生存

                return;
            }
            
            // Scale and alpha each rise 0.001 per delta unit, capped at 1, so both reach 1 after
            // 1000 delta units.
            p.Scale = new Vector2( MathHelper.Min( 1, p.Scale.X+0.001f*d ), MathHelper.Min( 1, p.Scale.Y+0.001f*d ) );

            switch( p.State )
            {
            case STATE.Appear:
                p.Alpha = MathHelper.Min( 1, p.Alpha + 0.001f * d );
                // Exact comparison holds because Min clamps the value to exactly 1.
                if( p.Alpha == 1 )
                {
                    p.State = STATE.Alive;
                }
                break;

            case STATE.Alive:
                break;

            // Entered from Update once AliveTime passes; fades at the appear rate, then ends the
            // object.
            case STATE.Dead:
                p.Alpha = MathHelper.Max( 0, p.Alpha - 0.001f * d );
                if( p.Alpha == 0 )
                {
                    p.Alilve = false;
                }
                break;
            }
        }

        /// <summary>
        /// 花吹雪ベース
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteFlowerBase( DrawObject p, float d )
        {
            // Length of the Appear phase in Frame units.
            const float AppearLife = 500.0f;
            
            if( d == 0 )
            {
                Vector2 scale = new Vector2( 1.0f );
                // Each axis independently has a 1-in-2 chance to start from the curve at t 0 and
                // grow during Appear; an axis left at 1 is never animated there, since Appear only
                // updates axes below 1.
                if( p.Rand.Next( 2 ) == 0 ) scale.X = Bezier.GetBezier( 0.0f, FlowerBezierW, FlowerBezierH.Length ).Y;
                if( p.Rand.Next( 2 ) == 0 ) scale.Y = Bezier.GetBezier( 0.0f, FlowerBezierH, FlowerBezierH.Length ).Y;
                p.Scale = scale;

                p.Alpha = 0.0f;

                p.AliveTime = 20000.0f;   // 赤外線対応→消失対応するまでは20秒生存

                p.RevH = (p.Rand.Next( 2 ) == 0);

                // First idle wait of 1000 to 9999, as Random.Next excludes the upper bound.
                p.Timer = p.Rand.Next( 1000, 10000 );

                return;
            }
            
            switch( p.State )
            {
            case STATE.Appear:
                {
                    float appearLife = AppearLife;
                    // Progress t = min(Frame, 500) / 500; e.g. Frame 250 gives t 0.5 and alpha
                    // 0.1.
                    float frame = Math.Min( appearLife, p.Frame );
                    p.Alpha = MathHelper.Lerp( 0, FlowerAlpha, frame / appearLife );
                    {
                        Vector2 scale = p.Scale;
                        if( scale.X < 1 ) scale.X = Bezier.GetBezier( frame / appearLife, FlowerBezierW, FlowerBezierH.Length ).Y;
                        if( scale.Y < 1 ) scale.Y = Bezier.GetBezier( frame / appearLife, FlowerBezierH, FlowerBezierH.Length ).Y;
                        p.Scale = scale;
                    }

                    if( p.Frame >= appearLife )
                    {
                        p.State = STATE.Alive;
                    }
                }
                break;

            case STATE.Alive:
                // Alternates two phases: a random 1000–9999 wait, then a 250-unit squash, after
                // which scale resets to 1 and a new wait is drawn.
                p.Timer = Math.Max( 0, p.Timer-d);
                if( p.Timer <= 0 )
                {
                    switch( p.Idol )
                    {
                    case Idoling.None:
                        p.Timer = 250.0f;
                        p.Idol = Idoling.Idol0;
                        break;

                    case Idoling.Idol0:
                        p.Timer = p.Rand.Next( 1000, 10000 );
                        p.Idol = Idoling.None;
                        p.Scale = new Vector2( 1.0f );
                        break;
                    }
                }
                switch( p.Idol )
                {
                case Idoling.Idol0:
                    {
                        // Half a sine as Timer runs from 250 down to 0: X scale dips to 0.75 at
                        // Timer 125 and returns to 1, Y stays 1.
                        float rad = 3.1415927f*p.Timer/250.0f;
                        p.Scale = new Vector2( 1.0f - (float)Math.Sin( rad ) * 0.25f, 1.0f );
                    }
                    break;
                }
                break;

            case STATE.Dead:
                // Fades at half the appear rate while growing 0.001 per delta unit; the object
                // ends when alpha reaches 0.
                p.Alpha = MathHelper.Max( 0, p.Alpha - 0.0005f * d );
                p.Scale = new Vector2( MathHelper.Max( 0, p.Scale.X+0.001f*d ), MathHelper.Max( 0, p.Scale.Y+0.001f*d ) );
                if( p.Alpha <= 0 )
                {
                    p.Alilve = false;
                }
                break;
            }

            // 二次元視対応
            {
                // Runs in every state: steps 0.05 per call directly away from (0,0,-500),
                // independent of delta.
                Vector3 v = Vector3.Normalize( new Vector3( DepthPosX, DepthPosY, DepthPosZ ) - p.Position );
                p.Position = p.Position + v*DepthMoveSpeed;
            }
        }

        /// <summary>
        /// 波紋
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteDotCircle( DrawObject p, float d )
        {
            if( d == 0 )
            {
                p.Alpha = 0.0f;
                p.AnimeSpeed = 1.5f;

                // Lifetime of 1750 to 1999 delta units; the animation runs at 1.5 times speed.
                p.AliveTime = 1000 + p.Rand.Next( 750, 1000 );
                return;
            }

            switch( p.State )
            {
            case STATE.Appear:
                // Same fade-in, hold and fade-out rates as ExecuteFlower.
                p.Alpha = MathHelper.Min( 1, p.Alpha + 0.001f * d );
                if( p.Alpha == 1 )
                {
                    p.State = STATE.Alive;
                }
                break;

            case STATE.Alive:
                break;

            case STATE.Dead:
                p.Alpha = MathHelper.Max( 0, p.Alpha - 0.001f * d );
                if( p.Alpha == 0 )
                {
                    p.Alilve = false;
                }
                break;
            }
        }

        /// <summary>
        /// ふわり
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteKeseran( DrawObject p, float d )
        {
            if( d == 0 )
            {
                // Setup: direction is uniform over the full circle and speed is between 0.0025 and
                // 0.0075 per delta unit, with Z speed equal to it. Alpha 0.25 is kept, as the
                // per-tick branch never changes it.
                float z = (float)(p.Rand.NextDouble() * Math.PI * 2);

                float y = (float)Math.Sin( z );
                float x = (float)Math.Cos( z );

                float moveLength = MathHelper.Lerp( 0.0025f, 0.0075f, (float)p.Rand.NextDouble() );
                p.Move = new Vector3( x, y, 1.0f ) * moveLength;

                p.Alpha = 0.25f;

                return;
            }

            // XY平面になるよう回転させる
            Vector3 normal = Vector3.Normalize( p.Move );
            // Swaps X and Y with a sign change, turning the XY part of the direction by 90
            // degrees; Z is kept.
            float normalX = normal.X;
            normal.X = normal.Y;
            normal.Y = -normalX;

            // Sways along that perpendicular with a 2000-unit period and amplitude 0.1; e.g. Frame
            // 500 gives rad π/2 and the full offset. Update does not add PosOfs to Position.
            float rad = (float)(Math.PI * 2) * ((p.Frame % 2000) / 2000);
            p.PosOfs = normal*(float)Math.Sin( rad ) * 0.1f;

            if( p.Position.Z > 100.0f )
            {
                p.Alilve = false;
            }
        }

        /// <summary>
        /// スパーク
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteSpark( DrawObject p, float d )
        { 
            if( d == 0 )
            {
                // X and Y come from two separate random angles, so the XY speed varies with them;
                // the overall scale is 0.0025 to 0.0075.
                float y = (float)Math.Sin( Math.PI*2 * p.Rand.NextDouble() );
                float x = (float)Math.Cos( Math.PI*2 * p.Rand.NextDouble() );

                float moveLength = MathHelper.Lerp( 0.0025f, 0.0075f, (float)p.Rand.NextDouble() );
                p.Move = new Vector3( x, y, 1.0f ) * moveLength;

                p.Alpha = 0.25f;

                return;
            }

            if( p.Position.Z > 100.0f )
            {
                p.Alilve = false;
            }
        }

        /// <summary>
        /// スター
        /// </summary>
        /// <param name="p"></param>
        /// <param name="d"></param>
        private static void ExecuteStar( DrawObject p, float d )
        {
            if( d == 0 )
            {
                // Freezes the animation clock while in Appear.
                p.AnimeSpeed = 0.0f;

                return;
            }
            switch( p.State )
            {
            case STATE.Appear:
                // After 500 Frame units the animation plays at double speed.
                if( p.Frame >= 500 )
                {
                    p.State = STATE.Alive;
                    p.AnimeSpeed = 2.0f;
                }
                break;

            case STATE.Alive:
                // Turns Dead when the last key is reached; with a looping last key Update has
                // already wrapped the index to 0, so this stays false.
                if( p.EndAnime() )
                {
                    p.State = STATE.Dead;
                }
                break;

            case STATE.Dead:
                // Ends the object on the first call after becoming Dead.
                p.Alilve = false;
                break;
            }
		}
		
        //--------------------------------------------------------
        //! アニメーション終了確認
        //!
        //! @return アニメーション終了真偽値
        //--------------------------------------------------------
        public bool EndAnime()
        {
            // Also true at once for a one-key list.
            return (animeKeyIdx == animeKeys.Count-1);
        }
    }

    //------------------------------------------------------------------------
    //! @class ドローオブジェクトインスタンス管理
    //------------------------------------------------------------------------
    class DrawObjectInstanceManager : ParticleManagerBase<DrawObjectVertex>
    {
        /// <summary>
        /// Looked up by name in LoadContent and null until then, so Draw needs LoadContent first.
        /// </summary>
        EffectParameter effPrmWorld = null;
        EffectParameter effPrmView = null;
        EffectParameter effPrmProjection = null;
        EffectParameter effPrmUp = null;
        EffectParameter effPrmRight = null;
        EffectParameter effPrmCamDir = null;
        EffectParameter effPrmMaterial = null;
        EffectParameter effPrmStemColor = null;

        public Matrix World { private get; set; }
        public Matrix View { private get; set; }
        public Matrix Projection { private get; set; }
        /// <summary>
        /// Draw derives the billboard axes from this direction; a vertical direction gives a zero
        /// cross product with the Y axis.
        /// </summary>
        public Vector3 CameraDir;
        public Texture2D Material { private get; set; }
        public Color StemColor { private get; set; }    //!< 茎色

        /// <summary>
        /// Passes the per-instance vertex layout and its 56-byte stride to the base; the remaining
        /// arguments are forwarded as given.
        /// </summary>
        public DrawObjectInstanceManager( Game game, int maxDrawObjectNum )
            : base( game, maxDrawObjectNum, 2, DrawObjectVertex.VertexElements, DrawObjectVertex.SizeInBytes )
        {
    	}

        /// <summary>
        /// Loads the effect through the base and caches the parameter handles; must run before
        /// Draw.
        /// </summary>
        public void LoadContent( ContentManager content )
        {
            // エフェクトを取得

            base.LoadContent( "Visualizer/Butterfly/Fx/DrawObject", content );

            effPrmWorld = Effect.Parameters["World"];
            effPrmView = Effect.Parameters["View"];
            effPrmProjection = Effect.Parameters["Projection"];
            effPrmUp = Effect.Parameters["Up"];
            effPrmRight = Effect.Parameters["Right"];
            effPrmCamDir = Effect.Parameters["CamDir"];
            effPrmMaterial = Effect.Parameters["Material"];
            effPrmStemColor = Effect.Parameters["StemColor"];
        }

        protected override IndexBuffer CreateIndexBuffer( int particleCount )
        {
            // Despite its name this is the index count: six per particle, for the two triangles of
            // a quad. The buffer size in bytes is that times 2 for 16-bit indices.
            int quadrangleNum = particleCount * 6;
        	IndexBuffer indexBuffer = new IndexBuffer( Game.GraphicsDevice, quadrangleNum * 2, BufferUsage.WriteOnly, IndexElementSize.SixteenBits );
       
            ushort[] indices = new ushort[quadrangleNum];
            ushort n = 0;
            // Each quad uses vertices n to n+3, so n steps by 4; as n is 16-bit, vertex numbers
            // wrap past 65535, beyond 16384 particles.
            for( int i = 0; i < quadrangleNum; i+= 6)
            {
                // 四角形に含まれる三角形は2個
                // 第一個目
                indices[i]= n;      // 左上
                indices[i + 1]= (ushort)( n+1 );    // 右上
                indices[i + 2]= (ushort)( n+2 );    // 左下

                // 第二個目
                indices[i + 3]= (ushort)( n+2 );    // 左下
                indices[i + 4]= (ushort)( n+1 );    // 右上
                indices[i + 5]= (ushort)( n+3 );    // 右下
                
                n += 4;
            }
            indexBuffer.SetData<ushort>( indices );

            return indexBuffer;
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        public void Draw( GameTime gameTime, string tech )
        {
            // 座標変換行列作成

            Vector3 a = Vector3.Cross( CameraDir, Vector3.UnitY );
            a.Normalize();
            Vector3 up = Vector3.Cross( a, CameraDir );
            up.Normalize();

            effPrmWorld.SetValue( World );
            effPrmView.SetValue( View );
            effPrmProjection.SetValue( Projection );
            effPrmUp.SetValue( up );
            effPrmRight.SetValue( a );
            effPrmCamDir.SetValue( CameraDir );
            effPrmMaterial.SetValue( Material );

            // Sent as RGB only; the colour's alpha is dropped.
            effPrmStemColor.SetValue( StemColor.ToVector3() );

            // tech must name a technique present in the loaded effect.
            Effect.CurrentTechnique = Effect.Techniques[tech];

            // 実描画
            base.Draw( gameTime );
        }
    }
}
