/*
 * Holds one player's cursor state: the owning player and their info, what the cursor is holding,
 * whether its button is down, whether it may be used, its last position, a gauge angle, and its
 * stick and range objects.
 */
using System;
using Microsoft.Xna.Framework;
using Hound;
using Microsoft.Xna.Framework.Input;
using Hound.Graphics.SceneGraph;

namespace Abi_2.Stage
{
    public class CursorInfo
    {
        public GamePlayerInfo Playerinfo;//プレイヤー情報
        public PlayerIndex Player;
        /// <summary>
        /// Starts at -1, which lies outside any valid list index.
        /// </summary>
        public int sepindex = -1;//つかんでいるSEPのインデックス
        public bool isPush;//ボタンが押されているか
        public bool isEnable;//カーソルが使用可能か
        public Vector2 Position = new Vector2(0, 0);//前回の座標
        public SEP CatchSEP;//掴んでいるセプのデータ
        public float Angle;//ゲージの回転量
        public CursorStick Stick;
        public CursorRange Range;
    }
}
