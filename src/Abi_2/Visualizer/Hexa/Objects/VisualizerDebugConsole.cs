/*
 * Debug console for the hexa visualizer that lets typed commands change display switches, fog and
 * background values of a HexaVisualizerParam. Two debug modes share one registration callback. It
 * unregisters all commands, re-adds the common "dm" command and adds the commands of the current
 * mode. Boolean and float handlers pass a ref to a parameter field straight to the base class
 * parsers. Colour handlers copy a byte channel into an int, parse into that int and write the
 * result back as a byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Abi_2_Library.Visualizer;
using Hound.Debug;

namespace Abi_2.Visualizer.Hexa.Objects
{
    /// <summary>
    /// ビジュアライザ用のデバッグコンソールです
    /// </summary>
    public class VisualizerDebugConsole : VisualizerDebugConsoleBase
    {
        /// <summary>
        /// デバッグモード
        /// </summary>
        enum DEBUGMODE
        {
            /// <summary>
            /// 通常
            /// </summary>
            DEBUGMODE_DEF,
            /// <summary>
            /// 背景
            /// </summary>
            DEBUGMODE_BG,
            /// <summary>
            /// デバッグモードの数
            /// </summary>
            DEBUGMODE_MAX,
        }

        /// <summary>
        /// ビジュアライザ用パラメータです
        /// </summary>
        private HexaVisualizerParam visualizerParam;


        /// <summary>
        /// VisualizerDebugConsoleクラスのインスタンスを初期化します
        /// </summary>
        /// <param name="game"></param>
        /// <param name="visualizerParam"></param>
        public VisualizerDebugConsole(Game game, HexaVisualizerParam visualizerParam)
            : base(game, 0)
        {
            // パラメータの設定
            this.visualizerParam = visualizerParam;
            
            // デバッグモードの登録
            AddDebugMode((int)DEBUGMODE.DEBUGMODE_DEF, "Default", "def", SetRegisterCommands);
            // Both modes use the same callback, which reads the current DebugMode, so one method
            // serves every mode. The base is built with mode 0, which is DEBUGMODE_DEF, so the
            // default commands are registered first.
            AddDebugMode((int)DEBUGMODE.DEBUGMODE_BG,  "Background", "bg", SetRegisterCommands);

            // デバッグモードに応じたコマンドの登録 (コンストラクタ呼出後に自動で行われない為ここで登録しておく)
            SetRegisterCommands();
        }


        /// <summary>
        /// デバッグモードに応じたコマンドを登録します
        /// </summary>
        private void SetRegisterCommands()
        {
            // DebugMode is an int on the base class. Casting it lets the guard and the switch
            // compare it against the enum values.
            DEBUGMODE mode = (DEBUGMODE)DebugMode;
            // デバッグモードの数を超えていれば、ここで終わる
            if (mode >= DEBUGMODE.DEBUGMODE_MAX)
            {
                // This return comes before the unregister call, so an out-of-range mode leaves
                // whatever commands are registered untouched.
                return;
            }
            // 一旦全部解除する
            UnregisterCommandAll();

            // デバッグモードコマンドは共通
            RegisterCommand("dm",  "Debug mode", CommandExecute_DebugMode);

            // デバッグモード毎のコマンドを登録する
            switch (mode)
            {
                // デフォルト
                case DEBUGMODE.DEBUGMODE_DEF:
                    // Default mode has three on/off display switches, three fog colour channels
                    // and the fog scale. Each name here is also the name passed to its handler's
                    // parser call.
                    RegisterCommand("hex",    "Disp hexagons",     CommandExecute_DispHexagons);
                    RegisterCommand("strct",  "Disp structurals",  CommandExecute_DispStructurals);
                    RegisterCommand("string", "Disp strings",      CommandExecute_DispStrings);
                    RegisterCommand("fogcolr","Fog color red",  CommandExecute_FogColorR);
                    RegisterCommand("fogcolg","Fog color green",  CommandExecute_FogColorG);
                    RegisterCommand("fogcolb","Fog color blue",  CommandExecute_FogColorB);
                    RegisterCommand("fogscl", "Fog scale",   CommandExecute_FogScale);
                    break;
                // 背景
                case DEBUGMODE.DEBUGMODE_BG:
                    // In background mode no default-mode command remains, since everything was
                    // unregistered above.
                    RegisterCommand("depth", "Backgound depth",                CommandExecute_BgDepth); 
                    RegisterCommand("bgcolr", "Backgound color red",         CommandExecute_BgColorR);
                    RegisterCommand("bgcolg", "Backgound color green",      CommandExecute_BgColorG);
                    RegisterCommand("bgcolb", "Backgound color blue",        CommandExecute_BgColorB);
                    break;
            }
        }

        /// <summary>
        /// Hexagonsを表示するかを切り替えるコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_DispHexagons(IDebugCommandHost host, string command, IList<string> arguments)
        {
            // Usage lines handed to the base parser with the command name. The first line shows
            // the syntax.
            string[] Options = { "hex [on/off]",
                                 "Options:",
                                 "        on   Hexagons enable.",
                                 "        off  Hexagons disable.",};

            // The field is passed by ref, so the parser writes the on/off result straight into
            // DispHexagons.
            CommandExecute_ToBool(host, command, arguments, "hex", Options, ref visualizerParam.DispHexagons);
        }

        /// <summary>
        /// Sturcturalを表示するか切り替えるコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_DispStructurals(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "strct [on/off]",
                                 "Options:",
                                 "        on   Structurals enable.",
                                 "        off  Structurals disable.",};
            // Same pattern as the hexagon switch, writing into DispStructurals.
            CommandExecute_ToBool(host, command, arguments, "strct", Options, ref visualizerParam.DispStructurals);
        }

        /// <summary>
        /// Stringを表示するかを切り替えるコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_DispStrings(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "string [on/off]",
                                 "Options:",
                                 "        on   Strings enable.",
                                 "        off  Strings disable.",};
            // Same pattern, writing into DispStrings.
            CommandExecute_ToBool(host, command, arguments, "string", Options, ref visualizerParam.DispStrings);
        }

        /// <summary>
        /// Fog赤を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_FogColorR(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "fogcolr [red]",
                                 "Options:",
                                 "        red   Fog color red.",};

            // FogColor.R is a byte. Formatting and reparsing it yields the same number as an int
            // (byte 128 becomes int 128), so the int parser can take it by ref.
            int value = int.Parse(visualizerParam.FogColor.R.ToString());
            // value enters holding the current channel, so whatever the parser leaves in it is
            // written back on the next line.
            CommandExecute_ToInt(host, command, arguments, "fogcolr", Options, ref value);
            // The value is clamped to 0..255 before the byte cast, so 300 becomes 255 and -5
            // becomes 0 instead of wrapping.
            visualizerParam.FogColor.R = (byte)Math.Max(0, Math.Min(255, value));// value check 0~255
        }

        /// <summary>
        /// Fog緑を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_FogColorG(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "fogcolg [green]",
                                 "Options:",
                                 "        green   Fog color green.",};

            // Same copy, parse and clamp sequence as the red channel, applied to FogColor.G.
            int value = int.Parse(visualizerParam.FogColor.G.ToString());
            CommandExecute_ToInt(host, command, arguments, "fogcolg", Options, ref value);
            visualizerParam.FogColor.G = (byte)Math.Max(0, Math.Min(255, value));//value check 0~255
        }

        /// <summary>
        /// Fog青を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_FogColorB(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "fogcolb [blue]",
                                 "Options:",
                                 "        blue   Fog color blue.",};

            // Same sequence for FogColor.B.
            int value = int.Parse(visualizerParam.FogColor.B.ToString());
            CommandExecute_ToInt(host, command, arguments, "fogcolb", Options, ref value);
            visualizerParam.FogColor.B = (byte)Math.Max(0, Math.Min(255, value));//value check 0~255
        }

        /// <summary>
        /// Fog相対距離を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_FogScale(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "fogscl [scale]",
                                 "Options:",
                                 "        fogscl   Fog scale.",};
            // The fog scale lives in DefaultParam, unlike the fog colour, which is a member of
            // visualizerParam itself.
            CommandExecute_ToFloat(host, command, arguments, "fogscl", Options, ref visualizerParam.DefaultParam.FogScale);
        }

        /// <summary>
        /// 背景深度を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_BgDepth(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "depth [depth]", 
			                     "Options:", 
			                     "        depth(float)   Backgound depth.",}; 
            // Writes straight into BackGroundParam.Depth through the ref, like the other float
            // commands.
            CommandExecute_ToFloat(host, command, arguments, "depth", Options, ref visualizerParam.BackGroundParam.Depth);
        }

        /// <summary>
        /// 背景の赤を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_BgColorR(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "bgcolr [red]", 
			                     "Options:", 
			                     "        red(int)   Backgound color red.",}; 
            // Copies the current background red into an int so it can be passed by ref to the int
            // parser.
            int value = int.Parse(visualizerParam.BackGroundParam.Color.R.ToString());
            CommandExecute_ToInt(host, command, arguments, "bgcolr", Options, ref value);
            // There is no clamp here. In the default unchecked context the explicit cast keeps
            // only the low 8 bits, so 300 becomes 44 and -1 becomes 255.
            visualizerParam.BackGroundParam.Color.R = (byte)value;
        }

        /// <summary>
        /// 背景の緑を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_BgColorG(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "bgcolg [green]", 
			                     "Options:", 
			                     "        green(int)   Backgound color green.",}; 
            // Same copy as the red channel, for the background green.
            int value = int.Parse(visualizerParam.BackGroundParam.Color.G.ToString());
            CommandExecute_ToInt(host, command, arguments, "bgcolg", Options, ref value);
            // Values outside 0..255 wrap the same way as for red.
            visualizerParam.BackGroundParam.Color.G = (byte)value;
        }

        /// <summary>
        /// 背景の青を変更するコマンドを実行するイベントハンドラです。
        /// </summary>
        /// <param name="host"></param>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void CommandExecute_BgColorB(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] Options = { "bgcolb [blue]", 
			                     "Options:", 
			                     "        blue(int)   Backgound color blue.",}; 
            // Same copy as the red channel, for the background blue.
            int value = int.Parse(visualizerParam.BackGroundParam.Color.B.ToString());
            CommandExecute_ToInt(host, command, arguments, "bgcolb", Options, ref value);
            // Values outside 0..255 wrap here as well.
            visualizerParam.BackGroundParam.Color.B = (byte)value;
        }
    }
}
