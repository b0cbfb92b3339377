/*
 * Holds the mutable state of one controller cursor: its owning player info and index, position,
 * angle, push and enable flags, stick and range, and a caught SEP whose index starts at -1.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Abi_2.Credit
{
	public class CursorInfo
	{
		public GamePlayerInfo Playerinfo = null;
		public PlayerIndex Player;
		public Vector2 Position = Vector2.Zero;
		public bool isPush = false;
		public int sepindex = -1;
		public bool isEnable = false;
		public SEP CatchSEP = null;
		public float Angle = 0;
		public CursorStick Stick;
		public CursorRange Range;
	}
}
