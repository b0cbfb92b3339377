/*
 * Plain data holder for one texture cut-out: source rectangle, per-vertex angle pairs, position,
 * motion, scale and rotation, plus enable and requested-enable flags.
 */
using System;
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// 文字・テクスチャ情報
    ///     サンプルテクスチャ配置情報を保持
    /// </summary>
    public class SampleTextureInfo
    {
        #region 情報メンバ

        // 切り取り座標
        public Rectangle Rect;

        // 頂点X・Y角度
        public Vector2[] Starts;

        // 今回有効フラグ
        public bool Enable;
        // リクエスト有効フラグ
        public bool EnableTrg;

        // 座標
        public Vector3 Position;
        // 移動量
        public Vector3 Move;
        // 拡縮
        public float Scale;

        // 文字列使用フラグ
        public bool String;

        // 回転
        public float Rotate;
        // 自転
        public float AddRotate;

        #endregion

        /// <summary>
        /// Keeps the starts array by reference; both flags start false, Scale at 1, other fields at
        /// defaults.
        /// </summary>
        public SampleTextureInfo( Rectangle rect, Vector2[] starts, bool str )
        {
            this.Rect = rect;
            this.Starts = starts;

            this.Enable = false;
            this.EnableTrg = false;

            this.Scale = 1.0f;

            this.String = str;
        }
    }
}
