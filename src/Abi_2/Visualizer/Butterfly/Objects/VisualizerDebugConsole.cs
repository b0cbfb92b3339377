/*
 * Debug console for the butterfly visualizer that turns typed commands into edits of float fields
 * on a ButterflyVisualizerParam. Default and ring modes share one callback. The callback
 * unregisters every command, re-adds "dm" and then adds the current mode's commands. Each handler
 * passes its usage text and a ref to one field to the base class float parser, so the field is
 * changed in place.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Hound.Utility;
using Abi_2_Library.Visualizer;
using Microsoft.Xna.Framework.Graphics;

using Hound.Debug;

namespace Abi_2.Visualizer.Butterfly.Objects
{
	class VisualizerDebugConsole : VisualizerDebugConsoleBase
	{
		ButterflyVisualizerParam	visualizerParam;
		public ButterflyVisualizerParam VisualizerParam
		{
			get{ return visualizerParam; }
			set{ visualizerParam=value; }
		}

		public VisualizerDebugConsole
		(
			Game						game,
			ButterflyVisualizerParam	visualizerParam
		)
		: base(game,(int)DEBUGMODE.DEBUGMODE_DEF)
		{
			this.visualizerParam=visualizerParam;

			AddDebugMode((int)DEBUGMODE.DEBUGMODE_DEF,
						 "Default" ,"def" ,new DebugModeFunc( SetRegisterCommands ) );

			// Both modes use the same callback, which reads DebugMode to choose what to register.
			AddDebugMode((int)DEBUGMODE.DEBUGMODE_RING,
						 "Ring" ,"ring" ,new DebugModeFunc( SetRegisterCommands ) );


			SetRegisterCommands();
		}

		// 登録するコマンドの設定.
		void SetRegisterCommands()
		{
			DEBUGMODE	dm=(DEBUGMODE)DebugMode;
			// Returning before UnregisterCommandAll keeps the existing commands when the mode
			// value is out of range.
			if( dm>=DEBUGMODE.DEBUGMODE_MAX )
			{	return;
			}
			UnregisterCommandAll();

			RegisterCommand("dm", "Debug mode", CommandExecute_DebugMode);

			switch( dm )
			{
			case DEBUGMODE.DEBUGMODE_DEF:
				RegisterCommand("scrred", "Scroll reduction" ,CommandExecute_ScrollReduction);
				break;

			case DEBUGMODE.DEBUGMODE_RING:
				RegisterCommand("radw", "Ring width radius" ,CommandExecute_RadiusW);
				RegisterCommand("radh", "Ring height radius" ,CommandExecute_RadiusH);
				break;
			}
		}

		void CommandExecute_ScrollReduction( Hound.Debug.IDebugCommandHost host, string command ,IList<string> arguments)
		{
			string[]	usages={
						"scrred [red]",
						"Options:",
						"        red(floar)   Scroll reduction.",
			};

			CommandExecute_ToFloat( host, command, arguments ,	"scrred", usages ,
								ref visualizerParam.ScrollReduction );
		}

		void CommandExecute_RadiusW( Hound.Debug.IDebugCommandHost host, string command ,IList<string> arguments)
		{
			string[]	usages={
						"radw [radius]",
						"Options:",
						"        radius(floar)   Ring width radius.",
			};
			
			CommandExecute_ToFloat( host, command, arguments ,	"radw", usages ,
									ref visualizerParam.RingParam.RadiusW );
		}

		void CommandExecute_RadiusH( Hound.Debug.IDebugCommandHost host, string command ,IList<string> arguments)
		{
			string[]	usages={
						"radh [radius]",
						"Options:",
						"        radius(floar)   Ring hight radius.",
			};
			
			CommandExecute_ToFloat( host, command, arguments ,	"radh", usages ,
									ref visualizerParam.RingParam.RadiusH );
		}

		/// <summary>
		/// DEBUGMODE_MAX is the mode count and serves only as the guard bound.
		/// </summary>
		private enum DEBUGMODE
		{
			DEBUGMODE_DEF,
			DEBUGMODE_RING,
			DEBUGMODE_MAX,
		}
	}
}
