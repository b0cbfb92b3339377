/*
 * Debug console for the mirror-ball visualizer with two modes, each exposing its own commands that
 * edit fields of a MirrorBallVisualizerParam. The constructor registers both modes with the same
 * rebuild callback and runs it once, so the current mode's commands exist from the start and are
 * replaced when the mode changes. Each handler supplies its command name and usage lines and
 * passes a reference to one parameter field to a base helper chosen by the field's type, ToBool or
 * ToFloat.
 */
using System.Collections.Generic;
using Abi_2.Visualizer;
using Abi_2.Visualizer.MirrorBall;
using Abi_2_Library.Visualizer;
using Hound.Debug;
using Microsoft.Xna.Framework;

namespace Abi_2.Visualizer.MirrorBall.Objects
{
    class VisualizerDebugConsole : VisualizerDebugConsoleBase
    {
        /// <summary>
        /// Values are passed to the base as integer mode ids; DEBUGMODE_MAX only bounds the valid
        /// range.
        /// </summary>
        enum DEBUGMODE
        {
            DEBUGMODE_DEF,
            DEBUGMODE_CROSS,

            DEBUGMODE_MAX,
        }

        MirrorBallVisualizerParam visualizerParam;
        /// <summary>
        /// Handlers read this field on each command, so a new parameter object takes effect from
        /// the next command.
        /// </summary>
        public MirrorBallVisualizerParam VisualizerParam { get { return visualizerParam; } set { visualizerParam = value; } }

        public VisualizerDebugConsole( Game game, MirrorBallVisualizerParam visualizerParam )
            : base( game, (int)DEBUGMODE.DEBUGMODE_DEF )
        {
            this.visualizerParam = visualizerParam;

            // Both modes use SetRegisterCommands as their callback, so switching mode rebuilds the
            // command list.
            AddDebugMode( (int)DEBUGMODE.DEBUGMODE_DEF, "Default", "def", SetRegisterCommands );
            AddDebugMode( (int)DEBUGMODE.DEBUGMODE_CROSS, "Effect CrossFilter", "cross", SetRegisterCommands );

            // Builds the commands for the starting mode given to the base.
            SetRegisterCommands();
        }

        void SetRegisterCommands()
        {
            DEBUGMODE debugMode = (DEBUGMODE)DebugMode;
            // An out-of-range mode leaves the current commands in place.
            if( debugMode >= DEBUGMODE.DEBUGMODE_MAX )
            {
                return;
            }

            // Removes the previous mode's commands before the new set is registered.
            UnregisterCommandAll();

            // Registered in both modes, ahead of the mode-specific commands.
            RegisterCommand( "dm", "Debug mode", CommandExecute_DebugMode );

            switch( debugMode )
            {
            case DEBUGMODE.DEBUGMODE_DEF:
                RegisterCommand( "effcross", "Effect CrossFilter", CommandExecute_EffectCrossFilter );

                RegisterCommand( "eyelen", "Camera pos length", CommandExecute_CamEyeLength );
                RegisterCommand( "refpow", "Reflect power", CommandExecute_RefPow );
                RegisterCommand( "ptncol", "Pattern color", CommandExecute_PatternColor );
                break;

            case DEBUGMODE.DEBUGMODE_CROSS:
                RegisterCommand( "sftpow", "Shaft power", CommandExecute_ShaftPower );

                RegisterCommand( "minbri", "Min bright", CommandExecute_MinBright );
                RegisterCommand( "orgbri", "Original bright scale", CommandExecute_OriginalBrightScale );
                break;
            }
        }

        void CommandExecute_EffectCrossFilter( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "effcross [on/off]",
                "Options:",
                "        on   CrossFilter enable.",
                "        off  CrossFilter disable.",
            };
            // The field is passed by ref so the helper writes the converted value straight into
            // visualizerParam.
            CommandExecute_ToBool( host, command, arguments, "effcross", description, ref visualizerParam.EffectCrossFilter );
        }

        void CommandExecute_CamEyeLength( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "eyelen [length]",
                "Options:",
                "        length(float)  Camera pos length from camera at.",
            };
            // Float field; the command name given here matches the registered name.
            CommandExecute_ToFloat( host, command, arguments, "eyelen", description, ref visualizerParam.CamEyeLength );
        }

        void CommandExecute_RefPow( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "refpow [power]",
                "Options:",
                "        power(float)  Reflect mapping power.",
            };
            CommandExecute_ToFloat( host, command, arguments, "refpow", description, ref visualizerParam.ReflectPow );
        }

        void CommandExecute_PatternColor( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "ptncol [color]",
                "Options:",
                "        color(float)  Pattern color.",
            };
            // Pattern colour is held as a single float, not a colour value.
            CommandExecute_ToFloat( host, command, arguments, "ptncol", description, ref visualizerParam.PatternColor );
        }

        void CommandExecute_ShaftPower( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "sftpow [power]",
                "Options:",
                "        power(floar)   Shift power.",
            };
            // Same shape as the other float commands; only the name, usage lines and target field
            // differ.
            CommandExecute_ToFloat( host, command, arguments, "sftpow", description, ref visualizerParam.ShaftPow );
        }

        void CommandExecute_MinBright( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "minbri [bright]",
                "Options:",
                "        bright(floar)   Min bright.",
            };
            CommandExecute_ToFloat( host, command, arguments, "minbri", description, ref visualizerParam.MinBright );
        }

        void CommandExecute_OriginalBrightScale( IDebugCommandHost host, string command, IList<string> arguments )
        {
            string[] description =
            {
                "orgbri [power]",
                "Options:",
                "        orgbri(floar)   Original bright scale.",
            };
            // The usage line's option name repeats the command name.
            CommandExecute_ToFloat( host, command, arguments, "orgbri", description, ref visualizerParam.OriginalBrightScale );
        }
    }
}
