/*
 * Draws one animated avatar as an XNA drawable component that owns its description, renderer and
 * animation. Both constructors build all three through Create, using a random description when
 * none is given, and then place the renderer with fixed world, view and projection matrices.
 * Update advances the animation only after the description is valid and the renderer reports
 * loaded, passing in a loop flag stored outside the animation. Draw passes the animation's current
 * bone transforms and expression to the renderer. ChangeAnimation swaps in a new preset animation
 * but keeps the renderer and the loop flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;

namespace Abi_2.Utility
{
    /// <summary>
    /// アバター描画機能提供コンポーネント
    /// </summary>
    class AvatarComponent : DrawableGameComponent
    {
        #region Properties

        // アバターの外見情報説明子
        private AvatarDescription avatarDescription;

        /// <summary>
        /// アバター外見情報説明子プロパティ
        /// </summary>
        public AvatarDescription Description { get { return avatarDescription; } }


        // アバターレンダラ
        private AvatarRenderer avatarRenderer;

        /// <summary>
        /// アバターレンダラ機能プロパティ
        /// </summary>
        public AvatarRenderer Renderer { get { return avatarRenderer; } }


        // アバターアニメーション
        private AvatarAnimation avatarAnimation;

        /// <summary>
        /// アバターアニメーション機能プロパティ
        /// </summary>
        public AvatarAnimation Animation { get { return avatarAnimation; } }


        // アニメーションループ・プロパティはアバターアニメーション機能とは別管理
        private bool animationLoop;

        /// <summary>
        /// アニメーションループ属性プロパティ
        /// </summary>
        public bool AnimationLoop
        {
            get
            {
                return animationLoop;
            }
            set
            {
                // Update reads this flag every frame, so a change takes effect on the next Update
                // without recreating the animation.
                animationLoop = value;
            }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// 既定のパラメータでアバターを初期化するコンストラクタ
        /// </summary>
        public AvatarComponent(Game game) : base(game)
        {
            // A null description makes Create generate a random avatar; sample effect on, preset 0
            // and looping match the InitParam(AvatarDescription) defaults.
            Create(null, true, 0, true);

            // 描画の箇所は変更できるように
            SetDefaultMatrix();
        }

        /// <summary>
        /// 指定されたパラメータでアバターを初期化するコンストラクタ
        /// </summary>
        public AvatarComponent(Game game, InitParam param) : base(game)
        {
            // A struct built with new InitParam() has a null avatar, so a random one is made, and
            // effect and animloop are false.
            Create(param.avatar, param.effect, param.anim, param.animloop);

            // 描画の箇所は変更できるように
            SetDefaultMatrix();
        }

        /// <summary>
        /// アバター生成処理
        /// </summary>
        private void Create(AvatarDescription avatar, bool effect, AvatarAnimationPreset anim, bool animloop)
        {
            // アバター外見情報が指定されていなかったらランダムで作る
            avatarDescription = (avatar != null) ? avatar : AvatarDescription.CreateRandom();

            // アバターレンダラとアニメーションを作る
            avatarRenderer = new AvatarRenderer(avatarDescription, effect);
            // The animation is built apart from the renderer, so ChangeAnimation can replace it
            // without touching the renderer.
            avatarAnimation = new AvatarAnimation(anim);

            // Looping is kept here rather than on AvatarAnimation because it is passed into each
            // AvatarAnimation.Update call.
            animationLoop = animloop;
        }
        #endregion

        #region Updating and Drawing
        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // 試すまでアバターの外見情報が有効かどうかはわからない
            if (!avatarDescription.IsValid)
                return;

            // アバターのアニメーションのみ更新、レンダラはデータ描画要求待ち
            if (avatarRenderer.IsLoaded)
                avatarAnimation.Update(gameTime.ElapsedGameTime, animationLoop);

            // The early return above also skips base.Update while the description is invalid.
            base.Update(gameTime);
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // 試すまでアバターの外見情報が有効かどうかわらない
            if (!avatarDescription.IsValid)
                return;

            // アバターのレンダラだけが描画処理！
            avatarRenderer.Draw((IList<Matrix>)avatarAnimation.BoneTransforms, avatarAnimation.Expression);
            // Unlike Update, Draw does not wait for IsLoaded before calling the renderer.
            base.Draw(gameTime);
        }
        #endregion

        #region Utilities

        /// <summary>
        /// 既定の座標行列を適用する関数
        /// </summary>
        public virtual void SetDefaultMatrix()
        {
            // Turns the model half a turn about the Y axis.
            avatarRenderer.World = Matrix.CreateRotationY(MathHelper.ToRadians(180));
            // A 45 degree field of view with a 16:9 aspect ratio (1.7777778), and clip planes at
            // 0.01 and 200 units.
            avatarRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 1.7777778F, 0.01f, 200);
            // The camera stands 3 units out on +Z at height 1 and looks level at the point (0, 1,
            // 0).
            avatarRenderer.View = Matrix.CreateLookAt(new Vector3(0f, 1, 3), new Vector3(0, 1, 0), Vector3.Up);
            
        }

        /// <summary>
        /// 指定したアニメーションを適用する関数
        /// </summary>
        public virtual void ChangeAnimation(AvatarAnimationPreset anim)
        {
            // もしまだ解放されていないアニメーションだった場合は解放する
            if (!avatarAnimation.IsDisposed)
                avatarAnimation.Dispose();

            // 新しいアニメーションを作成
            avatarAnimation = new AvatarAnimation(anim);
        }
        #endregion

        /// <summary>
        /// コンポーネント初期化で使うパラメータ類
        /// </summary>
        public struct InitParam
        {
            // 初期説明子
            public AvatarDescription avatar;

            // サンプル効果を有効にするかどうか
            public bool effect;

            // 再生するアニメーション
            public AvatarAnimationPreset anim;

            // アニメーションをループ再生するかどうか
            public bool animloop;

            // デフォルト初期化子
            public InitParam(AvatarDescription av)
            {
                avatar = av;
                effect = true;
                // Zero is the first value of the preset enum.
                anim = 0;
                animloop = true;
            }
        }
    }
}
