/*
 * Draws the stage select's stack of coloured bars, one per stage, plus a profile window that rises
 * from the topmost bar with the selected stage's profile text and optional QR code. Update runs
 * one state machine. ChangeProfile shrinks the window (Small) to Hide, where the bars rotate one
 * step toward songIdx. OpenWindow grows it (Big) to Visible, where overflowing text waits,
 * scrolls, waits and fades in a loop. DrawCanvas renders the window contents off-screen for Draw,
 * which draws the bars and then the cropped canvas; DrawWindowBar sets wndBasePos for DrawWindow.
 * SetProfile supplies the line count before OpenWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Hound.Text;
using Hound.Graphics;
using Hound.Audio;
using Abi_2_Library.Menu;
using Abi_2.PlayGame;
using static Abi_2.Stage.Visualizer;
using Abi_2_Library.Utility;
using Abi_2_Library.Graphics;

namespace Abi_2.StageSelect.Objects
{
    /// <summary>
    /// バーに重ねて表示するウィンドウ
    /// </summary>
    class ProfileWindow : DrawableGameComponent
    {
        /// <summary>
        /// Max is the starting value and no Update case handles it, so nothing animates until
        /// ChangeProfile or OpenWindow is called.
        /// </summary>
        public enum State {
            Visible,
            Hide,
            Small,//ウィンドウのScaleを小さくする
            Big,//ウィンドウのScaleを大きくする
            Max,
        }
        /// <summary>
        /// Visible-state text cycle: Wait0 (timer 1000), Scroll, Wait1 (2000), FadeOut (250), then
        /// back to Wait0; None when the text fits.
        /// </summary>
        private enum ScrollState {
            None,
            Wait0,
            Scroll,
            Wait1,
            FadeOut,
        }

        private ContentManager content;
        private AudioManager audioManager;
        private GameInfoService gameInfo;
        private StageSelectParameters parameters;
        private GraphicsDevice graphicsDevice;
        private SpriteFontEx font;
        private SpriteBatch spriteBatch;
        private RenderSurface canvas;
        private Texture2D imageTex;
        private Texture2D blankTex;
        private StageInfo stageInfo;
        private float profileScroll;
        /// <summary>
        /// Text tint. OpenWindow sets it to white and FadeOut lowers its alpha, which the QR code
        /// also uses.
        /// </summary>
        private Color profileColor;
        /// <summary>
        /// Set by SetProfile; multiplied by lineH it gives the text height that decides scrolling.
        /// </summary>
        private int profileLineNum;
        private Timer timer;

        private int oldSongIdx; // 直前選択していたプロフィールの添字
        private int songIdx;// 今表示しているプロフィールの添字
        /// <summary>
        /// Kept within [-1, 1] and 0 at rest.
        /// </summary>
        private float frame;// 回転アニメーションに使用するフレーム
        private int topSong;// 回転アニメーションに使用する一番上に表示するプロフィールの添字
        private float scrollValue;// スクロールアニメーションに使用する加算値
        // スクロールバー位置のテーブル
        private int[] barPosYTbl;
        /// <summary>
        /// Indexed like StageInfos; entries without a QR code name stay null.
        /// </summary>
        private Texture2D[] qrCode; // QRコード
        /// <summary>
        /// Window height factor: 0.17 is both the shrunk size and the starting value, and 1 is full
        /// height.
        /// </summary>
        private float scale = 0.17f;
        private State state = State.Max;
        private ScrollState scrollState = ScrollState.Wait0;
        /// <summary>
        /// Line height in pixels, used for scroll length and QR placement.
        /// </summary>
        private float lineH = 26.2f;
        /// <summary>
        /// Top-left of the topmost bar; each DrawWindowBar recomputes it and DrawWindow reads it.
        /// </summary>
        private Vector2 wndBasePos;

        public bool UpdateEnable { get; set; }
        public List<StageInfo> StageInfos { get; set; }

        public ProfileWindow(Game game, List<StageInfo> stageInfos)
            : base(game)
        {
            this.graphicsDevice = game.GraphicsDevice;
            
            this.UpdateEnable = true;
            this.StageInfos = stageInfos;
        }

        #region Load/Unload系
        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services, Game.Content.RootDirectory);

            // Both this and GameInfoService must be registered before this component loads; a
            // missing one throws.
            audioManager = Game.Services.GetService(typeof(AudioManager)) as AudioManager;
            if (audioManager == null) {
                throw new Exception("オーディオマネージャが取得できませんでした。");
            }

            // ゲームインフォメーションの呼び出し
            gameInfo = Game.Services.GetService(typeof(GameInfoService)) as GameInfoService;
            if (gameInfo == null) {
                throw new Exception("ゲームの進行管理が取得できませんでした。");
            }

            // All three indices start at the session's current stage, so the first draw shows it
            // at the top without rotation.
            topSong = gameInfo.StageNo;
            oldSongIdx = gameInfo.StageNo;
            songIdx = gameInfo.StageNo;

            this.parameters = content.Load<StageSelectParameters>("StageSelect/Param/Parameters");
            this.font = content.Load<SpriteFontEx>("msuigothic");
            this.spriteBatch = new SpriteBatch(this.graphicsDevice);
            canvas = new RenderSurface(graphicsDevice, parameters.ProfileWindowSrc.Width, parameters.ProfileWindowSrc.Height);

            this.imageTex = content.Load<Texture2D>("StageSelect/Texture/select");
            this.blankTex = content.Load<Texture2D>("blank");

            this.timer = new Timer();

            // Count + 3 rows: at rest bar i spans rows i+1 to i+2, and it reaches row i+3 while
            // moving, so the last bar needs row Count+2.
            barPosYTbl = new int[StageInfos.Count + 1 + 2];
            // Row 0 lies 6 pixels below the bottom edge of the window's destination.
            barPosYTbl[0] = (int)(parameters.ProfileWindowDst.Y + parameters.ProfileWindowSrc.Height + 6);
            for (int i = 1; i < barPosYTbl.Length; i++) {
                // Gaps shrink from about 4 to 1 pixel down the stack, truncated to int. Example
                // for Count 10: 13 rows with t = i/12; the first gap is Lerp 3.75, truncated to 3,
                // and the last is 1.
                barPosYTbl[i] = barPosYTbl[i - 1] + (int)MathHelper.Lerp(4f, 1f, i/(float)(barPosYTbl.Length-1));
            }

            this.qrCode = new Texture2D[StageInfos.Count];
            for (int i = 0; i < StageInfos.Count; i++) {
                if (!string.IsNullOrEmpty(StageInfos[i].StageData.QRCode)) {
                    qrCode[i] = content.Load<Texture2D>("StageSelect/Texture/" + StageInfos[i].StageData.QRCode);
                }
            }

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // Each resource is nulled after disposal, so a repeated unload skips it.
            if (blankTex != null) {
                blankTex.Dispose();
                blankTex = null;
            }

            if (imageTex != null) {
                imageTex.Dispose();
                imageTex = null;
            }

            if (canvas != null) {
                canvas.Dispose();
                canvas = null;
            }

            if (spriteBatch != null) {
                spriteBatch.Dispose();
                spriteBatch = null;
            }

            if (content != null) {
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
        #endregion

        #region Update系
        /// <summary>
        /// メインの更新処理
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // When disabled, all animation and the timer freeze, but the base update still runs.
            if (!this.UpdateEnable) {
                base.Update(gameTime);
                return;
            }

            // ms 単位の経過時間
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            switch (state) {
                // ウィンドウを小さくしていく
                case State.Small:
                    // At 0.02 per ms, shrinking from 1 to 0.17 takes about 42 ms.
                    scale -= 0.02f * elapsedTime;
                    if (scale <= 0.17f) {
                        scale = 0.17f;
                        state = State.Hide;
                        // The shrink has finished, so the rotation direction is chosen now and
                        // Hide animates it.
                        this.SetScrollValue();

                    }
                    break;

                // ウィンドウを大きくしていく
                case State.Big:
                    // At 0.0075 per ms, growing from 0.17 to 1 takes about 111 ms.
                    scale += 0.0075f * elapsedTime;
                    if (scale >= 1f) {
                        scale = 1f;
                        state = State.Visible;
                        // スクロール状態の設定
                        if (profileLineNum * lineH > parameters.PrifileMsgRect.Height){
                            scrollState = ScrollState.Wait0;
                            timer.Reset(0, 1000);
                            timer.Start();

                        }
                        else {
                            scrollState = ScrollState.None;
                        }
                    }
                    break;

                // 見える状態
                case State.Visible:
                    // The timer ticks only while Visible, so waits do not advance during resizing
                    // or rotation.
                    timer.Tick(gameTime);
                    switch (scrollState) {
                        case ScrollState.Wait0:
                            if (timer.CheckTicked()) {
                                scrollState = ScrollState.Scroll;

                            }
                            break;
                        
                        // テキストスクロール
                        case ScrollState.Scroll:
                            float maxScroll = profileLineNum * lineH - parameters.PrifileMsgRect.Height;
                            // One pixel per update, not scaled by elapsed time.
                            profileScroll += 1;
                            // The Min clamp lands exactly on maxScroll, which makes the equality
                            // test below reachable even when maxScroll is fractional.
                            profileScroll = Math.Min(maxScroll, profileScroll);
                            // スクロールし終わったら
                            if (profileScroll == maxScroll) {
                                scrollState = ScrollState.Wait1;
                                timer.Reset(0, 2000);
                                timer.Start();

                            }
                            break;
                        
                        // フェードアウト開始前
                        case ScrollState.Wait1:
                            if (timer.CheckTicked()) {
                                scrollState = ScrollState.FadeOut;
                                timer.Reset(0, 250);
                                timer.Start();

                            }
                            break;

                        // フェードアウト
                        case ScrollState.FadeOut:
                            if (timer.CheckTicked()) {
                                scrollState = ScrollState.Wait0;
                                // Restarts from the top at full opacity; the timer restarts only
                                // while the text still overflows.
                                profileScroll = 0;
                                timer.Clear();
                                if (profileLineNum * lineH > parameters.PrifileMsgRect.Height) {
                                    timer.Reset(0, 1000);
                                    timer.Start();

                                }
                                profileColor.A = 255;
                            }
                            else {
                                profileColor.A = (byte)((timer.EndTime - timer.NowTime) / timer.EndTime * 255);
                            }
                            break;
                    }
                    break;

                // バー押し込み中
                case State.Hide:
                    // スクロールアニメーションをオフならスキップ
                    if (scrollValue != 0) {
                        // At ±0.0085 per ms, frame reaches ±1 in about 118 ms; the clamp makes the
                        // exact ±1 tests reachable.
                        frame = Math.Max(-1, Math.Min(1, frame + scrollValue * elapsedTime));

                        if (frame == -1 || frame == 1) {
                            scrollValue = 0;
                            frame = 0;
                            // Rotation done: the stack is redrawn from songIdx with frame back at
                            // 0.
                            this.topSong = songIdx;
                        }
                    }
                    break;

                default:
                    break;
            }

            base.Update(gameTime);
        }
        #endregion

        #region Draw系
        /// <summary>
        /// プロフィールウィンドウをレンダーターゲットに描画
        /// </summary>
        public void DrawCanvas()
        {
#region プロフィールウィンドウ作成
            // Draw reads this surface's texture, so rendering it before Draw keeps the window
            // current.
            canvas.Begin(true);
            // Cleared to transparent black so only the window's drawn pixels show when it is
            // overlaid.
            graphicsDevice.Clear(ClearOptions.Target, new Color(0, 0, 0, 0), 0, 0);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // 背景
            spriteBatch.Draw(imageTex, Vector2.Zero, parameters.ProfileWindowSrc, parameters.BaseColor[songIdx % parameters.BaseColor.Count]);
            // プロフィールキャプション
            spriteBatch.Draw(imageTex, parameters.ProfileCaptionDst, parameters.ProfileCaptionSrc, Color.White);

            spriteBatch.End();

            // テキストを書く範囲をビューポートを変更して決める
            Viewport backvp = base.GraphicsDevice.Viewport;
            Viewport currentvp = base.GraphicsDevice.Viewport;
            currentvp.X = parameters.PrifileMsgRect.X;
            currentvp.Y = parameters.PrifileMsgRect.Y;
            currentvp.Width = parameters.PrifileMsgRect.Width;
            currentvp.Height = parameters.PrifileMsgRect.Height;
            // Narrowing the viewport to the message rectangle clips the scrolled text to it; the
            // saved viewport is restored afterwards.
            base.GraphicsDevice.Viewport = currentvp;
            
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            
            // テキストをスクロールしながら描画
            SpriteBatchEx.DrawString(spriteBatch, font, StageInfos[songIdx].Profile, new Vector2(0, -profileScroll), profileColor, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            if (qrCode[songIdx] != null) {
                // The QR code is right-aligned with its bottom at the end of the text block
                // (profileLineNum × lineH), so it scrolls and fades with the text.
                float x = parameters.PrifileMsgRect.Width - qrCode[songIdx].Width;
                float y = -profileScroll + profileLineNum*lineH - qrCode[songIdx].Height;
                spriteBatch.Draw(
                    qrCode[songIdx], 
                    new Vector2(x, y), 
                    new Color(255, 255, 255, profileColor.A));
            }

            spriteBatch.End();

            // ビューポートを元に戻す
            base.GraphicsDevice.Viewport = backvp;
#endregion

            canvas.End(true);
        }

        /// <summary>
        /// バーとウィンドウを描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // One batch covers the bars and then the window, so the window draws over the bars.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            DrawWindowBar();

            DrawWindow();

            spriteBatch.End();
        }

        private void DrawWindowBar()
        {
            // Reset so that the smallest prevSy among the bars wins below.
            wndBasePos = new Vector2(float.MaxValue, float.MaxValue);
            for (int i = 0; i < StageInfos.Count; i++) {
                // Bar i shows the stage i steps after topSong, wrapping around.
                int idx = (topSong + i) % StageInfos.Count;

                // スクロールアニメーションやウィンドウが広がるアニメーションを行うため
                int narrow, sx;
                if (frame >= 0) {
                    // Width shrinks from full at the front toward half at the back as (position +
                    // frame) / Count. Example: Count 10, i 5 and frame 0 give t 0.5 and three
                    // quarters of full width.
                    narrow = (int)MathHelper.Lerp(parameters.ProfileWindowSrc.Width, parameters.ProfileWindowSrc.Width / 2, ((i % 10) + (frame < 0 ? 1 + frame : frame)) / StageInfos.Count);
                    sx = (int)MathHelper.Lerp(parameters.ProfileWindowDst.X, parameters.ProfileWindowDst.X + 16.0f, ((i % 10) + (frame < 0 ? 1 + frame : frame)) / StageInfos.Count);
                }
                else {
                    // While rotating upward (frame < 0), the position is taken one step back,
                    // wrapping, plus 1 + frame.
                    narrow = (int)MathHelper.Lerp(parameters.ProfileWindowSrc.Width, parameters.ProfileWindowSrc.Width / 2, (((i - 1 + 10) % StageInfos.Count) + (frame < 0 ? 1 + frame : frame)) / StageInfos.Count);
                    sx = (int)MathHelper.Lerp(parameters.ProfileWindowDst.X, parameters.ProfileWindowDst.X + 16.0f, (((i - 1 + 10) % StageInfos.Count) + (frame < 0 ? 1 + frame : frame)) / StageInfos.Count);
                }
                int backIdx, baseIdx, prevIdx;
                if (Math.Sign(frame) < 0) {
                    backIdx = i+1;
                    baseIdx = i + 2;
                    prevIdx = i + 3;
                    // スクロールアニメーションの終点が上に行く場合の特殊処理
                    if (i == 0 && frame < 0) {
                        narrow = parameters.ProfileWindowSrc.Width / 2;
                        backIdx = StageInfos.Count - 1;
                        baseIdx = StageInfos.Count;
                        prevIdx = StageInfos.Count + 1;
                    }
                }
                else {
                    backIdx = i + 1;
                    baseIdx = i + 2;
                    prevIdx = i + 3;
                    // スクロールアニメーションの終点が下に行く場合の特殊処理
                    if (i == StageInfos.Count - 1 && frame > 0) {
                        narrow = parameters.ProfileWindowSrc.Width;
                        backIdx = 0;
                        baseIdx = 1;
                        prevIdx = 2;
                    }
                }
                
                // Centers each bar on the window's destination. Example: width 400 and narrow 300
                // place it 50 pixels right of ProfileWindowDst.X.
                sx = (int)(((float)parameters.ProfileWindowSrc.Width - (float)narrow) / 2f + parameters.ProfileWindowDst.X);

                // 遠近感を出す半透明処理
                float alpha = (float)narrow / (float)parameters.ProfileWindowSrc.Width * 2f - 1f;

                // At rest the bar runs from row i+1 to row i+2. Positive frame slides both edges
                // up to one row down, and negative frame extrapolates them upward.
                int prevSy = (int)MathHelper.Lerp(barPosYTbl[backIdx], barPosYTbl[baseIdx], frame);
                int nextSy = (int)MathHelper.Lerp(barPosYTbl[baseIdx], barPosYTbl[prevIdx], frame);

                spriteBatch.Draw(
                    blankTex,
#region バー作成
                    new Rectangle(
                        sx, 
                        prevSy,
                        narrow,
                        nextSy - prevSy),
#endregion
                    new Color(
                        parameters.BaseColor[idx % parameters.BaseColor.Count],
                        alpha));

                // 真ん中に引き伸ばすために基準を取得
                if (wndBasePos.Y > prevSy) {
                    wndBasePos = new Vector2(sx, prevSy);
                }
            }
        }
        private void DrawWindow()
        {
            // Window height in pixels. Example: canvas height 300 at scale 0.17 gives 51.
            int maxHeight = (int)(scale * parameters.ProfileWindowSrc.Height);

            // ウィンドウ本体
            spriteBatch.Draw(
                    canvas.GetTexture(),
                    wndBasePos + new Vector2(0, -maxHeight),
                    new Rectangle(0, 0, parameters.ProfileWindowSrc.Width, maxHeight),
                    Color.White,
                    MathHelper.ToRadians(0),
                    Vector2.Zero,
                    1, SpriteEffects.None, 0);

        }
        #endregion

        #region セッター系
        /// <summary>
        /// プロフィールウィンドウのテクスチャを取得
        /// </summary>
        /// <returns></returns>
        public Texture2D GetTexture()
        {
            return canvas.GetTexture();
        }

        public void ChangeProfile(int oldSongIdx, int songIdx) {
            // Only starts the shrink; the rotation direction is chosen when the window reaches
            // Hide.
            state = State.Small;
            this.oldSongIdx = oldSongIdx;
            this.songIdx = songIdx;
        }
        public void RepeatRotate(int oldSongIdx, int songIdx) {
            this.oldSongIdx = oldSongIdx;
            this.songIdx = songIdx;
            // Sets a new direction without changing state. Only Hide advances frame, so this
            // rotates the bars when the window is already hidden.
            this.SetScrollValue();
        }
        /// <summary>
        /// ウィンドウを開くメソッド
        /// </summary>
        public void OpenWindow() {
            state = State.Big;
            profileColor = Color.White;
            profileScroll = 0;
            // parameters is null before LoadContent, so an early call opens the window without the
            // sound.
            if (parameters != null) {
                audioManager.PlaySE("Common", parameters.SE_ProfileOpen);
            }
        }

        public State GetState() {
            return state;
        }
        public void SetProfile(StageInfo stageInfo) {
            this.stageInfo = stageInfo;

            int count = 0;
            profileLineNum = 0;
            do {
                // The search starts at count + 1, so a newline at index 0 is not counted; the
                // result is the other newlines plus one. Example: "ab\ncd" finds 2, then -1,
                // giving 2 lines; an empty string gives 1.
                count = stageInfo.Profile.IndexOf("\n", Math.Min(count + 1, stageInfo.Profile.Length));
                profileLineNum++;
            } while (count >= 0);
        }
        /// <summary>
        /// 回転アニメーションのための+1か-1を決める
        /// </summary>
        public void SetScrollValue() {
            // scrollValue is negative when songIdx is the wrapped next index after oldSongIdx and
            // positive for any other change. Example for Count 10: 9 to 0 gives -0.0085, and 3 to
            // 2 gives +0.0085.
            if ((oldSongIdx + 1) % StageInfos.Count == songIdx) {
                scrollValue = -0.0085f;
            }
            else {
                scrollValue = 0.0085f;
            }
        }
        #endregion
    }
}
